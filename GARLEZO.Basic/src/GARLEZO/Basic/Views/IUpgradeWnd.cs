using System;

namespace GARLEZO.Basic.Views
{
    public interface IUpgradeWnd
    {
        /// <summary>
        /// 显示的版本号
        /// </summary>
        string Version { set; get; }
        /// <summary>
        /// 下载文件
        /// </summary>
        string DownloadFile { set; get; }
        /// <summary>
        /// 无法安装的回调
        /// </summary>
        event EventHandler NoSetup;
        /// <summary>
        /// 日志记录
        /// </summary>
        string Log { set; get; }
        /// <summary>
        /// 是否是必须更新
        /// </summary>
        bool? IsMust { set; get; }
        /// <summary>
        /// 是否是通知来的
        /// </summary>
        bool IsFromNotify { set; get; }

        void Show();
    }
}
