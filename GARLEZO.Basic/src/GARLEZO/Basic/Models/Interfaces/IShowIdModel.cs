/*
 * Gives an object a read-only ShowId string; implementers decide its form.
 */
namespace GARLEZO.Basic.Models.Interfaces
{
    public interface IShowIdModel
    {
        /// <summary>
        /// 规范的我用的字符串，非预构
        /// </summary>
        string ShowId { get; }
    }
}
