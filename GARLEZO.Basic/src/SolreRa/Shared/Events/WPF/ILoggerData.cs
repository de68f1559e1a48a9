/*
 * ToShowLogData returns the text that a log writes for this object.
 */
namespace SolreRa.Shared.Events.WPF
{
    /// <summary>
    /// 记录需要记录的参数的对象
    /// </summary>
    public interface ILoggerData
    {
        string ToShowLogData();
    }
}
