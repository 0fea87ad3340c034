/*
 * Loads every stored T2S record off the UI thread for a routable ReactiveUI view. The constructor
 * raises IsLoading, reads on a pool thread after a short delay, then switches to the UI dispatcher
 * to clear the flag and fill Data.
 */
using NAudio.Wave;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElraTec.Model;
using ElraTec.Util;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Concurrent;
using ReactiveUI.Fody.Helpers;

namespace ElraTec.ViewModels
{
    public class T2SLViewModel : ReactiveObject, IRoutableViewModel
    {
        public IScreen HostScreen { get; }

        private readonly SourceList<bool> _items = new SourceList<bool>();

        public T2SLViewModel(IScreen screen)
        {
            HostScreen = screen;
            Data = new ObservableCollection<T2S>();
            IsLoading = true;
          
            // The task is not awaited, so the constructor returns at once and the view shows the
            // loading state meanwhile; read errors are logged, not thrown.
            Task.Run(async () =>
            {
                await Task.Delay(200);
                IEnumerable<T2S> da = null;
                try
                {
                    da = LiteData.Gets<T2S>();
                }
                catch (Exception e)
                {
                    Logs.Error(e, "T2SL");
                }

                // Data is an ObservableCollection the view binds to, so it is changed only on the
                // UI thread.
                Dispatcher.Invoke(() =>
                {
                    IsLoading = false;

                    // A null result, or a failed read, leaves the list empty, but loading is still
                    // cleared.
                    if (da != null)
                    {
                        Data.AddRange(da);
                    }
                });

            });
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is set before the task uses
        /// it; Application.Current must exist when the view model is built.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher = Application.Current.Dispatcher;
        [Reactive]
        public bool IsLoading { get; set; }
        public string UrlPathSegment { get; } = "T2SLViewModel";
        public ObservableCollection<T2S> Data { get; }
    }
}
