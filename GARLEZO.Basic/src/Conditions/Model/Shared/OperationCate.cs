/*
 * Comparison kinds numbered in order from Equal as zero; adding one mid-list renumbers every later
 * member.
 */
namespace Conditions.Model.Shared
{
    public enum OperationCate
    {
        Equal,
        NotEqual,

        StartWith,
        EndWith,
        Contain,

        GreaterThan,
        GreaterThanOrEqual,

        LessThan,
        LessThanOrEqual,

        InArray,
        NotInArray,

        /// <summary>
        /// 是否有属性
        /// </summary>
        Has
    }
}
