/*
 * Holds a text value and a nullable dialog result for a dialog. Any non-null result, including the
 * false set by the close command, closes the current MaterialDesign dialog host.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ElraTec.Models;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ElraTec.ViewModels
{
    public class PolyphoneViewModel: ViewModelBase
    {
        [Reactive]
        public bool? DialogResult { get; set; }
        [Reactive]
        public string Text { get; set; }

        public PolyphoneViewModel()
        {
            CloseCmd = ReactiveCommand.Create(() => { DialogResult = false; });

            // WhenAnyValue emits the current value at once, and the Where filter drops that
            // initial null so the dialog is not closed as soon as it is built.
            this.WhenAnyValue(x => x.DialogResult)
                    .Where(x => x.HasValue)
                    .Subscribe(x => DialogHost.CloseDialogCommand.Execute("", null));
        }

        public ReactiveCommand<Unit, Unit> CloseCmd { get; }
        private void Close()
        {
            DialogResult = false;
        }
    }
}
