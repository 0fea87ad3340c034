/*
 * Backs a contact dialog whose only action closes the MaterialDesign dialog host; CloseCommand is
 * rebuilt on every read.
 */
using ReactiveUI;
using System.Reactive;
using MaterialDesignThemes.Wpf;

namespace ElraTec.ViewModels
{
    public class ContactViewModel : ViewModelBase
    {
        public ReactiveCommand<Unit, Unit> CloseCommand =>
               ReactiveCommand.Create(() =>
               {
                   DialogHost.CloseDialogCommand.Execute(null, null);
               });
        public ContactViewModel()
        {

        }
    }
}
