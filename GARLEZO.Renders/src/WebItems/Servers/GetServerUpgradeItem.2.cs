/*
 * Polls a maintenance notice file and turns it into static state and events shared by every
 * instance. CurrentUpgrade holds the notice in force. RepairShowTip counts down before it,
 * RepairStart fires once its start time passes, and RepairCompleted fires when it ends or the file
 * no longer has one. All times are compared on the server clock, as GetServerTimeItem's offset
 * plus local time. RepairTime is in seconds, while AdvanceTip and TimeSpan are counted in minutes.
 * The completion handler decides the state. When a notice arrives before its start, a background
 * tip thread raises the tips and the start event on its own thread. A new tip thread is started
 * only when none is alive.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.ServerUpgrade;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 获取维护信息项
    /// </summary>
    public class GetServerUpgradeItem : ApiBasicItemResultData<SUModel>
    {
        #region 事件


        /// <summary>
        /// 维护已经全部完成
        /// </summary>
        public static event EventHandler RepairCompleted;

        /// <summary>
        /// 维护已经开始
        /// </summary>
        public static event EventHandler RepairStart;

        /// <summary>
        /// 显示维护提示
        /// 参数为距离重启的分钟数
        /// </summary>
        public static event EventHandler<int> RepairShowTip;  
        #endregion

        #region 静态字段及静态成员

        /// <summary>
        /// 维护提示线程
        /// </summary>
        private static Thread TipThread = null;

        /// <summary>
        /// 维护提示的休眠时间分钟数组 时间剩余多少时会有提示
        /// </summary>
        private static int[] SleepTimeArr = new int[] { 0, 1, 5, 10, 30, 60, 60 * 2, 60 * 3, (int)60 * 6 };

        /// <summary>
        /// 是否初始化过
        /// </summary>
        public static bool IsInited { get; private set; }

        /// <summary>
        /// 当前维护
        /// 为null时表示当前没有维护
        /// </summary>
        public static SUModel CurrentUpgrade { get; private set; }
        #endregion

        public GetServerUpgradeItem() : base()
        {
            Host = "https://sandbox.render-cloud.example/";
            // The file depends on the app's IsSandBox flag. If no app is available, the
            // null-coalescing falls back to the online file.
            Url = Application.Current.GetIApp()?.IsSandBox ?? false ? "/server_repair_sandbox.json" : "/server_repair_online.json";
            IsGnore404 = true;
            IsGnoreApiRecored = true;
            Complated += GetServerUpgradeItem_Complated;
            Exception += GetServerUpgradeItem_Exception;
            Errored += GetServerUpgradeItem_Errored;
        }

        /// <summary>
        /// Overrides Start: it waits three seconds, then marks the item initialised.
        /// </summary>
        public override async void Start()
        {
            await Task.Delay(3000);
            IsInited = true;
        }

        /// <summary>
        /// Errors also set IsInited, so IsInited means an attempt has finished, not that it
        /// succeeded.
        /// </summary>
        private void GetServerUpgradeItem_Errored(object sender, ApiEventArgs<ApiResultBasic<SUModel>> e)
        {
            IsInited = true;
        }

        /// <summary>
        /// An exception also counts as a finished attempt for IsInited.
        /// </summary>
        private void GetServerUpgradeItem_Exception(object sender, ApiExceptionArgs e)
        {
            IsInited = true;
        }

        private void GetServerUpgradeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<SUModel>> e)
        {
            IsInited = true;
            // The current server time in seconds: the stored offset plus the local clock converted
            // to server time.
            long nowServerTime = GetServerTimeItem.TimeEqua+ DateTime.Now.GetServerTime();
            if (CurrentUpgrade != null)
            {
                // The file no longer carries a notice, so the active one is cleared and
                // RepairCompleted fires. Returning here skips the new-notice checks below.
                if (e.ResultData.Data == null)
                {
                    CurrentUpgrade = null;
                    RepairCompleted?.Invoke(this, EventArgs.Empty);
                    return;
                }
                // Worked example: RepairTime 10000 and TimeSpan 30 give an end of 10000 + 1800 =
                // 11800. Once the server time passes that, the notice is cleared. Execution then
                // continues, so a fresh notice in the same reply can be taken up below.
                long endTime = CurrentUpgrade.RepairTime + CurrentUpgrade.TimeSpan * 60;
                if (nowServerTime > endTime)
                {
                    CurrentUpgrade = null;
                    RepairCompleted?.Invoke(this, EventArgs.Empty);
                }
            }


            if (e.ResultData.Data != null)
            {
                if (CurrentUpgrade != null)
                {
                    // A notice already in force is kept. A second notice is not considered until
                    // the first one is cleared.
                    return;
                }
                // The notice is relevant from AdvanceTip minutes before RepairTime until TimeSpan
                // minutes after it. Example: RepairTime 10000, AdvanceTip 60 and TimeSpan 120 give
                // a window from 6400 to 17200.
                long startTime = e.ResultData.Data.RepairTime - e.ResultData.Data.AdvanceTip * 60;
                long endTime = e.ResultData.Data.RepairTime + e.ResultData.Data.TimeSpan * 60;
                if (nowServerTime <= endTime && nowServerTime >= startTime)
                {
                    // The notice has already started, so it is adopted at once and no countdown
                    // tips are given.
                    if (nowServerTime > e.ResultData.Data.RepairTime)
                    {
                        CurrentUpgrade = e.ResultData.Data;
                        // RepairStart fires here only when no tip thread is running. Otherwise the
                        // tip thread raises it when RepairTime passes.
                        if (TipThread == null || !TipThread.IsAlive)
                        {
                            RepairStart?.Invoke(this, EventArgs.Empty);
                            CurrentUpgrade.IsStarted = true;
                        }
                    }
                    else
                    {
                        // The notice is still ahead, so it is adopted and the tip thread takes
                        // over the countdown and the start event.
                        CurrentUpgrade = e.ResultData.Data;
                        if (TipThread == null || !TipThread.IsAlive)
                        { 
                            // Only one tip thread runs at a time; a finished one is replaced.
                            TipThread = new Thread(new ThreadStart(TipThreadProc));
                            TipThread.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 显示维护提示的子线程过程
        /// </summary>
        private void TipThreadProc()
        {
            // The thread can be started only after CurrentUpgrade is set, but it may already have
            // been cleared by the time it runs.
            if (CurrentUpgrade == null)
            {
                return;
            }
            while (true)
            {
                double sleepTime = 0d;
                // CurrentUpgrade is read once per pass, so one pass works on a single notice even
                // if the handler changes the static property meanwhile.
                var upgrade = CurrentUpgrade;
                if (upgrade != null)
                {
                    long nowServerTime = GetServerTimeItem.TimeEqua+DateTime.Now.GetServerTime();
                    long advanceTime = upgrade.RepairTime - upgrade.AdvanceTip * 60;
                    long startTime = upgrade.RepairTime;
                    // Once the start time passes, RepairStart fires from this thread, IsStarted is
                    // set and the thread ends.
                    if (nowServerTime > startTime)
                    {
                        RepairStart?.Invoke(this, EventArgs.Empty);
                        upgrade.IsStarted = true;
                        //维护开始了 没有任何下一步了  直接退出线程
                        return;
                    }
                    if (nowServerTime > advanceTime)
                    {
                        // Thresholds are scanned in ascending order, so the first match is the
                        // smallest number of minutes not yet reached. Index 0 cannot match here,
                        // because times past the start have already returned. Worked example with
                        // 25 minutes left: 30 is the first match, so the tip is 30 and the sleep
                        // is 30 - 10 = 20 minutes. With 5 minutes left the tip is 5 and the sleep
                        // is 4. With 1 minute left the tip is 1 and the sleep is 1. After that the
                        // start event fires.
                        for (int i = 0; i < SleepTimeArr.Length; i++)
                        {
                            if (nowServerTime > startTime - SleepTimeArr[i] * 60)
                            {
                                if (RepairShowTip != null)
                                {
                                    RepairShowTip(this, SleepTimeArr[i]);
                                }
                                else
                                {
                                    //未响应 睡眠一会重试
                                    sleepTime = 0.2;
                                    // With no tip subscriber, the thread sleeps 0.2 minutes (12
                                    // seconds) and checks again without advancing.
                                    break;
                                }
                                if (i == 0)
                                {
                                    break;
                                }
                                // The sleep runs until the next smaller threshold, so the
                                // following pass lands on the next tip.
                                sleepTime = SleepTimeArr[i] - SleepTimeArr[i - 1];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // CurrentUpgrade was cleared, for example by the completion handler, so the
                    // countdown stops.
                    return;
                }
                if (sleepTime!= 0d)
                {
                    // sleepTime is in minutes. A pass that matched no threshold leaves it at 0 and
                    // loops again at once.
                    Thread.Sleep(TimeSpan.FromMinutes(sleepTime));
                }
            }
        }
    }
}
