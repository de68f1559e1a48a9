/*
 * Loading indicator whose trailing dots animate on a 500 ms timer while its caption can be
 * replaced through ChangeLoadingText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GARLEZO.RenderConfig.Commons
{
	/// <summary>
	/// LoadingUC.xaml 的交互逻辑
	/// </summary>
	public partial class LoadingUC : UserControl
	{
		public LoadingUC()
		{
			InitializeComponent();
			this.Loaded += LoadingUC_Loaded;
		}

		private void LoadingUC_Loaded(object sender, RoutedEventArgs e)
		{
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(500);
			timer.Tick += DispatcherTimer_Tick;
			timer.Start();
		}

		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			txtPoint.Text += ".";
			// On reaching four characters the text resets to one dot, so a single-dot start cycles
			// through one, two and three dots.
			if (txtPoint.Text.Length >= 4)
			{
				txtPoint.Text = ".";
			}
		}

		public void ChangeLoadingText(string text)
		{
			txtLoadingText.Text = text;
		}
	}
}
