/*
 * Shows a text with its polyphonic Chinese characters marked, and lets the user choose a reading
 * for each one before returning the result. When the control loads, a background task splits the
 * view model's text into segments. A segment is either a plain run or a single character that
 * pinyin4net reports as having several readings. The segments are added to the cont text block on
 * the UI thread. Clicking a marked run opens a popup with one button per reading; choosing one
 * appends the reading in parentheses. OK closes the dialog with the combined text. The polyphones
 * dictionary is filled during segmentation and read by the click handler.
 */
using MaterialDesignThemes.Wpf;
using Pinyin4net;
using Pinyin4net.Format;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// PolyphoneView.xaml 的交互逻辑
    /// </summary>
    public partial class PolyphoneView : UserControl, IViewFor<PolyphoneViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(PolyphoneViewModel), typeof(PolyphoneView));

        #region 多音字
        /// <summary>
        /// Maps a character to every reading pinyin4net returned for it. Only characters with more
        /// than one reading are added, and the map lives as long as the control.
        /// </summary>
        private readonly Dictionary<char, string[]> polyphones = new();
        #endregion
        /// <summary>
        /// A segment is either several plain characters gathered together or exactly one polyphonic
        /// character.
        /// </summary>
        private class Segment
        {
            public string Texts { get; set; }
            public bool IsMultitone { get; set; }
        }

        public PolyphoneView()
        {
            InitializeComponent();
            // Bindings made here are disposed when the view deactivates. DataContext follows
            // ViewModel so that the XAML bindings track it.
            this.WhenActivated(d =>
            {
                //设置
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(d);
                this.BindCommand(ViewModel, x => x.CloseCmd, x => x.closeBtn).DisposeWith(d);
            });
        }

        public PolyphoneViewModel ViewModel
        {
            get => (PolyphoneViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (PolyphoneViewModel)value;
        }

        #region 子控件事件
        /// <summary>
        /// Text[0] is still the original character after a reading has been appended, e.g.
        /// "行(xing2)", so the dictionary lookup keeps working.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var r = sender as Run;
            var texts = polyphones[r.Text[0]];
            //获取点击位置
            var p = r.ElementStart.GetCharacterRect(LogicalDirection.Forward);
            var xLeft = p.Left;
            var yBottom = p.Bottom;
            // The popup remembers the clicked run so that PinYinRemove knows which run to restore.
            popup.Tag = r;
            popup.PlacementTarget = cont;
            popup.Placement = PlacementMode.Top;
            dpy.Children.Clear();
            //拼音
            foreach (var t in texts)
            {
                // Blank entries get no button. Each remaining reading is lowercased and has the
                // digit 5 removed before it is shown.
                if (!string.IsNullOrWhiteSpace(t))
                {
                    var btn = new Button()
                    {
                        Content = t.ToLower().Replace(@"5", ""),
                        Tag = r
                    };
                    btn.Click += PinYinAdd;
                    dpy.Children.Add(btn);
                }
            }
            popup.IsOpen = true;
            popup.HorizontalOffset = xLeft - 5;
            popup.VerticalOffset = yBottom + 62;
        }

        /// <summary>
        /// Restores the run to the part before the first "(", e.g. "行(hang2)" becomes "行". A run
        /// with no parenthesis is left unchanged. The popup closes in either case.
        /// </summary>
        private void PinYinRemove(object sender, RoutedEventArgs e)
        {
            //恢复
            popup.IsOpen = false;
            var r = popup.Tag as Run;
            if (r.Text.IndexOf('(') == -1)
                return;
            r.Text = r.Text.Substring(0, r.Text.IndexOf('('));
        }

        private void PinYinAdd(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var r = btn.Tag as Run;
            // Rebuilds the text from the first character, so choosing again replaces the earlier
            // reading instead of adding another. The popup stays open.
            r.Text = $"{r.Text[0]}({btn.Content})";
        }

        private void Grid_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// Joins the text of every inline, including any chosen "(reading)" suffixes, and passes it
        /// as the DialogHost result.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Inline i in cont.Inlines)
            {
                TextRange tr = new TextRange(i.ContentStart, i.ContentEnd);
                sb.Append(tr.Text);
            }
            DialogHost.CloseDialogCommand.Execute(sb.ToString(), null);
        }

        /// <summary>
        /// Hides the mask 200 ms after the popup closes. The change is marshalled back through the
        /// mask's dispatcher because the delay runs on a pool thread.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            Task.Run(async () => {
                await Task.Delay(200);
                await mask.Dispatcher.InvokeAsync(()=> mask.Visibility = Visibility.Collapsed);             
            });
        }
        #endregion
        #region 自定义父控件事件
        /// <summary>
        /// The mask is shown only while the popup is open and is hidden again by Popup_Closed.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            mask.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marks stylus button presses on the mask as handled so they go no further.
        /// </summary>
        private void Mask_PreviewStylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// With empty or null text, only the progress indicator is hidden and cont is never filled
        /// or shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var text = ViewModel.Text;
            //检查文本
            if (string.IsNullOrEmpty(text))
            {
                progress.Visibility = Visibility.Collapsed;
                return;
            }
            //拼音格式
            var format = new HanyuPinyinOutputFormat();
            format.CaseType = HanyuPinyinCaseType.LOWERCASE;
            format.VCharType = HanyuPinyinVCharType.WITH_U_UNICODE;
            format.ToneType = HanyuPinyinToneType.WITH_TONE_NUMBER;
            //耗时操作
            Task.Run(async () => 
            {              
                // tempText gathers consecutive plain characters. It is flushed as one segment
                // before each polyphone and once more at the end.
                var collection = new List<Segment>();
                string tempText = string.Empty;
                foreach (var v in text)
                {
                    //判断此字符是否为汉字
                    if (char.GetUnicodeCategory(v) == System.Globalization.UnicodeCategory.OtherLetter)//汉字
                    {
                        //此字符是否已分析过了
                        if (polyphones.ContainsKey(v))
                        {
                            if (!string.IsNullOrEmpty(tempText))
                            {
                                collection.Add(new Segment() { IsMultitone = false, Texts = tempText});
                                tempText = string.Empty;
                            }
                            collection.Add(new Segment() { IsMultitone = true, Texts = v.ToString()});
                        }
                        else
                        {
                            // For "我行", 我 has one reading and is buffered. 行 has several, so it is
                            // stored, "我" is flushed as plain, and "行" becomes its own segment.
                            var texts = PinyinHelper.ToHanyuPinyinStringArray(v, format);
                            if (texts.Length > 1)
                            {
                                //此字符是多音字
                                polyphones.Add(v, texts);
                                if (!string.IsNullOrEmpty(tempText))
                                {
                                    collection.Add(new Segment() { IsMultitone = false, Texts = tempText});
                                    tempText = string.Empty;
                                }
                                collection.Add(new Segment() { IsMultitone = true, Texts = v.ToString()});
                            }
                            else
                            {
                                tempText += v;
                            }
                        }
                    }
                    else
                    {
                        //缓存正常字符
                        tempText += v;
                    }
                }
                // Flushes trailing plain characters that no polyphone followed.
                if (!string.IsNullOrEmpty(tempText))
                    collection.Add(new Segment() { IsMultitone = false, Texts = tempText });
                
                //合成ui元素
                foreach (var v in collection)
                {
                    // Each segment is added to the UI with its own synchronous Invoke, so runs
                    // keep the text's order. Only polyphone runs are coloured and clickable.
                    if (v.IsMultitone)
                        Dispatcher.Invoke(() =>
                        {
                            var run = new Run()
                            {
                                Foreground = Brushes.OrangeRed,
                                Text = v.Texts,
                            };
                            run.MouseUp += TextBlock_MouseUp;
                            cont.Inlines.Add(run);
                        });
                    else
                        Dispatcher.Invoke(() =>
                        {
                            var run = new Run(v.Texts);
                            cont.Inlines.Add(run);
                        });
                }
                // Progress is swapped for content only after every run has been added.
                await Dispatcher.InvokeAsync(() =>
                {
                    //清除进度条
                    progress.Visibility = Visibility.Collapsed;
                    cont.Visibility = Visibility.Visible;
                });              
            });
        }
    }
}
