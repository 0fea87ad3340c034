/*
 * Hosts a WPF user control and uses ReactiveUI to tie a Speech2TextViewModel to its controls. When
 * the control activates, it sets up bindings for the output path, the list toggle, two data grids,
 * a badge and panel visibility, and binds commands for dropped files, file picking, clearing and
 * submit; all are disposed when it deactivates. The view model is stored in a dependency property
 * and exposed through IViewFor. Code-behind handlers publish a bus message, accept only file
 * drops, and save a chosen output folder to Config.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Xaml.Behaviors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ElraTec.Model;
using ElraTec.ViewModels;
using System.Windows.Forms;
using ElraTec.Util;

namespace ElraTec.Views
{
    /// <summary>
    /// Speech2TextView.xaml 的交互逻辑
    /// </summary>
    public partial class Speech2TextView : System.Windows.Controls.UserControl, IViewFor<Speech2TextViewModel>
    {
        public Speech2TextView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Copies ViewModel into DataContext so plain XAML bindings resolve against the
                // same object as these typed bindings.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(d);

                this.Bind(ViewModel, x => x.OutPath, x => x.OutPath.Text).DisposeWith(d);
                this.Bind(ViewModel, x => x.ShowLs, x => x.btnLs.IsChecked).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.Data, x => x.dgird.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.Data2, x => x.dgird2.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.Badge, x => x.badged.Badge).DisposeWith(d);
                // ShowLs true hides grid_op and initList while lsList shows, so the two sets swap;
                // Hidden keeps their layout space.
                this.OneWayBind(ViewModel, x => x.ShowLs, x => x.grid_op.Visibility, x => x ? Visibility.Hidden : Visibility.Visible).DisposeWith(d);
                // No converter is given here, so ReactiveUI's registered bool-to-Visibility
                // conversion applies.
                this.OneWayBind(ViewModel, x => x.ShowLs, x => x.lsList.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ShowLs, x => x.initList.Visibility, x => x ? Visibility.Hidden : Visibility.Visible).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ShowInit, x => x.inti.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.LsLoading, x => x.ls_loading.Visibility).DisposeWith(d);

                this.BindCommand(ViewModel, x => x.DropUploadCmd, view => view.gfile_drop).DisposeWith(d);

                this.BindCommand(ViewModel, x => x.OpenFileCmd, view => view.btnSelectDoc).DisposeWith(d);
                // Both buttons run the same OpenFileCmd.
                this.BindCommand(ViewModel, x => x.OpenFileCmd, view => view.btnAddfile).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.ClearAll2Cmd, view => view.btnClearAll2).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.ClearAllCmd, view => view.btnClearAll).DisposeWith(d);

                this.BindCommand(ViewModel, x => x.SubmitCommand, view => view.btnSubmit).DisposeWith(d);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          nameof(ViewModel), typeof(Speech2TextViewModel), typeof(Speech2TextView));

        public Speech2TextViewModel ViewModel
        {
            get { return (Speech2TextViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A non-null value of another type throws InvalidCastException here.
            set => ViewModel = (Speech2TextViewModel)value;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sends a plain string on the shared bus; any subscriber listening for string messages
            // receives it.
            MessageBus.Current.SendMessage("open_vip");
        }

        private void StackPanel_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Copy only when the drag carries a file list; None marks any other data as not
            // droppable.
            e.Effects = e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop) ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        }

        private void ChoosePath_Click(object sender, RoutedEventArgs e)
        {
            var fd = new FolderBrowserDialog();
            // Cancel leaves both the text box and Config unchanged.
            if(fd.ShowDialog() == DialogResult.OK)
            {
                // OutPath.Text is two-way bound, so this also updates ViewModel.OutPath.
                OutPath.Text = fd.SelectedPath;
                Config.Instance.SavePath = OutPath.Text;
                Config.Save();
            }
        }
    }
}
