/*
 * Backs a feedback dialog: three required reactive fields hold the contact type, contact value and
 * message text. The submit command checks validation, posts the fields with app and user details
 * as JSON, then closes the dialog and shows a success notice. The close command only closes the
 * dialog.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Flurl.Http;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using ElraTec.Util;

namespace ElraTec.ViewModels
{
    public class FeedbackViewModel : ReactiveValidationObject
    {
        /// <summary>
        /// Each read of this property builds a new command around SubmitAsync rather than reusing
        /// one instance.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SubmitCmd => ReactiveCommand.CreateFromTask(SubmitAsync);

        private async Task SubmitAsync()
        {
            // While validation reports errors nothing is sent and the dialog stays open.
            if (HasErrors)
            {
                return;
            }

            // The key entry joins type and value, so KeyType "QQ" with Key "12345" gives
            // "QQ:12345".
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"key",KeyType+ ":"+ Key},
                {"content", Cont},
                {"class", "System"},
                {"type", "feedback"},
                {"token", "YOUR_FEEDBACK_TOKEN"},
                {"soft_type", MyData.SoftType},
                {"user_id", UserConfig.Instance.Uid},
                {"version", MyData.Version}
            };

            // If the post throws, the close and notice lines after it don't run.
            await "http://api.feedback.example/index.php".PostJsonAsync(data);
            DialogHost.CloseDialogCommand.Execute(null, null);
            NotifierUtil.ShowSuccess("提交成功");
        }
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() =>
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        });

        [Reactive]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "必填")]
        public string KeyType { set; get; }
        [Reactive]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "必填")]
        public string Key { set; get; }
        [Reactive]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "必填")]
        public string Cont { set; get; }
        public FeedbackViewModel()
        {
            // Starts KeyType non-empty, so users who keep the default need not fill it.
            KeyType = "QQ";
        }
    }
}
