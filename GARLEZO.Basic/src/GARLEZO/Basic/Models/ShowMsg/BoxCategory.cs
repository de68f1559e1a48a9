namespace GARLEZO.Basic.Models.ShowMsg
{
    /// <summary>
    /// 内容框模式
    /// </summary>
    public enum BoxCategory
    {
        /// <summary>
        /// How message box content is read: plain text, HTML or a URL.
        /// </summary>
        Text,
        Html,
        Url,
        /// <summary>
        /// A warning.
        /// </summary>
        Warning,
        /// <summary>
        /// Text asking the user to confirm or cancel.
        /// </summary>
        OkOrCancel,
        /// <summary>
        /// The same as Text.
        /// </summary>
        default_config = Text
    }
}
