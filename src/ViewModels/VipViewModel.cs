using System.Reactive;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ElraTec.Util;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// 会员对话框：显示登录用户的昵称、头像和会员到期时间
    /// </summary>
    public class VipViewModel : ViewModelBase
    {
        public UserConfig User => UserConfig.Instance;

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() =>
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        });
    }
}
