/*
 * Shows the login screen for LoginViewModel using ReactiveUI bindings. The view model lives in a
 * dependency property, and ReactiveUI reaches it through IViewFor. All bindings are created when
 * the view is activated and registered with d, so they are disposed on deactivation. IsWxLogin
 * switches between the wx and sj panels.
 */
using MahApps.Metro.Controls;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ElraTec.ViewModels;

namespace ElraTec.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl, IViewFor<LoginViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so the view model can be set through WPF property
        /// mechanisms as well as by ReactiveUI.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
                DependencyProperty.Register(nameof(ViewModel), typeof(LoginViewModel), typeof(LoginView));

        public LoginViewModel ViewModel
        {
            get => (LoginViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException here.
            set => ViewModel = (LoginViewModel)value;
        }

        public LoginView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // ViewModel -> View
                d(this.Bind(ViewModel, x => x.SelectedIndex, x => x.tls.SelectedIndex));

                // These are two-way bindings, so text typed into the boxes flows back to Captcha
                // and Tel.
                d(this.Bind(ViewModel, x => x.Captcha, x => x.CaptchaTextBox.Text));
                d(this.Bind(ViewModel, x => x.Tel, x => x.TelTextBox.Text));

                d(this.OneWayBind(ViewModel, x => x.QR, x => x.qr.Source));
                // A bool bound to Visibility uses ReactiveUI's default conversion: true gives
                // Visible and false gives Collapsed.
                d(this.OneWayBind(ViewModel, x => x.IsWxLogin, x => x.wx.Visibility));
                // This inverts the wx binding, so exactly one of the wx and sj panels is visible
                // at a time.
                d(this.OneWayBind(ViewModel, x => x.IsWxLogin, x => x.sj.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, x => x.IsLoading, x => x.loading.Visibility));
                // The tip text is shown only while CaptchaTip has text and collapsed while it is
                // empty.
                d(this.OneWayBind(ViewModel, x => x.CaptchaTip, x => x.CaptchaTip.Visibility, x => string.IsNullOrEmpty(x) ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, x => x.CaptchaTip, x => x.CaptchaTip.Text));


                d(this.OneWayBind(ViewModel, x => x.IsRefresh, x => x.mask.Visibility));
                // While IsRefresh is true, the mask is shown and qrtip is hidden, and the reverse
                // when it is false.
                d(this.OneWayBind(ViewModel, x => x.IsRefresh, x => x.qrtip.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                // Djs is visible only while the countdown text is non-empty.
                d(this.OneWayBind(ViewModel, x => x.Djs, x => x.Djs.Visibility, x => string.IsNullOrEmpty(x) ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, x => x.Djs, x => x.Djs.Text));
                d(this.OneWayBind(ViewModel, x => x.ErrorTip, x => x.ErrorTip.Text));


                // 控制
                d(this.BindCommand(ViewModel, x => x.CloseCmd, x => x.btnClose));
                d(this.BindCommand(ViewModel, x => x.LoginCmd, x => x.btnLogin));
                //获取验证码
                d(this.OneWayBind(ViewModel, x => x.CaptchaTip, x => x.btnCode.Content));
                // btnCode also takes its Content from CaptchaTip, so the button caption and the
                // tip text always match.
                d(this.BindCommand(ViewModel, x => x.CaptchaCmd, x => x.btnCode));
                //刷新按钮
                d(this.BindCommand(ViewModel, x => x.RefreshCmd, x => x.btnRefresh));
            });
        }
    }
}
