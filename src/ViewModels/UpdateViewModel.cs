using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Diagnostics;
using System.Reactive;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// Represents a ViewModel for the update dialog box.
    /// </summary>
    public class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the result of the dialog box.
        /// </summary>
        [Reactive]
        public bool? DialogResult { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a new version is available.
        /// </summary>
        [Reactive]
        public bool? NewVer { get; set; }

        /// <summary>
        /// Gets or sets the version string.
        /// </summary>
        [Reactive]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the URL of the update.
        /// </summary>
        [Reactive]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets a tip for the update.
        /// </summary>
        [Reactive]
        public string Tip { get; set; }

        /// <summary>
        /// Gets or sets information about the update.
        /// </summary>
        [Reactive]
        public string UpdateInfo { get; set; }

        /// <summary>
        /// Gets or sets the size of the update file.
        /// </summary>
        [Reactive]
        public string Size { get; set; }

        /// <summary>
        /// Gets a command to close the dialog box.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() => { DialogHost.CloseDialogCommand.Execute(false, null); });


        /// <summary>
        /// Gets a command to update the application.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UpdateCmd { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateViewModel"/> class.
        /// </summary>
        public UpdateViewModel()
        {
            // Starts as no new version until the caller sets it, and at the download page until
            // the caller sets the update's own address.
            NewVer = false;
            Url = "http://download.example";

            UpdateCmd = ReactiveCommand.Create(() =>
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo(Url);
                process.StartInfo = startInfo;
                // Shell execution is needed to open a URL in the default browser; without it .NET
                // 5 tries to run the address as a program and Start throws.
                process.StartInfo.UseShellExecute = true;
                process.Start();

                // Runs only after Start returns, so if Start throws, the dialog stays open.
                // Closing passes true as the dialog result, while CloseCommand passes false.
                DialogHost.CloseDialogCommand.Execute(true, null);
            });
        }
    }
}
