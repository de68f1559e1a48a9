namespace GARLEZO.Basic.Models.ShowMsg;

/// <summary>
/// 扩展内容模型
/// 表示消息中的一个可定制文本段，支持颜色和可点击链接
/// </summary>
public class ContentExModel
{
    /// <summary>
    /// 文本内容
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// 文本颜色（十六进制格式，如 "#FF0000"）
    /// </summary>
    public string Color { get; set; }

    /// <summary>
    /// 鼠标悬停时的颜色（十六进制格式）
    /// </summary>
    public string MouseOverColor { get; set; }

    /// <summary>
    /// 点击跳转的URL地址
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// 文本字体大小（NaN 表示使用默认大小）
    /// </summary>
    public double FontSize { get; set; }

    public ContentExModel()
    {
        // NaN, not 0, means "use the default size", so callers must test with double.IsNaN, since
        // NaN never equals itself.
        FontSize = double.NaN;
    }

    public ContentExModel(string text, string color = null)
    {
        Text = text;
        Color = color;
        FontSize = double.NaN;
    }
}
