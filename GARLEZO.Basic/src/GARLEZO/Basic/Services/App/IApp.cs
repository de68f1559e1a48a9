using GARLEZO.Basic.Services.XEnum;
using GARLEZO.Basic.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;

namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// Flag values match the Win32 connection state bits and can be combined, for example Lan |
    /// Proxy = 0x06.
    /// </summary>
    [System.Flags]
    public enum NetworkConnectType : uint
    {
        /// <summary>
        /// Zero, so it is never set by OR and must be tested with equality rather than HasFlag.
        /// </summary>
        NoConnected = 0x00000000,
        /// <summary>
        /// Local system is in offline mode.
        /// </summary>
        Offline = 0x00000020,
        /// <summary>
        /// Local system uses a local area network to connect to an Internet gateway.
        /// </summary>
        Lan = 0x00000002,
        /// <summary>
        /// Local system uses a modem to connect to the Internet.
        /// </summary>
        Modem = 0x00000001,
        ///<summary>
        /// Local system's modem is busy with a non-Internet connection.
        ///</summary>
        ModemBusy = 0x00000008,
        /// <summary>
        /// Local system uses a proxy server to connect to an Internet gateway.
        /// </summary>
        Proxy = 0x00000004,
        /// <summary>
        /// Local system's RAS driver not installed.
        /// </summary>
        RasInstall = 0x00000010,
        /// <summary>
        /// Local system only has link-local addresses, so no route to the Internet.
        /// </summary>
        LinkLocalOnly = 0x00000040
    }

    /// <summary>
    /// Contract the main window exposes to the app shell.
    /// </summary>
    public interface IMainWnd
    {
        /// <summary>
        /// 重新读取APP配置，包括VIP状态等
        /// </summary>
        void RefreshMainWnd();

        void Logout();

        /// <summary>
        /// Logs out without the CheckCanLogout confirmation that Logout may run.
        /// </summary>
        void NoCheckLogout();

        /// <summary>
        /// 显示这个窗口
        /// </summary>
        void OptionalShow();
    }

    /// <summary>
    /// App shell state and login lifecycle shared by all modules.
    /// </summary>
    public interface IApp
    {
        string GetUserName();
        /// <summary>
        /// Name kept as spelled; it returns the balance as a whole number.
        /// </summary>
        long GetBlance();
        string GetLevel();

        /// <summary>
        /// 登陆成功
        /// </summary>
        /// <param name="config"></param>
        void LoginComplated(Dictionary<string, string> config);

        /// <summary>
        /// 更新插件ini配置
        /// </summary>
        void UpdatePluginIni(Dictionary<string, string> config);

        /// <summary>
        /// 注销成功
        /// </summary>
        void LogoutComplated();

        /// <summary>
        /// 检查是否允许退出登录
        /// </summary>
        /// <param name="tip">描述</param>
        /// <returns></returns>
        bool CheckCanLogout(string tip = null);

        /// <summary>
        /// 是否登录了
        /// </summary>
        bool IsLoginned { set; get; }
        /// <summary>
        /// Settable so the shell can store the machine identity after it is computed.
        /// </summary>
        string MachineKey { set; get; }
        string LocalAppData { get; }

        /// <summary>
        /// Is Real Password mode
        /// </summary>
        bool IsRealPwdModel { get; }
        /// <summary>
        /// 沙箱
        /// </summary>
        bool IsSandBox { get; }

        /// <summary>
        /// 测试模式
        /// </summary>
        bool IsTestMode { get; }

        /// <summary>
        /// 是否不升级
        /// </summary>
        bool IsNoUpgrade { get; }

        /// <summary>
        /// 主框架是否显示着
        /// </summary>
        bool IsMainWndVisible { set; get; }

        /// <summary>
        /// 是否不显示广告，没有tips.ini或者二次开发需要隐藏的
        /// </summary>
        bool IsNoAdvertisement { get; }

        /// <summary>
        /// Integer status of the embedded web view; its values are set by implementers.
        /// </summary>
        int WebViewStatus { set; get; }

        /// <summary>
        /// Whether the Chromium engine is in place (CefLoaderWnd waits for Install).
        /// </summary>
        CefCheckStatus CefStatus { set; get; }
        string PacketLogs();

        /// <summary>
        /// 是否是上次打开就启动
        /// </summary>
        bool FirstStartup
        {
            set; get;
        }

        /// <summary>
        /// Raw JSON of the client model, kept as a JObject so fields can be read without a fixed
        /// type.
        /// </summary>
        JObject ClientModel
        {
            set; get;
        }

        int GetClientType();

        /// <summary>
        /// When isNoTipIgnore is true, a check may report even an update the user chose to ignore.
        /// </summary>
        void CheckUpgrade(bool isNoTipIgnore);
    }

    /// <summary>
    /// Typed user on top of the shell; UpdateUserModel takes the raw response text.
    /// </summary>
    public interface IApp<TUserModel> : IApp
    {
        TUserModel CurrentUser { get; set; }
        JObject UserModel { get; }
        void UpdateUserModel(string resultData);
    }
}
