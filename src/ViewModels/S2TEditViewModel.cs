/*
 * Backs an editor for one speech-to-text record. It plays the record's input audio through a
 * SoundProcessor with adjustable speed and volume, tracks the playback position, and saves or
 * exports the edited output text as plain text or a Word document. The audio file is opened only
 * on the first Play, so until then `init` is false and the volume and seek handlers leave the
 * processor untouched. That first Play also starts a background loop that copies the stream
 * position into CurrentTime every 250 ms. Close cancels the loop and disposes the processor.
 */
using MaterialDesignThemes.Wpf;
using NAudio.Wave;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ElraTec.Models;
using ElraTec.Util;
using NPOI.XWPF.UserModel;
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using ElraTec.Model;
using Application = System.Windows.Application;
using ToolTip = System.Windows.Controls.ToolTip;
using Orientation = System.Windows.Controls.Orientation;

namespace ElraTec.ViewModels
{
    public class S2TEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor so background tasks can marshal UI work, such as closing the
        /// save notice, back to the application's thread.
        /// </summary>
        private Dispatcher Dispatcher;
        private readonly SoundProcessor _processor;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set by the first Play once the file is open, and checked by handlers that use WaveOut or
        /// seek the stream.
        /// </summary>
        private bool init;

        [Reactive]
        public S2T S2T { get; set; }
        [Reactive]
        public string Ext { get; set; }

        /// <summary>
        /// Kept on a 0–100 scale and divided by 100 for WaveOut, so 75 becomes 0.75.
        /// </summary>
        [Reactive]
        public float Volume { get; set; }
        [Reactive]
        public TimeSpan CurrentTime { get; set; } 
        /// <summary>
        /// Playback speed multiplier applied as the stream's Tempo; Xs lists the offered choices
        /// from 0.5 to 2.
        /// </summary>
        [Reactive]
        public float X { get; set; } 
        public float[] Xs { get; }
        [Reactive]
        public bool IsPlay { get; set; }

        
        public S2TEditViewModel()
        {
            Dispatcher = Application.Current.Dispatcher;
            Volume = 50;
            CurrentTime = TimeSpan.Zero;
            X = 1;
            Xs = new float[] {0.5f,1f,1.5f,2f};
            _processor = new SoundProcessor();
            TrackControlMouseDownCommand = ReactiveCommand.Create(TrackControlMouseDown);
            TrackControlMouseUpCommand = ReactiveCommand.Create(TrackControlMouseUp);
            PlayCommand = ReactiveCommand.Create(Play);

            // Checks the stream rather than `init`; before a file is open the stored X is applied
            // later by Play.
            this.WhenAnyValue(o=>o.X)
                .Subscribe(o =>
                {
                    if (_processor.ProcessorStream is not null)
                    {
                        _processor.ProcessorStream.Tempo = o;
                    }
                });
            
            
            // This fires immediately with the initial 50 while `init` is false, so that first
            // value only reaches WaveOut through Play.
            this.WhenAnyValue(x=>x.Volume).Subscribe(x =>
            {
                if (init)
                {
                    _processor.WaveOut.Volume = x / 100f;
                }
            });
            // IsPlay is set to the negation of the flag this event carries.
            _processor.PlaybackStopped += _processor_PlaybackStopped;
        }

        private void _processor_PlaybackStopped(object sender, bool e)
        {
            this.IsPlay = !e;
        }

        public ReactiveCommand<Unit,Unit> CloseCommand =>
            ReactiveCommand.Create(() => { DialogHost.CloseDialogCommand.Execute(null, null); });

        public ReactiveCommand<Unit,Unit> TrackControlMouseDownCommand { get; }

        /// <summary>
        /// Pausing stops the progress loop from overwriting CurrentTime, because it only copies the
        /// position while playing, so the dragged value survives until mouse-up.
        /// </summary>
        private void TrackControlMouseDown()
        {
            if (init)
            {
                _processor.Pause();
            }
        }

        public ReactiveCommand<Unit,Unit> TrackControlMouseUpCommand { get; }
        private void TrackControlMouseUp()
        {
            if (init)
            {
                // Blocks the calling thread for 200 ms before the stream is seeked to CurrentTime.
                Thread.Sleep(200);
                // Any exception from seeking or resuming is swallowed, which leaves playback
                // paused.
                try
                {
                    _processor.ProcessorStream.CurrentTime = CurrentTime;
                    _processor.Play();
                }
                catch
                {
                    
                }
            }
        }

        public ReactiveCommand<Unit,Unit> PlayCommand { get; }

        private void Play()
        {
            // The file is opened lazily on the first press, and the stored speed and volume are
            // applied because the X and Volume subscriptions found no stream or device earlier.
            if (!init)
            {
                _processor.OpenFile(S2T.InPath);
                init = true;
                _processor.ProcessorStream.Tempo=X;
                _processor.WaveOut.Volume = Volume / 100f;
                StartUpdateProgress();
               
            }

            // Toggles playback: if playing, it stops; from any other state, including the pause
            // left by a drag, it plays.
            if (_processor.WaveOut.PlaybackState == PlaybackState.Playing)
            {
                _processor.Stop();
                IsPlay = false;
            }
            else
            {
                _processor.Play();
                IsPlay = true;
            }
        }
        public ReactiveCommand<Unit,Unit> SaveCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            // Reloads the stored record by Id and copies only OutText onto it, so the record's
            // other stored fields keep their stored values.
            var s2T =
                LiteData.Get<S2T>(S2T.Id);
            s2T.OutText = S2T.OutText;
            LiteData.Update(s2T);
            // Ext "txt" writes plain text; any other value writes a .docx holding the whole text
            // as one run in one paragraph, to the record's stored path.
            if (Ext == "txt")
            {
                
                await File.WriteAllTextAsync(s2T.OurPath,S2T.OutText);
            }
            else
            {
                XWPFDocument document = new XWPFDocument();
                document.CreateParagraph().CreateRun().SetText(S2T.OutText);
                // File.Create replaces any existing file at that path.
                using (var stream = File.Create(s2T.OurPath))
                {
                    document.Write(stream);
                } 
            }
            
            // Builds a notice with an icon, a success message and a close button, shown in the
            // DialogHost identified as "Dialog".
            var panel=new StackPanel()
            {
                Margin = new Thickness(15,15,15,15),
                Orientation = Orientation.Horizontal,
            };
            Image success = new Image();
            success.VerticalAlignment=VerticalAlignment.Center;
            success.Source = SourceFrom();
            TextBlock text = new TextBlock();
            text.Text = " 保存成功，已按原路径存储文档";
            text.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(success);
            panel.Children.Add(text);
            var close = new Button()
            {
                Width = 20,
                Height = 20,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.Black,
                Style = Application.Current.FindResource("MaterialDesignIconButton") as Style,
                Content = new PackIcon { Kind = PackIconKind.Close, Width = 16,Height = 16 },
                Margin = new Thickness(20,0,-5,0),
            };
            close.Click += (s, e) =>
            {
                DialogHost.Close("Dialog");
            };
            panel.Children.Add(close);
            DialogHost.Show(panel, "Dialog");
            
            // Closes the notice after 3 seconds on the UI thread; any exception from closing is
            // swallowed, and the notice may already have been closed by its button.
            Task.Run(async () =>
            {
                await Task.Delay(3000);
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        DialogHost.Close("Dialog");
                    });
                }
                catch (Exception)
                {

                }
                
            });

        });
        
        /// <summary>
        /// If the resource is missing, GetResourceStream returns null and reading its Stream
        /// throws; the catch then returns null and the Image shows nothing.
        /// </summary>
        private static BitmapSource SourceFrom()
        {
            System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(new Uri("/Assets/icon/1.png", UriKind.Relative));

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image does not depend on the
            // resource stream afterwards and the stream is closed after it.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;

            try
            {

                using var stream = sri.Stream;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // Freezing makes the bitmap immutable, so it can be used from threads other than
                // the one that created it.
                bitmap.Freeze();
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Asks for a target file on the UI thread and writes the output text in the same format
        /// rule as saving; a cancelled dialog leaves fn empty, and nothing is written.
        /// </summary>
        public ReactiveCommand<Unit,Unit> DownCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            var fn = string.Empty;
            await Dispatcher.InvokeAsync(() =>
            {
                SaveFileDialog saveFileDialog = new ()
                {
                    Filter = Ext == "txt" ? "文本文件(*.txt)|*.txt" : @"Word(*.docx)|*.docx"
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    fn = saveFileDialog.FileName;
                }
            });
            if (string.IsNullOrEmpty(fn))
            {
                return;
            }
            if (Ext == "txt")
            {
                await File.WriteAllTextAsync(fn,S2T.OutText);
            }
            else
            { 
                XWPFDocument document = new XWPFDocument();
                document.CreateParagraph().CreateRun().SetText(S2T.OutText);
                using (var stream = File.Create(fn))
                {
                    document.Write(stream);
                } 
            }
            // The "/select," argument makes Explorer open the folder with the new file
            // highlighted.
            Process.Start("explorer.exe","/select," + fn);
        });

        /// <summary>
        /// Cancels the progress loop if it was started, then closes and disposes the processor.
        /// Commands that reach the processor afterwards would use a disposed object.
        /// </summary>
        public void Close()
        {
            if (_cts is not null && !_cts.IsCancellationRequested)
            {
                _cts?.Cancel();
            }
            _processor.Close();
            _processor.Dispose();
        }
        
        /// <summary>
        /// Called only from the first Play, so normally one loop runs. The loop rereads the `_cts`
        /// field on each pass instead of holding a token. It polls every 250 ms, swallows any
        /// exception and keeps going until cancelled.
        /// </summary>
        private void StartUpdateProgress()
        {
            if (_cts is not null)
            {
                _cts.Dispose();
            }
            _cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    try
                    {
                        if (_processor.WaveOut.PlaybackState == PlaybackState.Playing)
                        {
                            CurrentTime = _processor.ProcessorStream.CurrentTime;
                            await Task.Delay(250);
                        }
                        else
                        {
                            await Task.Delay(250);
                        }
                    }
                    catch
                    {
                        await Task.Delay(250);
                    }
                }
                
            });
        }

        /// <summary>
        /// Maps o to a speed: 0 gives 0.5 and 2 gives 1.5. Otherwise the result is 2 when the
        /// current X is 3 and 1 in every other case; for example, o = 1 with X = 1 gives 1.
        /// </summary>
        private double GetX(float o)
        {
            if (o == 0) return 0.5;
            if (o == 2) return 1.5;
            if (X == 3) return 2;
            return 1;
        }
    }
}
