using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using ReactiveUI;
using ElraTec.Util;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// 各页的历史记录面板
    /// </summary>
    public static class History
    {
        /// <summary>
        /// The history reloads from LiteDB only when the panel becomes visible (showLs turns true),
        /// newest Id first. The 200 ms throttle collapses quick toggles into one load. loading is
        /// called with true before the load and with false once data holds the records.
        /// </summary>
        public static IDisposable ReloadWhenShown<T>(IObservable<bool> showLs, ObservableCollection<T> data, Action<bool> loading) where T : IId
        {
            var dispatcher = Application.Current.Dispatcher;
            return showLs
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async x =>
                {
                    if (x)
                    {
                        await dispatcher.InvokeAsync(() => loading(true));
                        var lsData = LiteData.Gets<T>().OrderByDescending(o => o.Id);
                        await dispatcher.InvokeAsync(() =>
                        {
                            data.Clear();
                            if (lsData != null)
                            {
                                data.AddRange(lsData);
                            }

                            loading(false);
                        });
                    }
                });
        }
    }
}
