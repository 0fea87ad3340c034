using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ElraTec.LX
{
    /// <summary>
    /// 登录成功回调，loginInfo 为 LoginInfoResult 格式的 JSON
    /// </summary>
    public delegate void LYSDK_LOGIN_CALLBACK(string loginInfo);

    /// <summary>
    /// 注销回调，errorCode 为 0 表示已注销
    /// </summary>
    public delegate void LYSDK_LOGOUT_CALLBACK(int errorCode);

    /// <summary>
    /// 登录 SDK 的原生接口，返回 0 表示成功
    /// </summary>
    public static class LXDll
    {
        private const string Dll = "LYSDK";

        [DllImport(Dll)]
        public static extern int LYSDK_LidInit(string registerInfo, LYSDK_LOGIN_CALLBACK loginCallback, LYSDK_LOGOUT_CALLBACK logoutCallback);

        /// <summary>
        /// 把当前登录状态的 JSON 写入 loginInfo，size 为其容量
        /// </summary>
        [DllImport(Dll)]
        public static extern int LYSDK_LidGetLoginStatus(StringBuilder loginInfo, int size);

        /// <summary>
        /// 打开 SDK 的登录窗口，hwnd 为其父窗口
        /// </summary>
        [DllImport(Dll)]
        public static extern int LYSDK_LidLogin(IntPtr hwnd);

        [DllImport(Dll)]
        public static extern int LYSDK_LidLogout();
    }
}
