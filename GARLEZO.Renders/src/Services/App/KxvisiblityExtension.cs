using GARLEZO.Basic.Services.Extends;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace GARLEZO.Renders.Services.App
{
    /// <summary>
    /// XAML markup extension that returns Visible or Collapsed depending on which flags of
    /// KxClientType it was given and the running client's type.
    /// </summary>
    public class KxvisiblityExtension : MarkupExtension
    {
        private KxClientType KxClientType = KxClientType.All;

        public KxvisiblityExtension(KxClientType type)
        {
            KxClientType = type;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // All and None are decided without asking the app, so they also work when no
            // Application is running, such as at design time.
            if (KxClientType == KxClientType.All)
            {
                return Visibility.Visible;
            }
            else if (KxClientType == KxClientType.None)
            {
                return Visibility.Collapsed;
            }

            // A client type of 0 matches the Video flag and 1 matches Pictures. A null result or
            // any other value gives Collapsed. The value is read once, when the XAML loads.
            var ct = System.Windows.Application.Current?.GetIApp()?.GetClientType();
            if (ct.HasValue)
            {
                if ((ct == 0 && KxClientType.HasFlag(KxClientType.Video)) || (ct == 1 && KxClientType.HasFlag(KxClientType.Pictures)))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }
    }
}
