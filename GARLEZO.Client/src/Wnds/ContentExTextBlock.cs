/*
 * A TextBlock that switches itself to left alignment once its rendered height is greater than the
 * largest font size among its inlines.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    public class ContentExTextBlock : TextBlock
    {
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Starts at 0, so with no inlines any positive height triggers left alignment; the
            // alignment is never set back once changed.
            double fs = 0;
            foreach (var item in this.Inlines)
            {
                if (item.FontSize > fs)
                {
                    fs = item.FontSize;
                }
            }
            if (sizeInfo.NewSize.Height > fs)
            {
                this.TextAlignment = TextAlignment.Left;
            }
        }
    }
}
