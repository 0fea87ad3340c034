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
using NAudio.Wave;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ElraTec.Model;
using ElraTec.Util;
using ElraTec.Views;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// 语音转文字页：音频上传后由百度音频文件转写识别，文本存到输出目录
    /// </summary>
    public class Speech2TextViewModel : ReactiveObject, IRoutableViewModel
    {
        private static readonly string[] media = { ".mp3", ".wav", ".m4a" };

        public IScreen HostScreen { get; }

        public string UrlPathSegment { get; }

        [Reactive] public string OutPath { get; set; }

        [Reactive] public bool ShowLs { get; set; }

        [Reactive] public string Badge { get; set; }

        [Reactive] public bool LsLoading { get; set; }

        /// <summary>
        /// 没有待转换的文件时显示导入面板
        /// </summary>
        [Reactive] public bool ShowInit { get; set; }

        /// <summary>
        /// 历史记录
        /// </summary>
        public ObservableCollection<S2T> Data { get; }

        /// <summary>
        /// 待转换的文件
        /// </summary>
        public ObservableCollection<S2T> Data2 { get; }

        public ReactiveCommand<Unit, Unit> SubmitCommand { get; }

        public Speech2TextViewModel(IScreen screen)
        {
            UrlPathSegment = "Speech2TextViewModel";
            HostScreen = screen;
            Badge = string.Empty;
            OutPath = Config.Instance.SavePath;
            Data = new ObservableCollection<S2T>();
            Data2 = new ObservableCollection<S2T>();

            this.WhenAnyValue(x => x.Data2.Count).Subscribe(x => ShowInit = x == 0);

            var canExecute = this.WhenAnyValue(x => x.ShowInit, x => !x);
            SubmitCommand = ReactiveCommand.CreateFromTask(Submit, canExecute);

            History.ReloadWhenShown(this.WhenAnyValue(x => x.ShowLs), Data, x =>
            {
                LsLoading = x;
                if (!x)
                {
                    Badge = string.Empty;
                }
            });
        }

        async Task Submit()
        {
            var access = await BaiDuAPI.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(access))
            {
                NotifierUtil.ShowError("操作失败");
                return;
            }

            foreach (var s in Data2.ToList())
            {
                var (ok, msg) = await RecognizeAsync(access, s);
                if (!ok)
                {
                    s.State = State.转换失败;
                    s.Pv = -1;
                    NotifierUtil.ShowError(msg);
                    continue;
                }

                try
                {
                    LiteData.Insert(s);
                    Data2.Remove(s);
                    Data.Insert(0, s);
                    Badge = string.IsNullOrEmpty(Badge) ? "1" : (Convert.ToInt32(Badge) + 1).ToString();
                }
                catch (Exception e)
                {
                    Logs.Error(e.Message);
                    NotifierUtil.ShowError("数据保存失败");
                }
            }
        }

        /// <summary>
        /// 上传音频，创建转写任务并轮询到结束，识别文本写入输出目录的 txt 文件
        /// </summary>
        async Task<(bool, string)> RecognizeAsync(string access, S2T s)
        {
            s.State = State.上传中;
            s.Pv = 5;
            var (posted, url) = await Common.PostFileAsync(s.InPath);
            if (!posted)
            {
                return (false, "上传失败");
            }

            s.PostFile = true;
            s.PostDataTime = DateTime.Now;
            s.State = State.转换中;
            s.Pv = 10;
            var (created, taskId) = await BaiDuAPI.CreateTaskAsync(access, url, s.Ext);
            if (!created)
            {
                return (false, taskId);
            }

            s.TaskId = taskId;
            while (true)
            {
                await Task.Delay(3000);
                var (state, text) = await BaiDuAPI.QueryTaskAsync(access, taskId);
                if (state == State.转换失败)
                {
                    return (false, text);
                }

                if (state == State.转换成功)
                {
                    s.OutText = text;
                    break;
                }

                s.Pv = Math.Min(s.Pv + 10, 90);
            }

            s.OurPath = Path.Combine(OutPath, Path.GetFileNameWithoutExtension(s.InFileName) + ".txt");
            await File.WriteAllTextAsync(s.OurPath, s.OutText);
            s.State = State.转换成功;
            s.Pv = 100;
            return (true, s.OurPath);
        }

        /// <summary>
        /// 加入待转换列表，时长由 NAudio 读出
        /// </summary>
        void AddFiles(string[] fileNames)
        {
            foreach (var fn in fileNames.Where(s => media.Contains(Path.GetExtension(s).ToLowerInvariant())))
            {
                try
                {
                    using var reader = new AudioFileReader(fn);
                    Data2.Add(new S2T
                    {
                        InPath = fn,
                        InFileName = Path.GetFileName(fn),
                        Size = new FileInfo(fn).Length,
                        Ext = Path.GetExtension(fn).TrimStart('.').ToLowerInvariant(),
                        TotalTime = reader.TotalTime,
                        State = State.未转换
                    });
                }
                catch (Exception e)
                {
                    Logs.Error(e, fn);
                    NotifierUtil.ShowError("无法读取音频：" + Path.GetFileName(fn));
                }
            }
        }

        public ReactiveCommand<DragEventArgs, Unit> DropUploadCmd
        {
            get => ReactiveCommand.Create<DragEventArgs>(e =>
            {
                if (e.Data.GetData(DataFormats.FileDrop) is string[] fileNames)
                {
                    AddFiles(fileNames);
                }
            });
        }

        public ReactiveCommand<Unit, Unit> OpenFileCmd
        {
            get => ReactiveCommand.Create(() =>
            {
                var d = new OpenFileDialog { Multiselect = true, Filter = "音频文件|*.mp3;*.wav;*.m4a" };
                if (d.ShowDialog() == true)
                {
                    AddFiles(d.FileNames);
                }
            });
        }

        /// <summary>
        /// 删除一个待转换的文件
        /// </summary>
        public ReactiveCommand<S2T, Unit> DeleteCmd
        {
            get => ReactiveCommand.Create<S2T>(x => { Data2.Remove(x); });
        }

        /// <summary>
        /// 打开已转换记录的编辑对话框，关闭后释放其播放器
        /// </summary>
        public ReactiveCommand<S2T, Unit> EditCmd
        {
            get => ReactiveCommand.CreateFromTask<S2T>(async x =>
            {
                if (x.State != State.转换成功) return;
                var vm = new S2TEditViewModel { S2T = x, Ext = "txt" };
                await DialogHost.Show(new S2TEditView { DataContext = vm });
                vm.Close();
            });
        }

        public ReactiveCommand<Unit, Unit> ClearAll2Cmd
        {
            get => ReactiveCommand.Create(() => { Data2.Clear(); });
        }

        public ReactiveCommand<Unit, Unit> ClearAllCmd
        {
            get => ReactiveCommand.Create(() =>
            {
                LiteData.DeleteAll<S2T>();
                Data.Clear();
            });
        }
    }
}
