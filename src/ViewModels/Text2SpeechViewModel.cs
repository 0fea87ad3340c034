using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using ElraTec.Model;
using ElraTec.Util;
using ElraTec.Views;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// 文字转语音页：文本或文档转成 mp3/wav，可试听，转换记录存入历史
    /// </summary>
    public class Text2SpeechViewModel : ReactiveObject, IRoutableViewModel
    {
        private System.Windows.Threading.Dispatcher Dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// 试听用的播放器，试听结束或关闭试听时释放
        /// </summary>
        private SoundProcessor player;

        private string per = "1";
        private string ext = "mp3";

        public IScreen HostScreen { get; }

        public string UrlPathSegment { get; }

        [Reactive] public string Tex { get; set; }

        [Reactive] public double Spd { get; set; } = 5;

        [Reactive] public double Vol { get; set; } = 5;

        [Reactive] public double Pit { get; set; } = 5;

        /// <summary>
        /// 发音人，由发音人单选按钮经 CheckConverter 设置；取消选中传来的 null 不改变它
        /// </summary>
        public string Per
        {
            get => per;
            set
            {
                if (value != null) this.RaiseAndSetIfChanged(ref per, value);
            }
        }

        /// <summary>
        /// 音频格式 mp3 或 wav，由格式单选按钮设置
        /// </summary>
        public string Ext
        {
            get => ext;
            set
            {
                if (value != null) this.RaiseAndSetIfChanged(ref ext, value);
            }
        }

        [Reactive] public string OutPath { get; set; }

        [Reactive] public int SelectedIndex { get; set; }

        [Reactive] public bool ShowLs { get; set; }

        [Reactive] public string Badge { get; set; }

        [Reactive] public bool LsLoading { get; set; }

        /// <summary>
        /// 试听开关
        /// </summary>
        [Reactive] public bool IsST { get; set; }

        public ObservableCollection<T2S> Data { get; }

        public ReactiveCommand<Unit, Unit> SubmitCommand { get; }

        public Text2SpeechViewModel(IScreen screen)
        {
            UrlPathSegment = "Text2SpeechViewModel";
            HostScreen = screen;
            Badge = string.Empty;
            OutPath = Config.Instance.SavePath;
            Data = new ObservableCollection<T2S>();

            var canExecute = this.WhenAnyValue(x => x.Tex, x => !string.IsNullOrWhiteSpace(x));
            SubmitCommand = ReactiveCommand.CreateFromTask(Submit, canExecute);

            this.WhenAnyValue(x => x.IsST)
                .Skip(1)
                .Subscribe(async x =>
                {
                    if (x)
                    {
                        await PreviewAsync();
                    }
                    else
                    {
                        StopPreview();
                    }
                });

            History.ReloadWhenShown(this.WhenAnyValue(x => x.ShowLs), Data, x =>
            {
                LsLoading = x;
                if (!x)
                {
                    Badge = string.Empty;
                }
            });
        }

        /// <summary>
        /// 按当前设置生成一条待合成的记录，音频存到 folder
        /// </summary>
        private T2S NewT2S(string folder)
        {
            return new T2S
            {
                Tex = Tex,
                Per = int.Parse(Per),
                Spd = (int)Spd,
                Pit = (int)Pit,
                Vol = (int)Vol,
                Ext = Ext,
                Fn = Path.Combine(folder, $"{DateTime.Now:yyyyMMddHHmmssfff}.{Ext}"),
                State = State.转换中
            };
        }

        async Task Submit()
        {
            var access = await BaiDuAPI.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(access))
            {
                NotifierUtil.ShowError("操作失败");
                return;
            }

            var t2s = NewT2S(OutPath);
            var (ok, msg) = await BaiDuAPI.Text2AudioAsync(access, t2s);
            if (!ok)
            {
                NotifierUtil.ShowError(msg);
                return;
            }

            t2s.State = State.转换成功;
            t2s.Pv = 100;
            try
            {
                LiteData.Insert(t2s);
                Badge = string.IsNullOrEmpty(Badge) ? "1" : (Convert.ToInt32(Badge) + 1).ToString();
            }
            catch (Exception e)
            {
                Logs.Error(e.Message);
                NotifierUtil.ShowError("数据保存失败");
            }

            // The dialog returns true for 开通会员
            if (await DialogHost.Show(new CompleteView
            {
                DataContext = new CompleteViewModel { Msg = "转换完成，音频已保存到 " + t2s.Fn, File = t2s.Fn }
            }) is true)
            {
                MessageBus.Current.SendMessage("open_vip");
            }
        }

        /// <summary>
        /// 试听：合成到临时文件并播放，播放结束后关闭试听开关，不保存记录
        /// </summary>
        async Task PreviewAsync()
        {
            var access = await BaiDuAPI.GetAccessTokenAsync();
            var t2s = NewT2S(Config.Instance.TemporaryFolderResolved);
            var (ok, msg) = string.IsNullOrEmpty(access) ? (false, "操作失败") : await BaiDuAPI.Text2AudioAsync(access, t2s);
            if (!ok || !IsST)
            {
                if (!ok) NotifierUtil.ShowError(msg);
                IsST = false;
                return;
            }

            player = new SoundProcessor();
            player.PlaybackStopped += (s, e) => Dispatcher.Invoke(() => IsST = false);
            player.OpenFile(t2s.Fn);
            player.Play();
        }

        void StopPreview()
        {
            var p = player;
            player = null;
            p?.Dispose();
        }

        public ReactiveCommand<DragEventArgs, Unit> DropUploadCmd
        {
            get => ReactiveCommand.CreateFromTask<DragEventArgs>(async e =>
            {
                // Only the first dropped .docx or .txt file is read.
                var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
                var fn = fileNames?.FirstOrDefault(s => new[] { ".docx", ".txt" }.Contains(Path.GetExtension(s).ToLowerInvariant()));
                if (fn == null) return;
                await GetTextAsync(fn);
            });
        }

        public ReactiveCommand<Unit, Unit> OpenFileCmd
        {
            get => ReactiveCommand.CreateFromTask(async () =>
            {
                var d = new OpenFileDialog { Multiselect = false, Filter = "文档|*.docx;*.txt" };
                if (d.ShowDialog() != true) return;
                await GetTextAsync(d.FileName);
            });
        }

        async Task GetTextAsync(string fn)
        {
            try
            {
                Tex = await Common.ReadTextFileAsync(fn);
                SelectedIndex = 0;
            }
            catch (Exception e)
            {
                // A corrupt or locked document loads no text.
                Logs.Error(e.Message);
                NotifierUtil.ShowError("操作失败");
            }
        }

        /// <summary>
        /// 多音字：在对话框中为多音字选择读音，确定后替换文本
        /// </summary>
        public ReactiveCommand<Unit, Unit> PolyphoneCmd
        {
            get => ReactiveCommand.CreateFromTask(async () =>
            {
                var view = Locator.Current.GetService<IViewFor<PolyphoneViewModel>>();
                view.ViewModel = new PolyphoneViewModel { Text = Tex };
                if (await DialogHost.Show(view) is string text && !string.IsNullOrEmpty(text))
                {
                    Tex = text;
                }
            });
        }

        public ReactiveCommand<Unit, Unit> ClearAllCmd
        {
            get => ReactiveCommand.Create(() =>
            {
                LiteData.DeleteAll<T2S>();
                Data.Clear();
            });
        }
    }
}
