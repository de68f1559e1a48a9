/*
 * Reads a JSON description of a planned server repair and turns it into static events.
 * RepairShowTip fires as the start nears, RepairStart when the repair begins, and RepairCompleted
 * when it has ended or the file lists none. Each completed response is checked against server
 * time, estimated as GetServerTimeItem.TimeEqua plus the local clock. The active repair is kept in
 * the static CurrentUpgrade. IsInited turns true on any response, error or exception, or three
 * seconds after Start.
 */
using System.Threading.Tasks;
using System;
using System.Windows;
using GARLEZO.Basic.Services.WebApis;
using SolreRa.Shared;
using GARLEZO.Basic;
using GARLEZO.Renders.Models.ServerUpgrade;
using GARLEZO.Basic.Services;
using System.Threading;
using GARLEZO.Basic.Services.Extends;

namespace GARLEZO.Renders.WebItems.Servers
{
    public class GetServerUpgradeItem : ApiBasicItemResultData<SUModel>
    {
        public static event EventHandler RepairCompleted;
        public static event EventHandler RepairStart;
        public static event EventHandler<int> RepairShowTip;
        public static bool IsInited { get; private set; }
        public static SUModel CurrentUpgrade { get; private set; }
        public GetServerUpgradeItem()
        {
            Host = @"https://sandbox2.example/";
            // The setting GARLEZO_API_HOST, when set, takes the place of that host.
            Host = SettingHost ?? Host;
            Url = Application.Current.GetIApp()?.IsSandBox ?? false ? @"/server_repair_sandbox.json" : @"/server_repair_online.json";
            IsGnore404 = true;
            IsGnoreApiRecored = true;
            Complated += GetServerUpgradeItem_Complated;
            Exception += GetServerUpgradeItem_Exception;
            Errored += GetServerUpgradeItem_Errored;
        }
        /// <summary>
        /// This Start only waits three seconds and then sets IsInited, whatever state the request
        /// is in.
        /// </summary>
        public override async void Start()
        {
            await Task.Delay(3000);
            IsInited = true;
        }
        private void GetServerUpgradeItem_Errored(object sender, ApiEventArgs<ApiResultBasic<SUModel>> e)
        {
            IsInited = true; 
        }

        private void GetServerUpgradeItem_Exception(object sender, ApiExceptionArgs e)
        {
            IsInited = true;
        }

        private void GetServerUpgradeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<SUModel>> e)
        {
            IsInited = true;
            // If the time request has not completed yet, TimeEqua is still 0 and the local clock
            // alone is used.
            long timeNow = GetServerTimeItem.TimeEqua + DateTime.Now.GetServerTime();

            // A repair in progress is settled first. An empty response, or a time past RepairTime
            // plus TimeSpan minutes, clears it and raises RepairCompleted.
            if (CurrentUpgrade != null)
            {
                if (e.ResultData.Data == null)
                {
                    CurrentUpgrade = null;
                    RepairCompleted?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // TimeSpan and AdvanceTip are multiplied by 60, as minutes against a time in
                // seconds. For example, TimeSpan 30 ends a repair 1800 after RepairTime.
                long timeFinish = CurrentUpgrade.RepairTime + (CurrentUpgrade.TimeSpan * 60);

                if (timeNow > timeFinish)
                {
                    CurrentUpgrade = null;
                    RepairCompleted?.Invoke(this, EventArgs.Empty);
                }
            }

            // This also runs right after the block above cleared a finished repair, so one
            // response can both complete the old repair and adopt a new one.
            if (e.ResultData.Data != null && (CurrentUpgrade == null))
            {
                // Example: AdvanceTip 60 and TimeSpan 30 give a window from RepairTime - 3600 to
                // RepairTime + 1800. Outside that window the response is ignored and
                // CurrentUpgrade stays null.
                long timeBeginTip = e.ResultData.Data.RepairTime - (e.ResultData.Data.AdvanceTip * 60);
                long timeFinish = e.ResultData.Data.RepairTime + (e.ResultData.Data.TimeSpan * 60);

                if (timeNow <= timeFinish && timeNow >= timeBeginTip)
                {
                    // If the repair is already under way, start is raised here, but only when no
                    // tip thread is running, because that thread raises it itself.
                    if (timeNow > e.ResultData.Data.RepairTime)
                    {
                        CurrentUpgrade = e.ResultData.Data;
                        if (TipThread == null || !TipThread.IsAlive)
                        {
                            RepairStart?.Invoke(this, EventArgs.Empty);
                            CurrentUpgrade.IsStarted = true;
                        }
                    }
                    else
                    {
                        // The tip thread reads CurrentUpgrade on every pass, so a later response
                        // that replaces or clears it changes what the thread acts on.
                        CurrentUpgrade = e.ResultData.Data;
                        if (TipThread == null || !TipThread.IsAlive)
                        {
                            TipThread = new Thread(TipThreadProc);
                            TipThread.Start();
                        }
                    }
                }
            }
        }
        private static Thread TipThread = null;
        /// <summary>
        /// Minute marks before RepairTime, in ascending order; the tip loop uses the smallest mark
        /// already passed.
        /// </summary>
        private static int[] SleepTimeArr = new int[] { 0, 1, 5, 10, 30, 60, 120, 180, 360 };
        private void TipThreadProc()
        {
            if (CurrentUpgrade == null)
            {
                return;
            }
            while (true)
            {
                double sleepMins = 0;
                // The repair is read once per pass, so a concurrent clear or replacement cannot
                // change it mid-pass. A null value ends the thread.
                var upgrade = CurrentUpgrade;
                if (upgrade != null)
                {
                    long timeNow = GetServerTimeItem.TimeEqua + DateTime.Now.GetServerTime();
                    long timeBeginTip = upgrade.RepairTime - (upgrade.AdvanceTip * 60);
                    long timeBeginRepair = upgrade.RepairTime;

                    // After RepairTime the thread raises the start event itself, marks the repair
                    // started and exits.
                    if (timeNow > timeBeginRepair)
                    {
                        RepairStart?.Invoke(this, EventArgs.Empty);
                        upgrade.IsStarted = true;
                        return;
                    }
                    else if (timeNow > timeBeginTip)
                    {
                        // Example: 8 minutes before start, marks 1 and 5 are not yet passed but 10
                        // is. A tip with 10 is raised, and the thread sleeps 10 - 5 = 5 minutes
                        // before checking again.
                        for (int i = 0; i < SleepTimeArr.Length; i++)
                        {
                            if (timeNow > (timeBeginRepair - (SleepTimeArr[i] * 60)))
                            {
                                if (RepairShowTip != null)
                                {
                                    RepairShowTip(this, SleepTimeArr[i]);
                                }
                                else
                                {
                                    // With no tip listener nothing is raised, and the thread
                                    // rechecks after 0.2 minutes, that is 12 seconds.
                                    sleepMins = 0.2;
                                    break;
                                }

                                if (i == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    sleepMins = SleepTimeArr[i] - SleepTimeArr[i - 1];
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
                if (sleepMins != 0)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(sleepMins));
                }
            }
        }
    }
}
