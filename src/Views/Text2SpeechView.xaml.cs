/*
 * Provides a WPF view for a text-to-speech form. When activated, it mirrors its ViewModel into
 * DataContext and binds its controls two-way or one-way to the view model's properties and
 * commands, disposing every binding on deactivation. Code-behind handlers insert bracketed button
 * text at the caret, choose and persist an output folder, and play an audio file named by a
 * button's command parameter. They also switch between the text and file panels, post a message on
 * the ReactiveUI message bus, and mark file drags as copies. The playback engine field lives
 * across clicks, so each new audition disposes the previous engine.
 */
using NAudio.Extras;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ElraTec.Util;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// Interaction logic for Text2SpeechView.xaml
    /// </summary>
    public partial class Text2SpeechView: UserControl, IViewFor<Text2SpeechViewModel>
    {
        

        #region 依赖注入
        /// <summary>
        /// Backing store for ViewModel as a dependency property, so XAML or data bindings can set
        /// it; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register(nameof(ViewModel), typeof(Text2SpeechViewModel), typeof(Text2SpeechView), new PropertyMetadata(null));

        public Text2SpeechViewModel ViewModel
        {
            get { return (Text2SpeechViewModel)this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// The setter casts, so assigning a non-null object of another type throws
        /// InvalidCastException, while null passes through.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (Text2SpeechViewModel)value; }
        }
        #endregion

        public Text2SpeechView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // Keeps DataContext equal to ViewModel, so plain XAML bindings and the ReactiveUI
                // bindings below read the same object.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                //双向绑定
                this.Bind(ViewModel, vm => vm.Tex, v => v.Tex.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Spd, v => v.sy1.Value).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Vol, v => v.sy2.Value).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.Pit, v => v.sy3.Value).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.OutPath, v => v.OutPath.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedIndex, v => v.tabHandle.SelectedIndex).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.ShowLs, v => v.btnLs.IsChecked).DisposeWith(d);
                // Inverts ShowLs: when ShowLs is true, grid_op is hidden but keeps its layout
                // space, and when false it is visible.
                this.OneWayBind(ViewModel, vm => vm.ShowLs, v => v.grid_op.Visibility, x => x ? Visibility.Hidden : Visibility.Visible).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ShowLs, v => v.lsList.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Badge, v => v.badged.Badge).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Data, v => v.dgird.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.LsLoading, v => v.ls_loading.Visibility).DisposeWith(d);

                this.Bind(ViewModel, vm => vm.IsST, v => v.btnSt.IsChecked).DisposeWith(d);

                //命令绑定
                this.BindCommand(ViewModel, vm => vm.PolyphoneCmd, v => v.Polyphone).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.DropUploadCmd, v => v.gfile_drop).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.OpenFileCmd, v => v.btnSelectfile).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SubmitCommand, v => v.btnSubmit).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.ClearAllCmd, v => v.btnClearAll).DisposeWith(d);

                //动态提示绑定
                this.WhenAnyValue(t => t.ViewModel.Tex)
                    .Subscribe(x =>
                    {
                        // The tip shows whenever the bound text is null or empty and is hidden
                        // otherwise.
                        if (string.IsNullOrEmpty(x))
                            this.txt_tip.Visibility = Visibility.Visible;
                        else
                            this.txt_tip.Visibility = Visibility.Hidden;
                    }).DisposeWith(d);

            });

        }

        #region 事件

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // Inserts at the caret, for example caret 3 with content "a" inserts "(a)" and moves
            // the caret to 6; changing Tex.Text also flows back to the view model through the
            // two-way binding.
            int pos = Tex.SelectionStart;
            string value = $"({b.Content})";
            Tex.Text = Tex.Text.Insert(pos, value);
            Tex.SelectionStart = pos + value.Length;
        }

        private void ChoosePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog selectFolder = new System.Windows.Forms.FolderBrowserDialog();
            if (selectFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OutPath.Text = selectFolder.SelectedPath;
                // The chosen folder is written to Config and saved at once, not only shown in the
                // box.
                Config.Instance.SavePath = OutPath.Text;
                Config.Save();
            }
        }


        AudioPlaybackEngine engine;
        private void Audition_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var param = btn.CommandParameter.ToString();
            // Disposes the earlier engine before creating a new one, so at most one engine is
            // held; the null-conditional covers the first click.
            engine?.Dispose();
            CachedSound sound = new CachedSound(param);
            // The engine is built with the cached sound's sample rate and channel count, so its
            // mixer format matches the sound it plays.
            engine = new AudioPlaybackEngine(sound.WaveFormat.SampleRate, sound.WaveFormat.Channels);
            engine.PlaySound(sound);
        }

        private void tabHandle_Selected(object sender, RoutedEventArgs e)
        {
            var lb = sender as System.Windows.Controls.ListBox;
            var index = lb.SelectedIndex;
            // Returns early while gtxt is not yet set, leaving both panels unchanged.
            if (gtxt == null)
                return;
            // Index 0 shows the text panel; any other index, including -1 for no selection, shows
            // the file panel.
            if (index == 0)
            {
                gtxt.Visibility = Visibility.Visible;
                gfile.Visibility = Visibility.Hidden;

            }
            else
            {
                gtxt.Visibility = Visibility.Hidden;
                gfile.Visibility = Visibility.Visible;
            }


        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Posts the string "open_vip" on the shared MessageBus for whichever listener handles
            // string messages.
            MessageBus.Current.SendMessage("open_vip");
        }

        private void gfile_DragEnter(object sender, DragEventArgs e)
        {
            // Only data that carries dropped files gets the Copy effect; anything else is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }


        #endregion


    }
}
