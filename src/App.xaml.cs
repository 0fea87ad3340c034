using System.Text;
using System.Windows;
using ElraTec.Util;
using ElraTec.ViewModels;

namespace ElraTec
{
    /// <summary>
    /// 程序入口：注册 GBK 等代码页编码（StringLenConv 用），初始化通知，显示主窗口
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            NotifierUtil.Init();
            MainWindow = new MainWindow(new MainWindowViewModel());
            MainWindow.Show();
        }
    }
}
