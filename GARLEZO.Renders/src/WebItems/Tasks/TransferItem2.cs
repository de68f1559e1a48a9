/*
 * Tracks one transfer block's progress and measures its speed. MakeRequest stamps BeginTime before
 * the base class builds the request. Each LastProcessChange call turns the bytes moved since the
 * previous call into a bytes-per-second Speed, logs it, resets the baseline and raises
 * ProcessChanged.
 */
using System;
using System.Net;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class TransferItem2<TResultData> : ApiBasicItem<ApiResultBasic<TResultData>>
    {
        protected const int TimeoutMaxMS = 135000;
        protected DateTime LastProcessChangeTime;
        /// <summary>
        /// Baseline offset for the next speed sample; it starts at 0, so the first sample counts
        /// everything since zero.
        /// </summary>
        private long LastPosition;
        protected TimeSpan ProcessChangedBlank;
        public int ThreadIndex { get; set; }
        public bool IsBusy { get; protected set; }
        public int Server { get; set; }
        public bool IsPaused { get; set; }
        public int BlockIndex { get; set; }
        public long OffsetPosition { get; set; }
        public long StartPosition { get; set; }
        public double Speed { get; set; }
        public string ErrorMsg { get; protected set; }
        public int ErrorCode { get; protected set; }
        public bool IsTest { get; set; }
        public TransferItemBase TransferItemBase { get; set; }
        public string TransferUID { get; set; }
        public DateTime BeginTime { get; private set; }
        public long BlockSize { get; set; }

        public event EventHandler ProcessChanged;

        public TransferItem2()
        {
            LastProcessChangeTime = DateTime.Now;
            ProcessChangedBlank = TimeSpan.FromMilliseconds(1000);
            UsedSystemThreadPool = true;
            IsTransferItem = true;
        }

        protected override HttpWebRequest MakeRequest()
        {
            BeginTime = DateTime.Now;
            return base.MakeRequest();
        }

        public event EventHandler TransferCancel;
        protected void RTransferCancel()
        {
            TransferCancel?.Invoke(this, EventArgs.Empty);
        }

        protected void OnProcessChanged()
        {
        }

        public void LastProcessChange()
        {
            var ts = DateTime.Now - LastProcessChangeTime;
            // Bytes moved divided by elapsed milliseconds, times 1000: moving 500000 bytes in 250
            // ms gives 2000000 bytes per second.
            Speed = (OffsetPosition - LastPosition) / ts.TotalMilliseconds * 1000.0;
            SolreRa.Shared.Recorder.Logger.Info.LogFastV("last process change:", BlockIndex, ts, OffsetPosition - LastPosition, Speed.ToShowSizeText());
            // The time and position baselines are reset only after Speed is computed, so each
            // sample covers just the interval since the previous call.
            LastProcessChangeTime = DateTime.Now;
            LastPosition = OffsetPosition;
            ProcessChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
