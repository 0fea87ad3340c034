/*
 * Drives a login dialog with two routes: scanning a QR code that is polled for confirmation, or
 * entering a phone number and an SMS code. The tab index picks the route: tab 0 fetches a QR code
 * and starts a timed polling loop, and any other tab cancels that loop through the shared
 * tokenSource. Either route stores the user id and key in UserConfig and sets DialogResult. A
 * subscription on DialogResult then closes the hosting DialogHost. The SMS button is enabled only
 * while CaptchaTip shows its idle text, so the send request and the countdown control it through
 * that one string.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Flurl;
using Flurl.Http;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using ElraTec.Util;

namespace ElraTec.ViewModels
{
    public class LoginViewModel : ReactiveValidationObject
    {
        /// <summary>
        /// Captured at construction so the thread-pool timer and the polling loop in Check can move
        /// property changes onto the UI thread.
        /// </summary>
        private readonly Dispatcher Dispatcher;
        /// <summary>
        /// 取消登录
        /// </summary>
        private CancellationTokenSource tokenSource = null;


        #region 属性

        /// <summary>
        /// Stays null while the dialog is open. It becomes false on close and true after either
        /// login succeeds, and any non-null value closes the dialog.
        /// </summary>
        [Reactive]
        public bool? DialogResult { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        [Reactive]
        public string QR { get; set; }
        /// <summary>
        /// Tab 0 is the QR route. WhenAnyValue emits the current value on subscribing, so a QR code
        /// is requested as soon as the view model is built.
        /// </summary>
        [Reactive]
        public int SelectedIndex { get; set; }
        /// <summary>
        /// 是否扫码登陆
        /// </summary>
        [Reactive]
        public bool IsWxLogin { get; private set; }
        /// <summary>
        /// 手机号
        /// </summary>
        [Reactive]
        public string Tel { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        [Reactive]
        public string Captcha { get; set; }
        /// <summary>
        /// 验证码提示
        /// </summary>
        [Reactive]
        public string CaptchaTip { get; set; }
        /// <summary>
        /// 倒数时间
        /// </summary>
        [Reactive]
        public string Djs { get; set; }
        /// <summary>
        /// 提示
        /// </summary>
        [Reactive]
        public string ErrorTip { get; set; }
        /// <summary>
        /// 加载中
        /// </summary>
        [Reactive]
        public bool IsLoading { get; set; }
        /// <summary>
        /// 是否过期
        /// </summary>
        [Reactive]
        public bool IsRefresh { get; set; }

        #endregion

        #region 命令

        public ReactiveCommand<Unit, Unit> CloseCmd { get; }

        public ReactiveCommand<Unit, Unit> LoginCmd { get; }

        public ReactiveCommand<Unit, Unit> CaptchaCmd { get; }

        /// <summary>
        /// Has no can-execute condition, so a new QR code can be requested at any time, including
        /// while a previous one is still polling.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RefreshCmd { get; }

        #endregion

        public LoginViewModel()
        {
            // Requires a running WPF Application, because Application.Current is read here without
            // a null check.
            Dispatcher = Application.Current.Dispatcher;

            // This exact text also acts as the enable flag for CaptchaCmd. Every place that
            // re-enables sending must assign the identical string.
            CaptchaTip = "获取验证码";
            Djs = "";
            CloseCmd = ReactiveCommand.Create(() =>
            {
                DialogResult = false;
            });
            RefreshCmd = ReactiveCommand.CreateFromTask(GetQrAsync);

            // The SMS button is off while sending or counting down, and also while the phone
            // number is empty.
            var canGetCode = this.WhenAnyValue(x => x.Tel, x => x.CaptchaTip, (tel, tip) => tip == "获取验证码" && !string.IsNullOrEmpty(tel)).DistinctUntilChanged();
            CaptchaCmd = ReactiveCommand.CreateFromTask(GetCaptchaAsync, canGetCode);
            // The phone must be 11 digits starting with 1: "13800000000" passes, but "1380000000"
            // (10 digits) does not.
            var canLogin = this.WhenAnyValue(x => x.Tel, x => x.Captcha, (tel, c) => !string.IsNullOrEmpty(c) && !string.IsNullOrEmpty(tel) && Regex.IsMatch(tel, "^1\\d{10}$")).DistinctUntilChanged();
            LoginCmd = ReactiveCommand.CreateFromTask(LoginExecuteAsync, canLogin);

            #region 绑定事件

            // Tab 0 is QR login and requests a new code. Any other tab cancels the current QR
            // polling through the shared token.
            this.WhenAnyValue(x => x.SelectedIndex).Subscribe(async x =>
            {
                IsWxLogin = x == 0;
                if (IsWxLogin)
                {
                    await GetQrAsync();
                    return;
                }
                if (tokenSource != null && !tokenSource.IsCancellationRequested)
                {
                    tokenSource.Cancel();
                }
            });
            // HasValue skips the initial null emission. The value is passed on as the dialog's
            // close parameter.
            this.WhenAnyValue(x => x.DialogResult).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                if (x.HasValue)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DialogHost.CloseDialogCommand.Execute(x, null);
                    });
                }
            });

            #endregion

            Tel = string.Empty;
            Captcha = string.Empty;
            IsLoading = false;
            IsRefresh = false;
            SelectedIndex = 0;
        }

        /// <summary>
        /// 验证登录信息
        /// </summary>
        /// <returns></returns>
        private async Task LoginExecuteAsync()
        {
            // Cleared first so a stale message does not remain after a retry.
            ErrorTip = "";
            try
            {
                // Any exception in this block, including a missing JSON member, is only logged,
                // and ErrorTip stays empty.
                dynamic data = await Common.GetBaseUrl("class=Sms", "type=checkCode",
                   $"code={Captcha}", $"phone={Tel}").GetJsonAsync();
                if (!data.success)
                {
                    ErrorTip = "请求失败，请重试。";
                    return;
                }
                dynamic result = data.result;
                if (!result.status)
                {
                    // On a rejected code, the server's own message is shown to the user.
                    ErrorTip = result.error_msg;
                    return;
                }
                // ToString turns the id into a string whatever JSON type it arrives as.
                string user_id = result.user_id.ToString();
                string open_key = result.open_key;
                UserConfig.Instance.Uid = user_id;
                UserConfig.Instance.OpenKey = open_key;
                UserConfig.Instance.IsLogin = true;

                // The dialog closes here, before the user info is fetched, so the remaining calls
                // finish after it is gone.
                DialogResult = true;

                //登录成功后获取用户信息
                await Common.GetUserInfoAsync();

                // Statistics failures are swallowed so they cannot turn a completed login into a
                // logged error.
                try
                {
                    await Common.GetBaseUrl("class=System", "type=LoginStatistics", $"user_id={user_id}").AllowAnyHttpStatus().GetAsync();
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Logs.Error(ex, "登录错误");
            }
        }

        private async Task GetCaptchaAsync()
        {
            try
            {
                // Leaving the idle text disables CaptchaCmd through canGetCode, so a second send
                // cannot start while this one is in flight.
                CaptchaTip = "发送中...";
                dynamic data = await Common.GetBaseUrl("class=Sms", "type=getMsm",
                    "phone=" + Tel).GetJsonAsync();

                if (!data.success)
                {
                    CaptchaTip = "获取验证码";
                    return;
                }
                // The token outlives the 60-tick countdown by 10 seconds, so the countdown
                // normally ends through its own Cancel at tick 60. It is the countdown's own, so
                // it never cancels QR polling.
                var countdown = new CancellationTokenSource(TimeSpan.FromSeconds(70));
                // Running on the main scheduler lets CaptchaTip change without the Dispatcher.
                var observable = Observable.Interval(TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler);
                observable.Where(o => o <= 60).Subscribe(o =>
                 {
                     if (o >= 60)
                     {
                         CaptchaTip = "获取验证码";
                         countdown.Cancel();
                         return;
                     }
                     // Tick 0 shows 59s and tick 59 shows 0s. The next tick, 60, restores the idle
                     // text.
                     CaptchaTip = $"重新发送({(59 - o)}s)";
                 }, countdown.Token);
            }
            catch
            {
                // The idle text enables sending again after a send error, as after a refusal.
                CaptchaTip = "获取验证码";
            }
        }

        /// <summary>
        /// 获取二维码
        /// </summary>
        /// <returns></returns>
        private async Task GetQrAsync()
        {
            // The tick-based random parameter makes each request URL differ.
            Url url = "http://open.qrlogin.example/index.php".SetQueryParam("web", 0).SetQueryParam("soft_type", MyData.SoftType).SetQueryParam("class", "WeChat").SetQueryParam("type", "GetCode").SetQueryParam("token", "YOUR_API_TOKEN").SetQueryParam("random", DateTime.Now.Ticks);
            IsLoading = true;
            (dynamic json, dynamic image) = await Task.Run(async () =>
             {
                 try
                 {
                     var json = await url.GetJsonAsync();
                     // On success, returns the polling guid and the QR image. On any other result,
                     // it returns an empty pair typed as object so both branches have the same
                     // tuple type.
                     return (json.success == true) ? (json.guid, json.result) : ((object)string.Empty, (object)string.Empty);
                 }
                 catch (Exception)
                 {
                     return ((object)string.Empty, (object)string.Empty);
                 }
             });
            IsLoading = false;
            // An empty guid means the fetch failed. The old image and IsRefresh are then left
            // unchanged and no polling starts.
            if (!string.IsNullOrEmpty(json))
            {
                QR = image;
                IsRefresh = false;
                Check(json);
            }
        }

        /// <summary>
        /// 扫码登录验证
        /// </summary>
        private void Check(string guid)
        {
            // A fresh source replaces the previous one, which is cancelled so that an earlier
            // countdown and poll loop end. The 60-second timeout ends both the countdown and the
            // polling loop below, which keep to their own source.
            tokenSource?.Cancel();
            var cts = tokenSource = new CancellationTokenSource(60 * 1000);
            //订阅定时器，第一秒开始每一秒执行一次
            var observable = Observable.Interval(TimeSpan.FromSeconds(1)).Where(o => o <= 60 - 1);
            observable.Subscribe(o =>
            {
                string djs;
                if (o >= 60 - 1)
                {
                    djs = "";
                }
                else
                {
                    djs = $"({(60 - 1) - o}s)";
                }
                // Interval without a scheduler fires off the UI thread, so the bound property is
                // set through the Dispatcher.
                Dispatcher.Invoke(() => Djs = djs);
            }, cts.Token);
            // Passing the token means the task never starts if the source is cancelled before it
            // is scheduled.
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    try
                    {
                        dynamic json = await Common.GetBaseUrl("class=WeChat", "type=Polling", "web=0", $"guid={guid}").GetJsonAsync();

                        // A poll with no success field is treated as "not yet" and retried after
                        // 1.5 seconds.
                        if (json.success == null)
                        {
                            await Task.Delay(1500);
                            continue;
                        }
                        dynamic result = json.result;
                        // Any status other than "success", such as a code that has not been
                        // scanned yet, also waits and polls again.
                        if (result.status != "success")
                        {
                            await Task.Delay(1500);
                            continue;
                        }
                        string user_id = result.user_id.ToString();
                        string key = result.open_key;

                        var response = await Common.GetBaseUrl("class=WeChat", "type=GetUserInfo", "user_id=" + user_id).AllowAnyHttpStatus().GetAsync();
                        // A failed user-info call goes straight back to polling without the
                        // 1.5-second wait.
                        if (response.StatusCode != 200)
                        {
                            continue;
                        }
                        dynamic userInfo = await response.GetJsonAsync();
                        if (userInfo.success != true)
                        {
                            continue;
                        }
                        try
                        {
                            await Common.GetBaseUrl("class=System", "type=LoginStatistics", "user_id=" + user_id).AllowAnyHttpStatus().GetAsync();
                        }
                        catch (Exception ex) { Logs.Error("LoginStatistics:" + ex.Message); }
                        // DialogResult and UserConfig are set on the UI thread in one dispatcher
                        // call.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            DialogResult = true;

                            // PackDay is 0 unless is_package is true, and only in that case is
                            // pack_day read.
                            UserConfig.Instance.PackDay = userInfo.result.is_package == true ? (long)userInfo.result.pack_day : 0;
                            UserConfig.Instance.Photo = userInfo.result.photo;
                            UserConfig.Instance.Nickname = userInfo.result.username;

                            UserConfig.Instance.Uid = user_id;
                            UserConfig.Instance.OpenKey = key;

                            UserConfig.Instance.IsLogin = true;
                        });
                        // Cancelling after saving stops the countdown. Breaking with DialogResult
                        // set skips the expiry branch below.
                        UserConfig.Save();
                        cts.Cancel();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // After an exception, the loop waits before logging so that repeated
                        // failures do not poll back-to-back.
                        await Task.Delay(1500);
                        Logs.Error("err:" + ex.Message);
                    }

                }
                // A null DialogResult means the loop ended without login, by timeout or by
                // switching tabs, so the QR code is flagged as expired for refresh, unless a newer
                // code has replaced it.
                if (!DialogResult.HasValue && cts == tokenSource)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        Djs = "";
                        IsRefresh = true;
                    });
                }
            }, cts.Token);
        }
    }
}
