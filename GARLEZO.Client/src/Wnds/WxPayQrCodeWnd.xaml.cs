/*
 * Shows a payment QR code and polls the payment status about once a second until it reports
 * success or the window closes. WxPayModel must be set before the window loads. Loaded decodes its
 * base64 QrCode into the image and starts the first query with its TradeNo.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GARLEZO.Renders.WebItems.PayInfos;

namespace GARLEZO.Client.Views.Wnds
{
	/// <summary>
	/// WxPayQrCodeWnd.xaml 的交互逻辑
	/// </summary>
	public partial class WxPayQrCodeWnd : Window
	{
		internal WxPayModel WxPayModel { get; set; }

		public WxPayQrCodeWnd()
		{
			InitializeComponent();
			this.Loaded += WxPayQrCodeWnd_Loaded;
			this.Closed += WxPayQrCodeWnd_Closed;
		}

		/// <summary>
		/// Set when the window closes; checked after each delay so that a closed window sends no
		/// further query and gets no DialogResult change.
		/// </summary>
		private bool closed = false;
		private void WxPayQrCodeWnd_Closed(object sender, EventArgs e)
		{
			closed = true;
		}

		private void WxPayQrCodeWnd_Loaded(object sender, RoutedEventArgs e)
		{
			var bytes = Convert.FromBase64String(WxPayModel.QrCode);
			var bit = new BitmapImage();
			bit.BeginInit();
			bit.StreamSource = new MemoryStream(bytes);
			bit.EndInit();
			imgQrCode.Source = bit;

			ReQueryStatus();
		}

		private void ReQueryStatus()
		{
			WxQueryStatusItem sItem = new WxQueryStatusItem() { TradeNo = WxPayModel.TradeNo };
			sItem.Complated += QueryStatusItem_Complated;
			sItem.Start();
		}

		private async void QueryStatusItem_Complated(object sender, ApiEventArgs<ApiResultBasic<string>> e)
		{
			if (e.ResultData.Data == "SUCCESS")
			{
				MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Pay.PaySuccess"));
				await Dispatcher.Invoke<Task>(async () =>
				{
					imgQrCode.Visibility = Visibility.Collapsed;
					await Task.Delay(1000);
					if (!closed)
					{
						// The window closes as a successful dialog a second after the success
						// message, with the image already hidden.
						DialogResult = true;
					}
				});
			}
			else
			{
				await Task.Delay(1000);
				if (!closed)
				{
					ReQueryStatus();
				}
			}
		}
	}
}
