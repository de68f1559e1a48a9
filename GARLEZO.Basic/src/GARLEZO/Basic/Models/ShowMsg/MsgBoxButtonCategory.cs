namespace GARLEZO.Basic.Models.ShowMsg
{
    /// <summary>
    /// 按钮分类
    /// </summary>
    public enum MsgBoxButtonCategory
    {
        /// <summary>
        /// 常规按钮，黑边，灰色背景
        /// </summary>
        Default = 0,
        /// <summary>
        /// 主题色边
        /// </summary>
        ThemeBorder = 1,
        /// <summary>
        /// 主题色
        /// </summary>
        ThemeStyle = 2,
        /// <summary>
        /// 灰色边
        /// </summary>
        GrayBorder = 3,
        /// <summary>
        /// 警示按钮
        /// </summary>
        Danger = 4,
        Normal = Default,
        Highlight = ThemeStyle,
        Blue = ThemeStyle,
        Cancel = GrayBorder
    }
}
