/*
 * Gives the view models ReactiveObject change notification, which their [Reactive] properties
 * need.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace ElraTec.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
        public ViewModelBase()
        {
        }
    }
}
