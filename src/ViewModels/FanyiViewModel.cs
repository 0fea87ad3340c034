/*
 * Runs a translation page where text comes from typing, a dropped or opened document, or an image
 * read by OCR, and is sent to BaiDuAPI for translation between two chosen languages. The source
 * and target language lists are filled once on the UI thread from data/langs.json and shown
 * through grouped collection views that a throttled search box filters. Every change to InText
 * picks default languages and clears the old output. A successful submit stores the text pair
 * through LiteData and raises the Badge count. The history commands delete, clear or reload stored
 * records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DynamicData;
using LiteDB;
using Microsoft.Win32;
using NPOI.XWPF.UserModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ToolGood.Words.Pinyin;
using ElraTec.Model;
using ElraTec.Util;
using ElraTec.Views;
using static MaterialDesignThemes.Wpf.DialogHost;

namespace ElraTec.ViewModels
{
    public class FanyiViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// fLangs is the source list and holds an extra "auto" entry at index 0; tLangs is the
        /// target list and holds only the loaded languages. Both are plain Lists, so the views over
        /// them see changes only after Refresh.
        /// </summary>
        private readonly List<Lang> fLangs = new List<Lang>();
        private readonly List<Lang> tLangs = new List<Lang>();

        /// <summary>
        /// The Dispatcher is taken at construction, so LoadLangsAsync fills the lists on the UI
        /// thread that owns the views.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// Badge counts translations saved since the history callback last reported false. It is
        /// held as text, and an empty string means none.
        /// </summary>
        [Reactive] public string Badge { get; set; }

        [Reactive] public bool ShowLs { get; set; } = false;

        public List<Lang> FLangs => fLangs;

        /// <summary>
        /// SelectedIndex is reset to 0 whenever text is loaded from a file, an image or a history
        /// record.
        /// </summary>
        [Reactive] public int SelectedIndex { get; set; } = 0;

        public IScreen HostScreen { get; }

        public string UrlPathSegment { get; }

        [Reactive] public bool IsLoading { get; set; } = false;

        [Reactive] public bool LsLoading { get; set; } = false;

        [Reactive] public string OutText { get; set; }

        [Reactive] public string InText { get; set; }

        [Reactive] public Lang ToLang { get; set; }

        [Reactive] public Lang FromLang { get; set; }

        public ICollectionView FromLangs { get; set; }

        public ICollectionView ToLangs { get; set; }

        [Reactive] public string ToSearch { get; set; }

        [Reactive] public string FromSearch { get; set; }

        public ObservableCollection<FY> Data { get; }


        public FanyiViewModel(IScreen screen)
        {
            Badge = string.Empty;

            UrlPathSegment = "FanyiViewModel";
            HostScreen = screen;
            IsLoading = false;

            // Both views group their items by Lang.Group. The lists are filled later on the UI
            // thread, which owns the views, and refreshed there.
            FromLangs = CollectionViewSource.GetDefaultView(fLangs);
            FromLangs.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            ToLangs = CollectionViewSource.GetDefaultView(tLangs);
            ToLangs.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

            // LoadLangsAsync only queues its work and returns, so the lists stay empty, and
            // FromLang and ToLang stay null, until the dispatcher runs it.
            LoadLangsAsync();

            // Throttle waits until typing pauses for 500 ms, and DistinctUntilChanged drops
            // repeated queries. ObserveOn moves the work to the UI thread, because Filter and
            // Refresh act on a view bound to the UI.
            this.WhenAnyValue(x => x.ToSearch)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (string.IsNullOrWhiteSpace(x))
                    {
                        ToLangs.Filter = null;
                    }
                    else
                    {
                        x = x.Trim();
                        ToLangs.Filter = o =>
                        {
                            if (o is Lang lang)
                            {
                                // The Name match is case-sensitive, while Pinyin is compared with
                                // the query in upper case. For example, "fy" matches a language
                                // whose Pinyin contains "FY".
                                return lang.Name.Contains(x) || lang.Pinyin.Contains(x.ToUpper());
                            }

                            return false;
                        };
                    }

                    ToLangs.Refresh();
                });

            // This does the same throttled filtering as above, but for the source-language view.
            this.WhenAnyValue(x => x.FromSearch)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (string.IsNullOrWhiteSpace(x))
                    {
                        FromLangs.Filter = null;
                    }
                    else
                    {
                        x = x.Trim();
                        FromLangs.Filter = o =>
                        {
                            if (o is Lang lang)
                            {
                                return lang.Name.Contains(x) || lang.Pinyin.Contains(x.ToUpper());
                            }

                            return false;
                        };
                    }

                    FromLangs.Refresh();
                });

            // Text that is not blank resets the source to auto and targets en when the text
            // contains Chinese, otherwise zh. Every change, blank text included, clears OutText,
            // so an old translation never stays next to new input.
            this.WhenAnyValue(x => x.InText)
                .Subscribe(x =>
                {
                    if (!string.IsNullOrWhiteSpace(x))
                    {
                        var zh = WordsHelper.HasChinese(x);
                        SelectLanInit(zh);
                    }

                    OutText = string.Empty;
                });

            // SubmitCommand stays disabled while InText is null, empty or whitespace.
            var canExecute = this.WhenAnyValue(x => x.InText, x => !string.IsNullOrWhiteSpace(x));

            SubmitCommand = ReactiveCommand.CreateFromTask(Submit, canExecute);
            SwapCommand = ReactiveCommand.Create(Swap);

            Data = new ObservableCollection<FY>();

            // The callback passes its flag to LsLoading and clears Badge whenever the flag is
            // false.
            History.ReloadWhenShown(this.WhenAnyValue(x => x.ShowLs), Data, x =>
            {
                LsLoading = x;
                if (!x)
                {
                    Badge = string.Empty;
                }
            });
        }

        public ReactiveCommand<Unit, Unit> SwapCommand { get; }

        /// <summary>
        /// Swap exchanges the languages by Code and looks each one up in the other list. A code
        /// missing from that list leaves the property null.
        /// </summary>
        void Swap()
        {
            var fcode = FromLang.Code;
            var tcode = ToLang.Code;
            // Auto-detect has no entry in the target list, so there is nothing to swap it with.
            if (fcode == "auto") return;

            FromLang = fLangs.FirstOrDefault(o => o.Code == tcode);
            ToLang = tLangs.FirstOrDefault(o => o.Code == fcode);
        }


        public ReactiveCommand<Unit, Unit> SubmitCommand { get; }

        /// <summary>
        /// The access token is fetched on each submit, and an empty token stops the submit before
        /// any translation. When the translation fails, outSent holds the error text that is shown.
        /// </summary>
        async Task Submit()
        {
            var access = await BaiDuAPI.GetAccessTokenAsync();
            if (string.IsNullOrEmpty(access))
            {
                NotifierUtil.ShowError("操作失败");
                return;
            }

            var (ok, outSent) = await BaiDuAPI.TexttransAsync(access, FromLang.Code, ToLang.Code, InText);
            if (!ok)
            {
                NotifierUtil.ShowError(outSent);
                return;
            }

            OutText = outSent;

            // A failed save is logged and reported, but the translated OutText stays on screen.
            try
            {
                LiteData.Insert(new FY
                {
                    InText = InText,
                    OutText = OutText,
                    ToLang = ToLang.Name,
                    FromLang = FromLang.Name,
                    State = State.转换成功,
                });

                // An empty Badge becomes "1", and "3" becomes "4".
                Badge = string.IsNullOrEmpty(Badge) ? "1" : (Convert.ToInt32(Badge) + 1).ToString();
            }
            catch (Exception e)
            {
                Logs.Error(e.Message);
                NotifierUtil.ShowError("数据保存失败");
            }
        }

        public ReactiveCommand<string, Unit> CopyCommand
        {
            get => ReactiveCommand.Create<string>(Copy);
        }

        /// <summary>
        /// An empty argument copies OutText instead. When both are empty, nothing is copied and no
        /// notice is shown.
        /// </summary>
        private void Copy(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                if (string.IsNullOrEmpty(OutText))
                {
                    return;
                }

                Clipboard.SetDataObject(OutText);
            }
            else
            {
                Clipboard.SetDataObject(s);
            }

            NotifierUtil.ShowSuccess("复制成功");
        }

        /// <summary>
        /// FirstOrDefault gives null if langs.json has no entry with code en or zh.
        /// </summary>
        void SelectLanInit(bool zh)
        {
            FromLang = fLangs.FirstOrDefault(x => x.Code == "auto");
            if (zh)
            {
                ToLang = tLangs.FirstOrDefault(x => x.Code == "en");
            }
            else
            {
                ToLang = tLangs.FirstOrDefault(x => x.Code == "zh");
            }
        }

        /// <summary>
        /// The async lambda runs on the UI thread, and nothing awaits it. A missing langs.json
        /// leaves only "auto" in the source list and leaves the target list empty.
        /// </summary>
        void LoadLangsAsync()
        {
            Dispatcher.InvokeAsync(async () =>
            {
                fLangs.Add(new Lang
                {
                    Name = "自动",
                    Code = "auto",
                    Pinyin = "auto",
                    Group = "A"
                });

                if (File.Exists("data/langs.json"))
                {
                    var read = await File.ReadAllTextAsync(@"data/langs.json");
                    var data = System.Text.Json.JsonSerializer.Deserialize<List<Lang>>(read);
                    // Both lists receive the same deserialized Lang instances.
                    tLangs.AddRange(data);
                    fLangs.AddRange(data);
                }

                // Refresh is needed because the views cannot see items added to plain Lists.
                // SelectLanInit(true) then sets the starting pair to auto and en.
                FromLangs.Refresh();
                ToLangs.Refresh();
                SelectLanInit(true);
            });
        }


        public ReactiveCommand<DragEventArgs, Unit> DropUploadPicCmd
        {
            get => ReactiveCommand.CreateFromTask<DragEventArgs>(DropUploadPicAsync);
        }

        /// <summary>
        /// Only the first dropped file with an image extension is used, and the extension is
        /// compared in lower case. For example, dropping a.txt and b.PNG picks b.PNG.
        /// </summary>
        async Task DropUploadPicAsync(DragEventArgs e)
        {
            var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames == null) return;
            if (fileNames.Length == 0) return;
            var media = new[] { ".jpg", ".jpeg", ".png", ".bmp" };
            var list = fileNames.Where(s => media.Contains(Path.GetExtension(s).ToLowerInvariant())).ToList();
            if (list.Count == 0) return;
            await GetPicTextAsync(list[0]);
        }

        public ReactiveCommand<DragEventArgs, Unit> DropUploadDocCmd
        {
            get => ReactiveCommand.CreateFromTask<DragEventArgs>(DropUploadFileAsync);
        }

        /// <summary>
        /// Only the first dropped .docx or .txt file is used, and any other files are ignored.
        /// </summary>
        async Task DropUploadFileAsync(DragEventArgs e)
        {
            var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames == null) return;
            if (fileNames.Length == 0) return;
            var media = new[] { ".docx", ".txt" };
            var list = fileNames.Where(s => media.Contains(Path.GetExtension(s).ToLowerInvariant())).ToList();
            if (list.Count == 0) return;
            await GetTextAsync(list[0]);
        }

        public ReactiveCommand<Unit, Unit> OpenPicFileCmd
        {
            get => ReactiveCommand.CreateFromTask(OpenPicFileAsync);
        }

        public ReactiveCommand<Unit, Unit> OpenDocFileCmd
        {
            get => ReactiveCommand.CreateFromTask(OpenDocFileAsync);
        }

        /// <summary>
        /// ShowDialog returns a bool?, and only true, a confirmed choice, goes on to the OCR step.
        /// </summary>
        async Task OpenPicFileAsync()
        {
            var d = new OpenFileDialog() { Multiselect = false };
            d.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp";
            var result = d.ShowDialog();
            if (result != true) return;
            await GetPicTextAsync(d.FileName);
        }

        async Task OpenDocFileAsync()
        {
            var d = new OpenFileDialog() { Multiselect = false };
            d.Filter = "文档|*.docx;*.txt";
            var result = d.ShowDialog();
            if (result != true) return;
            await GetTextAsync(d.FileName);
        }

        /// <summary>
        /// The size check runs before any loading state is shown. The finally block clears
        /// IsLoading whether reading succeeds or throws.
        /// </summary>
        async Task GetTextAsync(string fn)
        {
            if (!await CheckAsync(fn)) return;

            IsLoading = true;
            try
            {
                await Task.Delay(500);

                // Setting InText below starts the language choice and clears the output through
                // the InText subscription.
                var str = await Common.ReadTextFileAsync(fn);

                InText = str;
                SelectedIndex = 0;
            }
            catch (Exception e)
            {
                // A corrupt or locked document loads no text.
                Logs.Error(e.Message);
                NotifierUtil.ShowError("操作失败");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The token fetch and the OCR call run on the thread pool through Task.Run. When ok is
        /// false, text holds the error message.
        /// </summary>
        async Task GetPicTextAsync(string fn)
        {
            if (!await CheckAsync(fn)) return;

            IsLoading = true;
            await Task.Delay(500);

            var (ok, text) = await Task.Run(async () =>
            {
                var token = await BaiDuAPI.GetAccessTokenAsync();
                return await BaiDuAPI.OcrAsync(token, fn);
            });

            if (ok)
            {
                InText = text;
                SelectedIndex = 0;
            }
            else
            {
                NotifierUtil.ShowError(text);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Files over 100 * 1024 * 1024 = 104,857,600 bytes are refused for everyone. For non-VIP
        /// users the limit is 2,097,152 bytes, and going over it shows a dialog whose true result
        /// sends "open_vip". The method still returns false in that case. A 5 MiB file therefore
        /// passes for a VIP user and is refused for anyone else.
        /// </summary>
        static async Task<bool> CheckAsync(string fn)
        {
            var fp = new FileInfo(fn);
            if (fp.Length > 100 * 1024 * 1024)
            {
                NotifierUtil.ShowInfo("文件大小最大支持100M", "Assets/copy.png");
                return false;
            }

            if (!UserConfig.Instance.IsVip && fp.Length > 2 * 1024 * 1024)
            {
                var data = await Show(new VipTipView
                {
                    DataContext = new VipTipViewModel
                    {
                        Msg = "亲，非VIP用户仅支持 <red>2M</red> 以下文件翻译，现在开通VIP立享最大 <red>100M</red> 文件翻译特权"
                    }
                }) as bool?;
                if (data == true)
                {
                    MessageBus.Current.SendMessage("open_vip");
                }

                return false;
            }

            return true;
        }


        public ReactiveCommand<Unit, Unit> ClearAllCmd
        {
            get
            {
                return ReactiveCommand.Create(() =>
                {
                    // The stored records are deleted first, and then the list on screen is
                    // emptied.
                    LiteData.DeleteAll<FY>();
                    Data.Clear();
                });
            }
        }

        public ReactiveCommand<int, Unit> DeleteCmd
        {
            get
            {
                // The argument is a record Id. The record is removed from the store and from Data
                // when Data holds it.
                return ReactiveCommand.Create<int>(x =>
                {
                    LiteData.Delete<FY>(x);
                    var dx = Data.FirstOrDefault(o => o.Id == x);
                    if (dx != null)
                    {
                        Data.Remove(dx);
                    }
                });
            }
        }


        public ReactiveCommand<int, Unit> EditCmd
        {
            get
            {
                return ReactiveCommand.Create<int>(x =>
                {
                    // The record is looked up by Id, and the history panel is closed through
                    // ShowLs.
                    var dx = LiteData.Get<FY>(x);
                    ShowLs = false;

                    // InText is set before OutText because the InText subscription clears OutText
                    // and overwrites the languages. Setting OutText and the languages afterwards
                    // keeps the stored values.
                    InText = dx.InText;
                    OutText = dx.OutText;
                    SelectedIndex = 0;
                    // Records store language names rather than codes, so the lookup goes by Name.
                    // A name with no match leaves the property null.
                    FromLang = fLangs?.FirstOrDefault(o => o.Name == dx.FromLang);
                    ToLang = tLangs?.FirstOrDefault(o => o.Name == dx.ToLang);
                });
            }
        }
    }
}
