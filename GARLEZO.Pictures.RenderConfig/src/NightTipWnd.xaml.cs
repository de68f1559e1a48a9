/*
 * Tip window whose NextTip tells the caller, after the window closes, whether to show the tip
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// NightTipWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NightTipWnd : Window
    {
        public bool NextTip { get; set; } = true;
        public NightTipWnd()
        {
            InitializeComponent();
            this.Closed += NightTipWnd_Closed;
        }

        private void NightTipWnd_Closed(object sender, EventArgs e)
        {
            // A checked box means do not show the tip again; an unchecked or null check state
            // leaves NextTip true.
            NextTip = !this.rNextTip.IsChecked.GetValueOrDefault();
        }
    }
}
