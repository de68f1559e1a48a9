using System.Threading;

namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 图片加载中消息模型: the placeholder of an image still being downloaded or uploaded.
    /// ImageId tells the downloads apart; the finished download replaces the placeholder of its id.
    /// </summary>
    public class MsgContent_ImageLoadingModel : MsgContentModel
    {
        private static long lastImageId = 0;

        public long ImageId { get; set; }

        /// <summary>
        /// A new image id, unique in this process.
        /// </summary>
        public static long GetNextImageId()
        {
            return Interlocked.Increment(ref lastImageId);
        }
    }
}
