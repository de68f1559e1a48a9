namespace GARLEZO.Basic.Models.LocalStorage
{
    /// <summary>
    /// A notification kept on this machine. Type: 1 a task finished, 2 a warning, or a NotifyType.
    /// </summary>
    public class NotifyModel
    {
        public long Id { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Service time in seconds (DateTimeEx.GetServerTime).
        /// </summary>
        public long AddTime { get; set; }

        public int Type { get; set; }
    }
}
