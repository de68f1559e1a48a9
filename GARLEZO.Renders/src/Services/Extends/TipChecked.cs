namespace GARLEZO.Renders.Services.Extends
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public static class TipChecked
    {
        /// <summary>
        /// An empty or null message hides the tip; otherwise it shows the message.
        /// </summary>
        private static void CheckTipShowImpl(TextBlock tip, string errormsg)
        {
            if (string.IsNullOrEmpty(errormsg))
            {
                tip.Visibility = Visibility.Collapsed;
            }
            else
            {
                tip.Text = errormsg;
                tip.Visibility = Visibility.Visible;
            }
        }

        public static void CheckTipShow(this TextBlock tip, Func<string> check)
        {
            CheckTipShowImpl(tip, check());
        }

        /// <summary>
        /// Returns true when no tip shows an error. Otherwise each visible tip with text flashes
        /// its opacity from 1 to 0 and back, 200 ms each way, four times, and false is returned.
        /// </summary>
        public static bool CheckTipTextBlockArr(params TextBlock[] tips)
        {
            List<TextBlock> vEs = new List<TextBlock>();

            foreach (var tip in tips)
            {
                if (tip.Visibility == Visibility.Visible && !string.IsNullOrEmpty(tip.Text))
                {
                    vEs.Add(tip);
                }
            }

            if (vEs.Count > 0)
            {
                DoubleAnimation ani = new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    RepeatBehavior = new RepeatBehavior(4),
                    AutoReverse = true,
                    Duration = TimeSpan.FromMilliseconds(200)

                };

                foreach (var tip in vEs)
                {
                    tip.BeginAnimation(UIElement.OpacityProperty, ani);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// async void: the tip updates when the check completes, and exceptions from checkAsync are
        /// not returned to the caller.
        /// </summary>
        public static async void CheckTipShow(this TextBlock tip, Func<Task<string>> checkAsync)
        {
            CheckTipShowImpl(tip, await checkAsync());
        }
    }
}
