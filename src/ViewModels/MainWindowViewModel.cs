/*
 * Runs the main window: it registers a view for each page and dialog, owns the navigation stack,
 * and sets up commands for switching pages, signing in and out, membership and the help menu.
 * After the window loads, a background task starts the LXDll login library with two callbacks.
 * Only when that succeeds does IsInit become true, which unlocks the login and membership
 * commands. Login JSON, whether from the status call or a callback, goes through MyLoginCallback
 * to GetUserId, which trades the token with a web service and fills UserConfig. Other code can
 * start the login or membership flow by posting a string on MessageBus.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Flurl;
using Flurl.Http;
using MaterialDesignThemes.Wpf;
using NAudio.CoreAudioApi;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using ElraTec.LX;
using ElraTec.Util;
using ElraTec.Views;

namespace ElraTec.ViewModels
{
    /// <summary>
    /// Serves as the IScreen for the page view models, which take it in their constructors so they
    /// can use Router.
    /// </summary>
    public class MainWindowViewModel : ReactiveObject, IScreen
    {
        /// <summary>
        /// Passed to LYSDK_LidLogin by Login and VipAsync; it stays IntPtr.Zero until something
        /// assigns it.
        /// </summary>
        public IntPtr WindowHandle { get; set; }
        public RoutingState Router { get; }
        /// <summary>
        /// The argument is the target page's name, compared against the current view model's
        /// UrlPathSegment in NavTo.
        /// </summary>
        public ReactiveCommand<string, Unit> NavCmd { get; }
        public ReactiveCommand<Unit, Unit> LoginCmd { get; }
        public ReactiveCommand<Unit, Unit> LogoutCmd { get; }
        public ReactiveCommand<Unit, Unit> VipCmd { get; }
        public ReactiveCommand<string, Unit> MenuCmd { get; }
        public ReactiveCommand<Unit, Unit> LoadedWindowCommand { get; }


        /// <summary>
        /// The delegates given to LYSDK_LidInit are kept in fields, so they stay reachable for as
        /// long as this view model does and not just for the init call.
        /// </summary>
        private LYSDK_LOGIN_CALLBACK loginCallback;
        private LYSDK_LOGOUT_CALLBACK logoutCallback;

        /// <summary>
        /// The Fody weaving raises change notifications for this property, and LoadedWindow sets it
        /// from a thread-pool thread.
        /// </summary>
        [Reactive] public bool IsInit { get; set; }

        public MainWindowViewModel(IMutableDependencyResolver dependencyResolver = null)
        {
            Router = new RoutingState();
            // With no resolver passed in, the registrations go to Splat's global container, which
            // is the one Locator.Current reads later in VipAsync and OpenMenuAsync.
            dependencyResolver ??= Locator.CurrentMutable;
            RegisterParts(dependencyResolver);

            NavCmd = ReactiveCommand.Create<string>(s => NavTo(s));
            // IsInit changes off the UI thread, so CanExecute updates are moved to the main
            // scheduler before the bound buttons see them.
            var canLogin = this.WhenAnyValue(x => x.IsInit).ObserveOn(RxApp.MainThreadScheduler);
            LoginCmd = ReactiveCommand.Create(Login, canLogin);
            // Logout has no IsInit gate, and local user data is only cleared when the library
            // reports back through MyLogoutCallback.
            LogoutCmd = ReactiveCommand.Create(() => { LXDll.LYSDK_LidLogout(); });
            VipCmd = ReactiveCommand.CreateFromTask(VipAsync, canLogin);
            MenuCmd = ReactiveCommand.CreateFromTask<string>(OpenMenuAsync);
            LoadedWindowCommand = ReactiveCommand.Create(LoadedWindow);
            // RegisterParts has already run, so the view for this first page is registered before
            // it is shown.
            Router.Navigate.Execute(new Text2SpeechViewModel(this));
            MessageBus.Current.Listen<string>()
                .Where(x => !string.IsNullOrEmpty(x))
                .Subscribe(x =>
                {
                    switch (x)
                    {
                        case "open_vip":
                            // Posts can arrive on any thread, so the command runs on the WPF
                            // dispatcher; strings other than these two are ignored.
                            Application.Current.Dispatcher.Invoke(() => VipCmd.Execute(Unit.Default));
                            break;
                        case "open_login":
                            Application.Current.Dispatcher.Invoke(() => LoginCmd.Execute(Unit.Default));
                            break;
                    }
                });
        }

        /// <summary>
        /// Each registration is a factory, so every lookup builds a new view instance; routing and
        /// the dialogs find views through these IViewFor&lt;T&gt; keys.
        /// </summary>
        private void RegisterParts(IMutableDependencyResolver dependencyResolver)
        {
            dependencyResolver.Register(() => new Text2SpeechView(), typeof(IViewFor<Text2SpeechViewModel>));
            dependencyResolver.Register(() => new Speech2TextView(), typeof(IViewFor<Speech2TextViewModel>));
            dependencyResolver.Register(() => new FanyiView(), typeof(IViewFor<FanyiViewModel>));
            dependencyResolver.Register(() => new VipView(), typeof(IViewFor<VipViewModel>));
            dependencyResolver.Register(() => new FeedbackView(), typeof(IViewFor<FeedbackViewModel>));
            dependencyResolver.Register(() => new ContactView(), typeof(IViewFor<ContactViewModel>));
            dependencyResolver.Register(() => new AboutView(), typeof(IViewFor<AboutViewModel>));
            dependencyResolver.Register(() => new PolyphoneView(), typeof(IViewFor<PolyphoneViewModel>));
            dependencyResolver.Register(() => new LoginView(), typeof(IViewFor<LoginViewModel>));
            dependencyResolver.Register(() => new UpdateView(), typeof(IViewFor<UpdateViewModel>));
        }


        private void NavTo(string s)
        {
            var current = Router.GetCurrentViewModel()?.UrlPathSegment;
            // Asking for the page already on top does nothing; for example, with
            // Speech2TextViewModel showing, "Speech2TextViewModel" returns here.
            if (current == s)
            {
                return;
            }

            if (s == "Text2SpeechViewModel")
            {
                var vm = Router.FindViewModelInStack<Text2SpeechViewModel>();
                if (vm == null)
                {
                    vm = new Text2SpeechViewModel(this);
                }
                else
                {
                    // A view model found in the stack is reused with ShowLs reset to false, then
                    // pushed again.
                    vm.ShowLs = false;
                }

                Router.Navigate.Execute(vm);
            }
            else if (s == "Speech2TextViewModel")
            {
                var vm = Router.FindViewModelInStack<Speech2TextViewModel>();
                if (vm == null)
                {
                    vm = new Speech2TextViewModel(this);
                }
                else
                {
                    vm.ShowLs = false;
                }

                Router.Navigate.Execute(vm);
            }
            else
            {
                // Any other name, including one that isn't recognised, lands on the FanyiViewModel
                // page.
                FanyiViewModel vm = Router.FindViewModelInStack<FanyiViewModel>();
                if (vm == null)
                {
                    vm = new FanyiViewModel(this);
                }
                else
                {
                    vm.ShowLs = false;
                }

                Router.Navigate.Execute(vm);
            }
        }

        private void LoadedWindow()
        {
            Task.Run(async () =>
            {
                // The library init is delayed by one second after the window loads.
                await Task.Delay(1000);
                string registerinfo = JsonSerializer.Serialize(new
                {
                    appid = AppInfo.Appid,
                    mchid = AppInfo.MchId,
                    key= AppInfo.Key
                });
                loginCallback = MyLoginCallback;
                logoutCallback = MyLogoutCallback;
                // A nonzero result means init failed: IsInit stays false, so login and membership
                // stay disabled.
                int result = LXDll.LYSDK_LidInit(registerinfo, loginCallback, logoutCallback);
                if (result != 0)
                {
                    Logs.Error("LYSDK_LidInit 失败");
                    return;
                }

                // Enables LoginCmd and VipCmd, which are both gated on IsInit (observed on the UI
                // thread); until init succeeds neither can run.
                IsInit = true;

                StringBuilder sb = new StringBuilder(1024);
                // The status return code isn't checked here; an empty buffer makes MyLoginCallback
                // stop at its empty check, and a session that already exists is handled just like
                // a login callback.
                LXDll.LYSDK_LidGetLoginStatus(sb, 1024);
                MyLoginCallback(sb.ToString());
            });
        }

        /// <summary>
        /// Reached from the library's login callback and from LoadedWindow; the success flag
        /// returned by GetUserId is dropped.
        /// </summary>
        private void MyLoginCallback(string loginInfo)
        {
            if (string.IsNullOrEmpty(loginInfo))
            {
                return;
            }

            LoginInfoResult lir = JsonSerializer.Deserialize<LoginInfoResult>(loginInfo);
            var m = lir?.LoginInfo;
            // m is null when the JSON holds no LoginInfo, which is no login either.
            if (m?.Loginstatus != true)
            {
                return;
            }

            GetUserId(m.Token);
        }

        /// <summary>
        /// Blocks on each request through .Result, so callers run it off the UI thread. It returns
        /// false when the login exchange reports failure or the member lookup returns a status
        /// other than 200.
        /// </summary>
        private bool GetUserId(string token)
        {
            dynamic obj = "https://api.example/index.php".SetQueryParam("token", "YOUR_API_TOKEN")
                .SetQueryParam("soft_type", MyData.SoftType)
                .SetQueryParam("class", "Lenovomm")
                .SetQueryParam("type", "login")
                .SetQueryParam("app_token", token).GetJsonAsync().Result;

            // This request has no AllowAnyHttpStatus, so Flurl throws on an error status rather
            // than reaching this check.
            if (!obj.success)
            {
                return false;
            }

            var result = obj.result;
            // These values are set in memory before the membership lookup and are written to
            // storage only by the Save call further down.
            UserConfig.Instance.Uid = result.uid;
            UserConfig.Instance.OpenKey = result.open_id;
            UserConfig.Instance.IsLogin = true;
            UserConfig.Instance.Token = token;
            UserConfig.Instance.Nickname = result.nickname;

            //获取用户是否为会员
            var r = Common.GetBaseUrl("class=WeChat", "type=GetUserInfo", "user_id=" + UserConfig.Instance.Uid)
                .AllowAnyHttpStatus().GetAsync().Result;
            // AllowAnyHttpStatus turns error statuses into a response rather than an exception; on
            // anything but 200 the method returns false, and the values set above stay in memory
            // unsaved.
            if (r.StatusCode != 200)
            {
                return false;
            }

            dynamic j = r.GetJsonAsync().Result;
            // When the lookup reports success false, nothing is saved but the method still returns
            // true.
            if (j.success == true)
            {
                dynamic o = j.result;
                // For example, is_package true with pack_day 30 gives PackDay 30; any other
                // is_package gives 0.
                if (o.is_package == true)
                {
                    UserConfig.Instance.PackDay = o.pack_day;
                }
                else
                {
                    UserConfig.Instance.PackDay = 0;
                }

                UserConfig.Instance.Photo = o.photo;
                UserConfig.Save();
            }

            return true;
        }

        private void MyLogoutCallback(int errorCode)
        {
            // Only error code 0 deletes the stored user; any other code leaves it as it is.
            if (errorCode == 0)
            {
                UserConfig.Delete();
            }
        }

        private void Login()
        {
            StringBuilder sb = new StringBuilder(1024);
            int result = LXDll.LYSDK_LidGetLoginStatus(sb, 1024);
            // When the status call fails, lir is null, so the check below treats it as not logged
            // in.
            LoginInfoResult lir = result == 0 ? JsonSerializer.Deserialize<LoginInfoResult>(sb.ToString()) : null;
            var m = lir?.LoginInfo;
            // A user already signed in to the SDK is not prompted again; the SDK login window
            // opens when the status call fails or reports no login.
            if (m?.Loginstatus == true)
            {
                return;
            }

            // A nonzero return from the library's login call shows an error notification.
            if (LXDll.LYSDK_LidLogin(this.WindowHandle) != 0)
            {
                NotifierUtil.ShowError("登录失败！");
            }
        }

        /// <summary>
        /// When not logged in locally, it first tries to reuse an existing SDK session token; if
        /// there is none it starts the SDK login, and if the token can't be used it reports a failed
        /// login; either way it returns without opening the membership dialog.
        /// </summary>
        private async Task VipAsync()
        {
            try
            {
                // IsLogin is this app's own flag, set by GetUserId; the library session may exist
                // even when this flag is false.
                if (!UserConfig.Instance.IsLogin)
                {
                    string token = null;
                    StringBuilder sb = new StringBuilder(1024);
                    if (LXDll.LYSDK_LidGetLoginStatus(sb, 1024) == 0)
                    {
                        LoginInfoResult lir = JsonSerializer.Deserialize<LoginInfoResult>(sb.ToString());
                        var m = lir?.LoginInfo;
                        if (m?.Loginstatus == true)
                        {
                            token = m.Token;
                        }
                    }

                    if (!string.IsNullOrEmpty(token))
                    {
                        // GetUserId blocks on its requests, so it runs off the UI thread.
                        if (!await Task.Run(() => GetUserId(token)))
                        {
                            NotifierUtil.ShowError("登录失败！");
                            return;
                        }
                    }
                    else
                    {
                        // Only starts the library login; the dialog isn't shown on this pass.
                        LXDll.LYSDK_LidLogin(this.WindowHandle);
                        return;
                    }
                }

                // The factory from RegisterParts builds a new VipView on each call.
                var vip = Locator.Current.GetService<IViewFor<VipViewModel>>();
                // Any dialog open on RootDialog is closed first, since a host can show only one
                // dialog at a time.
                if (DialogHost.GetDialogSession("RootDialog") != null)
                {
                    DialogHost.Close("RootDialog");
                }

                await DialogHost.Show(vip);
            }
            catch (Exception ex)
            {
                Logs.Error(ex, nameof(VipAsync));
            }
        }

        private async Task OpenMenuAsync(string s)
        {
            // Only these three menu names open a dialog; any other string does nothing.
            switch (s)
            {
                case "问题反馈":
                    var f = Locator.Current.GetService<IViewFor<FeedbackViewModel>>();
                    await DialogHost.Show(f);
                    break;
                case "联系客服":
                    var c = Locator.Current.GetService<IViewFor<ContactViewModel>>();
                    await DialogHost.Show(c);
                    break;
                case "关于我们":
                    var a = Locator.Current.GetService<IViewFor<AboutViewModel>>();
                    await DialogHost.Show(a);
                    break;
            }
        }
    }
}
