namespace GARLEZO.Renders.WebItems.Tasks
{
    using System;

    /// <summary>
    /// One block of a file transfer. OffsetPosition is the stream offset, and StartPosition is
    /// where that offset lies inside the block.
    /// </summary>
    public interface ITransferItem : ICanServerItem
    {
        /// <summary>
        /// 线程号
        /// </summary>
        int ThreadIndex { get; set; }

        /// <summary>
        /// 传输文件编号
        /// </summary>
        string TransferUID { get; set; }

        /// <summary>
        /// 传输任务的分块块号，第几块
        /// </summary>
        int BlockIndex { get; set; }

        /// <summary>
        /// Stream的第几个字节开始传输文件，0开始
        /// </summary>
        long OffsetPosition { get; set; }

        /// <summary>
        /// OffsetPopsition在整个BlockSize中的StartPosition位置
        /// </summary>
        long StartPosition { get; set; }

        /// <summary>
        /// Size of the block in bytes.
        /// </summary>
        long BlockSize { get; set; }

        TransferItemBase TransferItemBase { get; set; }

        /// <summary>
        /// 传输速度
        /// </summary>
        double Speed { get; }

        /// <summary>
        /// 使用时间
        /// </summary>
        TimeSpan HttpUsingTime { get; }

        /// <summary>
        /// 请求服务器网络是否被暂停等待
        /// </summary>
        bool IsPaused { get; set; }

        /// <summary>
        /// Null when no data center is set.
        /// </summary>
        int? DataCenter { get; set; }

        /// <summary>
        /// 传输出错的错误文本
        /// </summary>
        string ErrorMsg { get; }

        /// <summary>
        /// Numeric code paired with ErrorMsg.
        /// </summary>
        int ErrorCode { get; }

        /// <summary>
        /// 传输中
        /// </summary>
        bool IsBusy { get; }

        DateTime BeginTime { get; }

        /// <summary>
        /// Completed, errored, cancelled and timed-out events report the outcome of Start;
        /// ProcessChanged reports progress.
        /// </summary>
        event EventHandler TransferCompleted;

        event EventHandler TransferErrored;

        event EventHandler TransferCancel;

        event EventHandler ProcessChanged;

        event EventHandler TransferTimeout;

        void Start();

        /// <summary>
        /// Reports progress a final time.
        /// </summary>
        void LastProcessChange();
    }
}
