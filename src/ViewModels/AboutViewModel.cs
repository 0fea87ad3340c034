/*
 * Backs an about dialog: one command closes the MaterialDesign dialog host, and another passes a
 * URL string to the operating-system shell.
 */
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using System.Reactive;

namespace ElraTec.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// This property is expression-bodied, so each read builds a new command; it closes the
        /// current dialog without a result value.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand =>
               ReactiveCommand.Create(() =>
               {
                   DialogHost.CloseDialogCommand.Execute(null, null);
               });
        public ReactiveCommand<string, Unit> OpenUrlCmd =>
            ReactiveCommand.Create<string>(OpenUrl);
        public AboutViewModel()
        {
        }
        private void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            // UseShellExecute makes the shell open the string with its default handler, such as a
            // browser for a web link; Start can return null, hence the null-conditional Dispose.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            })?.Dispose();
        }
    }
}
