/*
 * Backs a tip dialog with a title, a message and two commands. Each command only sets
 * DialogResult, and a subscription on that property closes the hosting DialogHost, passing the
 * value as the close parameter. Setting DialogResult from anywhere therefore closes the dialog.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace ElraTec.ViewModels
{
    public class VipTipViewModel : ViewModelBase
    {
        /// <summary>
        ///     提示标题
        /// </summary>
        [Reactive]
        public string Title { get; set; }

        /// <summary>
        ///     提示信息
        /// </summary>
        [Reactive]
        public string Msg { get; set; }


        /// <summary>
        ///     弹窗返回结果
        /// </summary>
        [Reactive]
        public bool? DialogResult { get; set; }


        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        public ReactiveCommand<Unit, Unit> VipCommand { get; }

        public VipTipViewModel()
        {
            Title = "温馨提示";
            CloseCommand = ReactiveCommand.Create(() => { DialogResult = false; });

            VipCommand = ReactiveCommand.Create(() => { DialogResult = true; });
            // WhenAnyValue first emits the initial null, which HasValue skips. Setting the same
            // value again raises no change, so it does not close a second time.
            this.WhenAnyValue(x => x.DialogResult).SubscribeOnDispatcher()
                .Subscribe(x =>
                {
                    if (x.HasValue)
                    {
                        DialogHost.CloseDialogCommand.Execute(x, null);
                    }
                });
        }

        /// <summary>
        /// Setting false closes the dialog through the subscription above.
        /// </summary>
        private void Close()
        {
            DialogResult = false;
        }

        private void Submit()
        {
            DialogResult = true;
        }
    }
}
