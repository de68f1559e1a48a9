using System;

namespace Conditions.Model.Shared
{
    /// <summary>
    /// Value kind of a condition property, which decides which comparisons make sense.
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// 文本型
        /// </summary>
        Text,
        /// <summary>
        /// 数值型
        /// </summary>
        Number,
        /// <summary>
        /// 是否型
        /// </summary>
        Boolean,
        /// <summary>
        /// 本文数值型
        /// </summary>
        TextNumber,
        /// <summary>
        /// 时间型
        /// </summary>
        DateTimeNumber,
        /// <summary>
        /// 数组
        /// </summary>
        Array,
        /// <summary>
        /// 对象
        /// </summary>
        Object,
        /// <summary>
        /// 表达式，或者等任何东西
        /// </summary>
        Null = 99999
    }
}
