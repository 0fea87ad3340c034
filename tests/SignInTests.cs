using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ElraTec.LX;
using ElraTec.Util;
using ElraTec.ViewModels;
using Xunit;

namespace ElraTec.Tests
{
    /// <summary>
    /// Sign-in through the SDK into MainWindowViewModel's own callbacks, membership from the vendor
    /// server, and the feedback dialog's required fields.
    /// </summary>
    public class SignInTests
    {
        // MainWindowViewModel's constructor needs WPF, so its SDK callbacks are bound to an
        // uninitialised instance; the fields keep the delegates alive for the native library.
        private static readonly MainWindowViewModel window =
            (MainWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
        private static readonly LYSDK_LOGIN_CALLBACK onLogin = Callback<LYSDK_LOGIN_CALLBACK>("MyLoginCallback");
        private static readonly LYSDK_LOGOUT_CALLBACK onLogout = Callback<LYSDK_LOGOUT_CALLBACK>("MyLogoutCallback");

        private static T Callback<T>(string name) where T : Delegate =>
            (T)typeof(MainWindowViewModel).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(typeof(T), window);

        private static string StatusJson()
        {
            var sb = new StringBuilder(1024);
            Assert.Equal(0, LXDll.LYSDK_LidGetLoginStatus(sb, 1024));
            return sb.ToString();
        }

        private static LoginInfo Status() => JsonSerializer.Deserialize<LoginInfoResult>(StatusJson()).LoginInfo;

        private static async Task<UserConfig> SignInAsync()
        {
            await StandIn.Server;
            Assert.Equal(0, LXDll.LYSDK_LidInit(JsonSerializer.Serialize(new { appid = AppInfo.Appid }), onLogin, onLogout));
            Assert.Equal(0, LXDll.LYSDK_LidLogin(IntPtr.Zero));
            return UserConfig.Instance;
        }

        [Fact]
        public async Task SignsInThroughTheSdkAndOut()
        {
            var user = await SignInAsync();
            Assert.True(user.IsLogin);
            Assert.StartsWith("u", user.Uid);
            Assert.StartsWith("用户", user.Nickname);
            Assert.True(Status().Loginstatus);
            Assert.Equal(user.Token, Status().Token);
            var stored = Path.Combine(MyData.SysDir, "user.bin");
            Assert.Contains(user.Uid, File.ReadAllText(stored));

            Assert.Equal(0, LXDll.LYSDK_LidLogout());
            Assert.False(user.IsLogin);
            Assert.Equal(string.Empty, user.Nickname);
            Assert.False(Status().Loginstatus);
            Assert.False(File.Exists(stored));

            // A status without login info is no login.
            onLogin("{}");
            Assert.False(user.IsLogin);
        }

        [Fact]
        public async Task MembershipIsWhatTheVendorServerHolds()
        {
            var server = await StandIn.Server;
            var user = await SignInAsync();
            try
            {
                // LoadedWindow replays the SDK's login status through the login callback at start.
                server.SetPackDays(user.Uid, 30);
                onLogin(StatusJson());
                Assert.True(user.IsVip && user.ShowRenew);
                Assert.Equal(DateTime.Today.AddDays(30).ToShortDateString(), user.ETime);

                server.SetPackDays(user.Uid, 40 * 365);
                onLogin(StatusJson());
                Assert.True(user.IsVip && !user.ShowRenew);
                Assert.Equal("永久会员", user.ETime);

                server.SetPackDays(user.Uid, 0);
                onLogin(StatusJson());
                Assert.False(user.IsVip);
                Assert.Equal("暂未开通", user.ETime);
            }
            finally
            {
                server.SetPackDays(user.Uid, 0);
                LXDll.LYSDK_LidLogout();
            }
        }

        [Fact]
        public void FeedbackNeedsContactAndContent()
        {
            var vm = new FeedbackViewModel();
            Assert.True(vm.HasErrors);
            Assert.Equal(new[] { "必填" }, vm.GetErrors(nameof(vm.Key)).Cast<string>());
            Assert.Empty(vm.GetErrors(nameof(vm.KeyType)));

            vm.Key = "12345";
            vm.Cont = "导出的文字不全";
            Assert.False(vm.HasErrors);

            vm.KeyType = "";
            Assert.True(vm.HasErrors);
        }
    }
}
