/*
 * Shows one coupon, bound through the DataContext, and lets the user activate it or go to the user
 * center. OK sends an activation request with the coupon Id. Its callbacks run their UI work
 * through Dispatcher.Invoke. On success the window reports it, raises the static refresh event and
 * closes as a dialog.
 */
using System;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.WebItems.Profiles;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
	/// <summary>
	/// VipCouponActivePromptWnd.xaml 的交互逻辑
	/// </summary>
	public partial class VipCouponActivePromptWnd : Window
	{
		public delegate void RefreshCouponList();

		private MyCouponResultModel vipCoupon;

		/// <summary>
		/// Static, so subscribers hear successful activations from every instance of this window.
		/// </summary>
		public static event RefreshCouponList RfreshCPEvent;

		public VipCouponActivePromptWnd(MyCouponResultModel param)
		{
			InitializeComponent();
			vipCoupon = param;
			this.DataContext = vipCoupon;
		}

		private void LookMoreButton_Click(object sender, RoutedEventArgs e)//查看更多
		{
			// Does nothing unless the main window implements IMainWnd; otherwise this prompt
			// closes first, then the main window switches to UserCenterUC with "packet".
			if (Application.Current.MainWindow is IMainWnd)
			{
				this.Close();
				(Application.Current.MainWindow as IMainWnd).GotoUC(typeof(UserCenterUC), "packet");
			}
		}

		private void OkBtn_Click(object sender, RoutedEventArgs e)
		{
			var apiActiveCourpon = new ActiveRenderCardItem();
			apiActiveCourpon.SendData = new IdModel() { Id = vipCoupon.Id };
			apiActiveCourpon.Errored += ActiveRenderCardItem_Errored;
			apiActiveCourpon.Complated += ActiveRenderCardItem_Complated;
			apiActiveCourpon.Start();
		}

		private void ActiveRenderCardItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				MsgBoxEx.ShowMsg(this, "成功");
				RfreshCPEvent?.Invoke();
				// Setting DialogResult closes the window and works only when it was opened with
				// ShowDialog.
				DialogResult = true;
			});
		}

		private void ActiveRenderCardItem_Errored(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				MsgBoxEx.ShowMsg(this, e.ResultData.Msg);
			});
		}
	}
}
