using System;

namespace GARLEZO.RenderConfig.Commons.Models
{
    /// <summary>
    /// One entry from plugintips.json, keyed by Code in TipConfigService; Cate selects title,
    /// separator or option setting.
    /// </summary>
    public class TipConfig
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 类型。1标题；2分隔符；3选项配置
        /// </summary>
        public int Cate { get; set; }

        /// <summary>
        /// 控件类型：如TextBlock、IntTextBox、Image、Button（以上仅作标题+内容标记，内部已做特殊处理），或者是具体的控件的程序员理解名字，如EnumComboBox
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 展示内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 内容的绑定属性的注释
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// 特殊值，如枚举类型，则是要设置的枚举类
        /// </summary>
        public string Value { get; set; }
    }
}
