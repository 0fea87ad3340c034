using System;
using System.Windows;
using System.Windows.Interop;
using ElraTec.ViewModels;

namespace ElraTec
{
    /// <summary>
    /// 主窗口：三个功能页、登录与会员、菜单对话框
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // 登录 SDK 的窗口以主窗口为父窗口
            SourceInitialized += (s, e) => viewModel.WindowHandle = new WindowInteropHelper(this).Handle;
            Loaded += (s, e) => viewModel.LoadedWindowCommand.Execute().Subscribe();
        }
    }
}
