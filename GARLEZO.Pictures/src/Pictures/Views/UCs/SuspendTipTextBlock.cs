/*
 * A TextBlock that can show several separately styled text segments. Assigning ContentExList fires
 * the change callback, and UpdateContent then rebuilds Inlines with one Run per item, each with an
 * optional color and font size. When the list is null, the inlines are left empty, so the
 * inherited Text property displays as usual.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GARLEZO.Basic.Models.ShowMsg;

namespace GARLEZO.Pictures.Views.UCs
{
    /// <summary>
    /// 支持多段样式的挂起提示文本块
    /// 优先使用 ContentExList 渲染，ContentExList 为 null 时回退到基类 Text 属性进行功能兼容。
    /// </summary>
    public class SuspendTipTextBlock : TextBlock
    {
        /// <summary>
        /// The default of null keeps plain Text behavior. WPF raises the callback only when a
        /// different value is assigned, so adding items to the same list instance does not
        /// re-render.
        /// </summary>
        public static readonly DependencyProperty ContentExListProperty = DependencyProperty.Register("ContentExList", typeof(List<ContentExModel>), typeof(SuspendTipTextBlock), new PropertyMetadata(null, OnContentExListChanged));

        public List<ContentExModel> ContentExList {
            get { return (List<ContentExModel>)GetValue(ContentExListProperty); }
            set { SetValue(ContentExListProperty, value); }
        }

        private static void OnContentExListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as SuspendTipTextBlock)?.UpdateContent();
        }

        private void UpdateContent() {
            // Clearing first makes each call replace the previous segments instead of appending to
            // them.
            Inlines.Clear();
            // 如果没有 ContentExList，则保持 Text 属性的传统行为（基类会自动处理）
            if (ContentExList == null) { return; }

            foreach (var item in ContentExList) {
                var run = new Run(item.Text);
                // 设置颜色
                if (!string.IsNullOrEmpty(item.Color)) {
                    try {
                        // A color string that BrushConverter cannot parse throws, and the empty
                        // catch swallows it, leaving that Run with the inherited foreground.
                        var color = (SolidColorBrush)new BrushConverter().ConvertFromString(item.Color);
                        run.Foreground = color;
                    }
                    catch { }
                }
                // 设置字号
                if (item.FontSize > 0) {
                    // A size of zero or less is skipped, so the Run keeps the inherited size.
                    run.FontSize = item.FontSize;
                }
                Inlines.Add(run);
            }
        }
    }
}
