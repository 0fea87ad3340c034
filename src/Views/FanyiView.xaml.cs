/*
 * Connects a view model's language choices, input and output text, history data, loading flags and
 * commands to this control's named elements, and handles a few UI-only events in code-behind.
 * Every binding is created inside WhenActivated and added to its disposable, so the bindings live
 * only while the view is active. The event handlers close the language popups after a pick, show
 * one of three input panels according to the selected mode index, post a message on the shared
 * message bus, and accept dragged files.
 */
using Microsoft.Xaml.Behaviors;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ElraTec.ViewModels;
using ReactiveUI;
using System.Windows.Resources;
using NPOI.XWPF.UserModel;
using NPOI.HSSF.UserModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElraTec.Model;
using MaterialDesignThemes.Wpf;
using ReactiveUI.Validation.Helpers;
using MahApps.Metro.Controls;

namespace ElraTec.Views
{
    /// <summary>
    /// FanyiView.xaml 的交互逻辑
    /// </summary>
    public partial class FanyiView : UserControl, IViewFor<FanyiViewModel>
    {
        /// <summary>
        /// The view model is held in a dependency property so WPF can bind to it, and so
        /// WhenAnyValue can follow later assignments and copy them into DataContext.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(FanyiViewModel), typeof(FanyiView));
        public FanyiViewModel ViewModel
        {
            get => (FanyiViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

      
        /// <summary>
        /// Explicit IViewFor implementation used by ReactiveUI. The setter casts, so assigning any
        /// object that is not a FanyiViewModel throws InvalidCastException, while null passes
        /// through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FanyiViewModel)value;
        }

        public FanyiView()
        {
            InitializeComponent();
            // Bindings are rebuilt on each activation and released through d on deactivation, so
            // repeated activation does not stack duplicate subscriptions.
            this.WhenActivated(d =>
            {
                //语言选择
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(d);
                this.Bind(ViewModel, x => x.FromLang, x => x.fromLs.SelectedItem).DisposeWith(d);
                this.Bind(ViewModel, x => x.ToLang, x => x.toLs.SelectedItem).DisposeWith(d);
                this.Bind(ViewModel, x => x.FromSearch, x => x.fs.Text).DisposeWith(d);
                this.Bind(ViewModel, x => x.ToSearch, x => x.ts.Text).DisposeWith(d);
                this.Bind(ViewModel, x => x.InText, x => x.inText.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.OutText, x => x.outText.Text).DisposeWith(d);
                // The copy button shows only when OutText has visible content. For example, null,
                // "" or "   " give Collapsed, while "a" gives Visible.
                this.OneWayBind(ViewModel, x => x.OutText, x => x.btnCopy.Visibility, x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(d);
                //历史
                this.OneWayBind(ViewModel, x => x.Data, x => x.dgird.ItemsSource)
                .DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.Badge, x => x.badged.Badge).DisposeWith(d);
                // ShowLs swaps two areas: true collapses grid_op and shows lsList, and false does
                // the reverse, using ReactiveUI's bool-to-Visibility conversion.
                this.OneWayBind(ViewModel, x => x.ShowLs, x => x.grid_op.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ShowLs, x => x.lsList.Visibility).DisposeWith(d);
                // The toggle button writes back to ShowLs, so checking it switches between the two
                // areas bound above.
                this.Bind(ViewModel, x => x.ShowLs, x => x.btnLs.IsChecked).DisposeWith(d);
                this.Bind(ViewModel, x => x.SelectedIndex, v => v.fthandle.SelectedIndex).DisposeWith(d);
                // The mode list is disabled while IsLoading is true, so the selected index and
                // panel cannot change during a pending operation.
                this.OneWayBind(ViewModel, x => x.IsLoading, x => x.fthandle.IsEnabled, x=>!x).DisposeWith(d);

                this.OneWayBind(ViewModel, x => x.IsLoading, x => x.loading.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.LsLoading, x => x.ls_loading.Visibility).DisposeWith(d);
                //交互
                this.BindCommand(ViewModel, x => x.SubmitCommand, x => x.btnSubmit).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.SwapCommand, x => x.btnSwap).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.CopyCommand, x => x.btnCopy).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.DropUploadPicCmd, x => x.gpic_drop).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.DropUploadDocCmd, x => x.gfile_drop).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.OpenDocFileCmd, x => x.btnSelectDoc).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.OpenPicFileCmd, x => x.btnSelectPic).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.ClearAllCmd, x => x.btnClearAll).DisposeWith(d);
                //语言列表绑定

                this.OneWayBind(ViewModel, x => x.FromLangs, x => x.fromLs.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ToLangs, x => x.toLs.ItemsSource).DisposeWith(d);


            });

        }

        private void toLs_Click(object sender, RoutedEventArgs e)
        {
            popupto.IsPopupOpen = false;
        }

        private void fromLs_Click(object sender, RoutedEventArgs e)
        {
            popupfrom.IsPopupOpen = false;
        }

        /// <summary>
        /// Maps the mode index to a panel. Index 0 shows gtxt and index 1 shows gpic. Any other
        /// value, including -1 when nothing is selected, shows gdoc.
        /// </summary>
        private void fthandle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int v = (sender as ListBox).SelectedIndex;
            // Returns early if the event fires before the panel fields are connected, which can
            // happen while XAML is still loading.
            if (gtxt == null) return;
            if (v == 0)
            {
                gtxt.Visibility = Visibility.Visible;
                gpic.Visibility = Visibility.Collapsed;
                gdoc.Visibility = Visibility.Collapsed;
            }
            else if (v == 1)
            {
                gtxt.Visibility = Visibility.Collapsed;
                gpic.Visibility = Visibility.Visible;
                gdoc.Visibility = Visibility.Collapsed;
            }
            else
            {
                gtxt.Visibility = Visibility.Collapsed;
                gpic.Visibility = Visibility.Collapsed;
                gdoc.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Posts the string on ReactiveUI's shared bus. Any subscriber listening for string
            // messages receives it.
            MessageBus.Current.SendMessage("open_vip");
        }
        private void StackPanel_DragEnter(object sender, DragEventArgs e)
        {
            // Offers Copy only when the drag carries files, and None otherwise, which shows the
            // no-drop cursor.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }
    }
}
