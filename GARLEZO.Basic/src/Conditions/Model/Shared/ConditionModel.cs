using System;
using System.Collections.Generic;

namespace Conditions.Model.Shared
{
    /// <summary>
    /// A node in a condition tree: a basic check, or a group whose children are combined according
    /// to Cate.
    /// </summary>
    public class ConditionModel
    {
        /// <summary>
        /// 分类
        /// </summary>
        public ConditionCate Cate { get; set; }
        /// <summary>
        /// 基础条件验证
        /// </summary>
        public ConditionCheck Check { get; set; }
        /// <summary>
        /// 组合条件 子条件
        /// </summary>
        public List<ConditionModel> Children { get; set; } = new List<ConditionModel>();
    }

    /// <summary>
    /// 条件验证模型
    /// </summary>
    public class ConditionCheck
    {
        /// <summary>
        /// 左值
        /// </summary>
        public ValueModel Left { get; set; } = new ValueModel();
        /// <summary>
        /// 右值
        /// </summary>
        public ValueModel Right { get; set; } = new ValueModel();
        /// <summary>
        /// 验证计算方式
        /// </summary>
        public OperationCate OperaCate { get; set; }

    }

    /// <summary>
    /// One side of a check; either a constant text or a variable lookup.
    /// </summary>
    public class ValueModel
    {
        /// <summary>
        /// 常量
        /// </summary>
        public string? ConstV { get; set; }
        /// <summary>
        /// 变量
        /// </summary>
        public VariableModel? VarV { get; set; }
    }

    /// <summary>
    /// Key picks the starting data, Props is the path inside it, and Type says how the final value
    /// is read; a value of another type gives null.
    /// </summary>
    public class VariableModel
    {
        /// <summary>
        /// 起始值的 key
        /// </summary>
        public string Key { get; set; } = string.Empty;
        /// <summary>
        /// 属性路径
        /// </summary>
        public List<string>? Props { get; set; }
        /// <summary>
        /// 属性对应的类型
        /// </summary>
        public PropertyType Type { get; set; }

    }
}
