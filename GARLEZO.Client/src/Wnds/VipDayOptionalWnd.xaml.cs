/*
 * Lets the user pick a day of the month, 1 to 28 or month end, and sends it through SetVipDayItem.
 * Loaded fills the combo from the user's "recharge_day" property and locks it when the last change
 * is under 180 days old. After the request completes, NewDay holds the sent day and the dialog
 * returns true.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Windows;
using System.Windows.Controls;
using GARLEZO.Basic.Services.Extends;

namespace GARLEZO.Client.Views.Wnds
{
	public class SetVipDayItem : Basic.Services.WebApis.ApiBasicItemJson<VipDayModel>
	{
		public SetVipDayItem()
		{
			Url = "api/v1/aaa/rechargeday/modify";
		}
	}

	/// <summary>
	/// Request body; Day is 1 to 28, or 0 for month end, matching the combo's Tags.
	/// </summary>
	public class VipDayModel
	{
		public int Day { get; set; }
	}

	/// <summary>
	/// VipDayOptionalWnd.xaml 的交互逻辑
	/// </summary>
	public partial class VipDayOptionalWnd : Window
	{
		/// <summary>
		/// Compared against the pick on OK, so an unchanged choice closes with false and sends no
		/// request.
		/// </summary>
		private int oldVipDay;

		public int NewDay { get; set; }

		public VipDayOptionalWnd()
		{
			InitializeComponent();
			this.Loaded += VipDayOptionalWnd_Loaded;
		}

		private void VipDayOptionalWnd_Loaded(object sender, RoutedEventArgs e)
		{
			var pl = Application.Current.GetApp().CurrentUser.picturelevel2;
			// At a picturelevel2 of 1 or below, the choice controls and cancel button are hidden
			// and OK just returns false.
			if (pl <= 1)
			{
				sp0.Visibility = sp1.Visibility = sp2.Visibility = rr.Visibility = btnCancel.Visibility = Visibility.Collapsed;
			}
			else
			{
				Application.Current.GetApp().CurrentUser.Properties.TryGetValue("recharge_day", out string day);
				// A missing or empty property falls back to day 16; a non-numeric value makes
				// int.Parse throw.
				if (string.IsNullOrEmpty(day)) day = "16";
				var vDay = int.Parse(day);
				oldVipDay = vDay;
				for (int i = 0; i < 28; i++)
				{
					comDay.Items.Add(new ComboBoxItem { Content = (i + 1) + "号", Tag = i + 1, IsSelected = i + 1 == vDay });
				}
				comDay.Items.Add(new ComboBoxItem { Content = "月末", Tag = 0, IsSelected = vDay == 0 });

				Application.Current.GetApp().CurrentUser.Properties.TryGetValue("recharge_day_last_modify_time", out string lastTime);
				if (!string.IsNullOrEmpty(lastTime))
				{
					// Whole days since the last change; a change 200 days ago leaves the combo
					// enabled, one 30 days ago disables it.
					TimeSpan ts = DateTime.Now - DateTimeEx.GetDateTime(long.Parse(lastTime));
					int surplusDay = ts.Days;
					rChangeDays.Text = (surplusDay).ToString();
					if (surplusDay < 180) comDay.IsEnabled = false;
				}
				else
				{
					rChangeDays.Text = "[未改]";
				}
			}
		}

		private void OkBtn_Click(object sender, EventArgs e)
		{
			if (Application.Current.GetApp().CurrentUser.picturelevel2 <= 1)
			{
				DialogResult = false;
			}
			else
			{
				// While the combo is locked the button does nothing and the dialog stays open.
				if (!comDay.IsEnabled)
				{
					return;
				}
				var ty = (int)(comDay.SelectedItem as ComboBoxItem).Tag;
				if (oldVipDay == ty)
				{
					DialogResult = false;
					return;
				}
				var item = new SetVipDayItem() { SendData = new VipDayModel() { Day = ty } };
				item.Complated += SetVipDayItem_Complated;
				item.Start();
			}
		}

		private void SetVipDayItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				// Reads the day back from the completed request rather than from the combo.
				NewDay = (sender as SetVipDayItem).SendData.Day;
				DialogResult = true;
			});
		}
	}
}
