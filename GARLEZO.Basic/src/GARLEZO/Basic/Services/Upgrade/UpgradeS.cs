/*
 * Checks the server for newer client versions and decides between setting a flag, showing an
 * optional window, or forcing an upgrade that replaces the main window, then keeps polling. The
 * request's Complated handler filters and compares versions and then calls the request's Callback.
 * The first check uses UpgradeCallback; later polls use UpgradeCallbackToTip, which only warns
 * about forced versions. Static fields in a generic class are separate for each TUpgradeWnd.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.ScreenStatus;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.LocalStorage;

namespace GARLEZO.Basic.Services.Upgrade
{
	/// <summary>
	/// 升级业务类
	/// </summary>
	public class UpgradeS<TUpgradeWnd> : UpgradeService where TUpgradeWnd : Window, IUpgradeWnd, new()
	{
		#region 成员变量

		/// <summary>
		/// 等待次数
		/// </summary>
		private static int waitTimes;

		/// <summary>
		/// 是否运行
		/// </summary>
		private static bool isRunning;

		/// <summary>
		/// 当前升级窗口
		/// </summary>
		private static TUpgradeWnd currentUpgradeWnd;
		/// <summary>
		/// Stops a second warning box from opening while one is on screen; it is cleared only when
		/// that box's Ok button is clicked.
		/// </summary>
		private static bool upgradeTipShowing;

		#endregion 成员变量

		#region 函数

		/// <summary>
		/// 检查升级
		/// </summary>
		public static async void CheckUpgrade(bool isNoTipIgnore)
		{
			// When the app opts out of upgrades, FirstMustUpgrade is settled as false, and neither
			// the check nor the polling loop starts.
			if (IAppEx.GetIApp(Application.Current).IsNoUpgrade)
			{
				//没有升级
				FirstMustUpgrade = false;
				return;
			}

			var item = new GetUpgradeItem(ClientCategory)
			{
				IsNoTipIgnore = isNoTipIgnore
			};
			item.Complated += UpgradeItem_Complated;
			item.Errored += (ss, ee) =>
			{
				IRecorderHasCallerEx.LogRaw(Logger.Error, ee.RawData);
			};
			item.Exception += (ss, ee) =>
			{
				IRecorderHasCallerEx.LogRaw(Logger.Error, ee.Exception.ToString());
				if (ee.Exception is WebException webEx)
				{
					if (webEx.Response is HttpWebResponse webResponse)
					{
						if (webResponse.StatusCode == HttpStatusCode.BadGateway)
						{
							// 如果是升级接口出错，不显示升级界面，直接让用户继续使用！
							FirstMustUpgrade = false;
						}
					}
				}
			};
			item.Callback = UpgradeCallback;
			item.Start();

			// Every call sends a request, but only the first call starts the polling loop, which
			// never exits.
			if (isRunning) return;
			isRunning = true;
			while (true)
			{
				var timeSpan = TimeSpan.FromHours(1);
				// The interval shrinks as waitTimes grows. Up to 3 waits 1 hour, 4 to 5 waits 30
				// minutes, 6 to 10 waits 15 minutes, and above 10 waits 5 minutes.
				// UpgradeCallbackToTip adds one each time a poll finds a forced version.
				if (waitTimes > 10)
					timeSpan = TimeSpan.FromMinutes(5);
				else if (waitTimes > 5)
					timeSpan = TimeSpan.FromMinutes(15);
				else if (waitTimes > 3)
					timeSpan = TimeSpan.FromMinutes(30);
				await Task.Delay(timeSpan);
				var recheckItem = new GetUpgradeItem(ClientCategory);
				recheckItem.Complated += UpgradeItem_Complated;
				recheckItem.Callback = UpgradeCallbackToTip;
				recheckItem.Start();
			}
		}

		/// <summary>
		/// 升级回调
		/// </summary>
		private static void UpgradeCallback(bool isMustUpgrade, bool isNoTipIgnore, string newVersion, string logs, string filename, string size, string updateTime)
		{
			// ForceShowAsOptional is read and reset together, so it affects only this one
			// callback.
			var forceAsOptional = ForceShowAsOptional;
			ForceShowAsOptional = false;

			if (isMustUpgrade)
			{
				// A forced version is saved at once and never goes through the ignore check below.
				LocalStorage.UpgradeInfo = new GARLEZO.Basic.Models.LocalStorage.UpgradeModel()
				{
					Log = logs,
					CreateTime = updateTime,
					NewVersion = newVersion,
					DownloadUrl = filename,
					IsMust = true,
					Properties = new Dictionary<string, string>()
				};
				LocalStorage.SaveUpgrade();
			}
			else
			{
				GetUpgradeItem.LastVersion = newVersion;
				// An optional version the user ignored is skipped, unless the check was asked to
				// bypass that, as ShowMustUpgrade does.
				if (!isNoTipIgnore && LocalStorage.UpgradeInfo != null && LocalStorage.UpgradeInfo.NewVersion == newVersion && LocalStorage.UpgradeInfo.IsIgnored)
				{
					//忽略提示
					FirstMustUpgrade = false;
					return;
				}
			}

			Application.Current.Dispatcher.Invoke(() =>
			{
				// Saving here clears any earlier ignore, because IsIgnored is written as false.
				LocalStorage.UpgradeInfo = new GARLEZO.Basic.Models.LocalStorage.UpgradeModel()
				{
					Log = logs,
					CreateTime = updateTime,
					NewVersion = newVersion,
					DownloadUrl = filename,
					IsMust = isMustUpgrade,
					Properties = new Dictionary<string, string>(),
					IsIgnored = false
				};
				LocalStorage.SaveUpgrade();
				// An optional version only raises UpgradeTip, unless UseUpgrade or the notify-area
				// flag asks for a window.
				if (!isMustUpgrade && !UseUpgrade && !forceAsOptional)
				{
					UpgradeTip = true;
					return;
				}
				currentUpgradeWnd = new TUpgradeWnd()
				{
					Version = newVersion,
					Log = logs,
					DownloadFile = filename
				};
				// Declining setup marks this version ignored. Closing the window clears
				// currentUpgradeWnd, so ShowMustUpgrade can prompt again.
				currentUpgradeWnd.NoSetup += Wnd_NoSetup;
				currentUpgradeWnd.IsMust = isMustUpgrade;
				currentUpgradeWnd.IsFromNotify = forceAsOptional;
				currentUpgradeWnd.Closed += MustUpgradeWnd_Closed;
				currentUpgradeWnd.Show();
				if (isMustUpgrade && !forceAsOptional)
				{
					FirstMustUpgrade = true;
					// The upgrade window becomes MainWindow before the old main window closes, so
					// under OnMainWindowClose closing the old window does not end the application.
					Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
					var mainWindow = Application.Current.MainWindow;
					Application.Current.MainWindow = currentUpgradeWnd;
					mainWindow.Close();
					currentUpgradeWnd.Closed += (w, e) =>
					{
						if (Application.Current.ShutdownMode == ShutdownMode.OnMainWindowClose && Application.Current.MainWindow == currentUpgradeWnd)
						{
							return;
						}
						Application.Current.Shutdown();
					};
				}
				else
				{
					currentUpgradeWnd.Topmost = true;
					FirstMustUpgrade = false;
				}
			});
		}

		private static void MustUpgradeWnd_Closed(object sender, EventArgs e)
		{
			currentUpgradeWnd = null;
		}

		private static void Wnd_NoSetup(object sender, EventArgs e)
		{
			IgnoredThisVersion();
		}

		/// <summary>
		/// 函数 - 显示需强制升级
		/// </summary>
		public static void ShowMustUpgrade()
		{
			// Does nothing while an upgrade window is on screen. Choosing Yes reruns the check
			// with the ignore bypass, and the polling loop that is already running is not started
			// again.
			if (currentUpgradeWnd?.IsVisible == true)
			{
				return;
			}
			MsgBoxEx.ShowMsg(ScreenStatusOperate.JustForegroundByOpenModelWindowScreen, 
				LanguageS.GetConstText("Upgrade.VersionLow"), null, new List<MsgHandler>
				{
					new MsgHandler(LanguageS.GetConstText("MsgBox.Yes"), () =>
					{
						CheckUpgrade(true);
					}),new MsgHandler(LanguageS.GetConstText("MsgBox.No"))
				});
		}

		private static void UpgradeCallbackToTip(bool isMustUpgrade, bool isNoTipIgnore, string newVersion, string logs, string filename, string size, string updateTime)
		{
			if (isMustUpgrade)
			{
				waitTimes++;
				if (!upgradeTipShowing)
				{
					upgradeTipShowing = true;
					MsgBoxEx.ShowMsg(ScreenStatusOperate.JustForegroundByOpenModelWindowScreen,
						LanguageS.GetConstText("Upgrade.TipVersionUpgrade"),
						LanguageS.GetConstText("Upgrade.ImportantTip"),
						new List<MsgHandler>
						{
							new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"),
							() =>
							{
								upgradeTipShowing = false;
							})
						});
				}
			}
		}

		private static void UpgradeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<UpgradeModel>>> e)
		{
			if (e.ResultData.Data.Count > 0)
			{
				//过滤掉测试版本
				e.ResultData.Data.RemoveAll(m => m.TestMode);
				if (e.ResultData.Data.Count == 0)
				{
					FirstMustUpgrade = false;
					return;
				}
				var isMust = false;
				var Logs = "";
				// Ascending order puts the newest version last, which Last() relies on.
				e.ResultData.Data.Sort((l, r) =>
				{
					return l.Version.CompareTo(r.Version);
				});
				var localVersion = IAppEx.GetLocalVersion(Application.Current);
				// Example: local 1.0 with server entries 1.1 (must) and 1.2 (optional) gives
				// isMust true and logs for both versions, and the callback gets the file, size and
				// time of 1.2.
				var lastData = e.ResultData.Data.Last();
				if (localVersion.CompareTo(lastData.Version) < 0)
				{
					IRecorderHasCallerEx.LogFormat(Logger.Info, "current version {0} last version: {1}", new LoggerArgs(localVersion, lastData.Version));
					// Only versions newer than the local one add logs, and any forced version
					// among them makes the whole upgrade forced.
					e.ResultData.Data.ForEach(m =>
					{
						if (localVersion.CompareTo(m.Version) < 0)
						{
							Logs += m.Version + "\r\n" + m.Log + "\r\n";
							if (m.IsMust)
							{
								isMust = true;
							}
						}
					});
					// Calls whichever callback this request was given, so the same handler serves
					// the first check and the polls.
					var item = (sender as GetUpgradeItem);
					item.Callback(isMust, item.IsNoTipIgnore, lastData.Version.ToString(), Logs, lastData.File, lastData.Size, lastData.UpdateTime.GetDateTimeText());
				}
				else
				{
					FirstMustUpgrade = false;
				}
			}
			else
			{
				FirstMustUpgrade = false;
			}
		}

		#endregion 函数
	}
}
