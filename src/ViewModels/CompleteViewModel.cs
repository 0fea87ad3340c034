/*
 * Drives a completion dialog whose buttons only set DialogResult; a subscription on that property
 * then closes the MaterialDesign dialog host, passing the value back as the dialog result.
 */
using ReactiveUI;
using System.Reactive;
using ReactiveUI.Fody.Helpers;
using MaterialDesignThemes.Wpf;
using System.Reactive.Linq;
using System.Windows;
using System;

namespace ElraTec.ViewModels
{
    public class CompleteViewModel : ViewModelBase
    {
        [Reactive]
        public string Title { get; set; }
        [Reactive]
        public string Msg { get; set; }
        [Reactive]
        public string File { get; set; }
        [Reactive]
        public bool? DialogResult { get; set; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> VipCommand { get; }
        public ReactiveCommand<string, Unit> OpenCommand { get; }

        public CompleteViewModel()
        {
            Title = "温馨提示";
            CloseCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = false;
            });
            VipCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
            });
            // Opens Explorer with file x selected, where the quotes keep a path with spaces as one
            // argument, then closes the dialog with false.
            OpenCommand = ReactiveCommand.Create<string>(x =>
            {
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{x}\"")?.Dispose();
                DialogResult = false;
            });

            // The initial null is ignored, so the dialog closes only once a command sets true or
            // false; for example, VipCommand closes it with true.
            this.WhenAnyValue(x => x.DialogResult)
                .SubscribeOnDispatcher()
                .Subscribe(x => { if (x != null) DialogHost.CloseDialogCommand.Execute(x, null); });
        }
    }
}
