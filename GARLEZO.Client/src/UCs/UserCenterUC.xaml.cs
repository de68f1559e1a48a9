/*
 * Drives the user-center panel: account details and VIP level, the pay record list, the coupon
 * packet, claimable coupons, the render card balance and redeem codes. Most data comes from web
 * API items that are built, given a Complated handler and started, and each handler pushes its
 * result into controls through Dispatcher.Invoke. Coupon loading is a chain: the owned list
 * rebuilds HasCouponIds and redeems queued money coupons, then the claimable lists are fetched and
 * filtered against it, and any auto-get coupons are claimed, which restarts the owned list. Shared
 * state is HasCouponIds and AutoUsedCouponIdList, guarded by one lock, plus RenderCardUsing, which
 * is set from the used-coupon response and read when a render card is activated.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Services.Extends;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Servers;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Client.Extends;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Models;
using IMainWnd = GARLEZO.Renders.Services.App.IMainWnd;

namespace GARLEZO.Client.Views.UCs
{
	/// <summary>
	/// UserCenterUC.xaml 的交互逻辑
	/// </summary>
	public partial class UserCenterUC : System.Windows.Controls.UserControl, IContentUC
	{
		/// <summary>
		/// Raised with the activated card's VIP level after a VIP card activation dialog returns
		/// true.
		/// </summary>
		public static event StopVipIcon StopVipIconEvent;
		public delegate void StopVipIcon(int vipLevel);
		/// <summary>
		/// Coupon ids (CoupondbId as text) the user already owns, rebuilt on each owned-list
		/// response and read by AddCanCoupons to skip coupons already held.
		/// </summary>
		List<string> HasCouponIds = new List<string>();

		/// <summary>
		/// Ids of auto-get coupons of Type 1 that were claimed and are waiting to be redeemed once
		/// they show up in the owned list. Each id is removed after one redeem request.
		/// </summary>
		List<long> AutoUsedCouponIdList = new List<long>();

		/// <summary>
		/// True while a render card for the current client type appears in the used-coupon list. It
		/// starts true, so an activation clicked before that response arrives opens the card window
		/// in the failed state.
		/// </summary>
		bool RenderCardUsing = true;

		public UserCenterUC()
		{
			this.InitializeComponent();
			this.Loaded += UserCenterUC_Loaded;

			// Both handlers are attached to a static event, so the prompt window can make this
			// control reload its coupons and user info after a VIP coupon is activated.
			VipCouponActivePromptWnd.RfreshCPEvent += RefreshMyCouponList;
			VipCouponActivePromptWnd.RfreshCPEvent += RefreshUserInfo;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (this.IsInDesignMode())
				return;

			base.OnPropertyChanged(e);

			// Reloading on each change to Visible keeps the panel current when the user comes back
			// to it, not only on first load.
			if (e.Property == VisibilityProperty && (Visibility) e.NewValue == Visibility.Visible)
			{
				RefreshUserInfo();
				RefreshList();
				RefreshUsedCouponList();
				this.RefreshFirst();
			}
		}

		private void RefreshFirst()
		{
			// The replay button is shown only while the first-advert window reports that its last
			// advert can be shown again.
			if (FirstAdvertWnd.CanShowLastFirstAdvert)
				btnFirstWnd.Visibility = Visibility.Visible;
			else
				btnFirstWnd.Visibility = Visibility.Collapsed;
		}

		private void UserCenterUC_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.IsInDesignMode())
				return;

			// A time-range change in the time block resets the pay list pager to its first page.
			ftsTimeBlock.InitRefresh(psPageSelector.ResetFirstPage);

			RefreshUserInfo();
			RefreshList();
			RefreshFirst();
			RefreshUsedCouponList();

			var ui = Application.Current.GetApp().CurrentUser;

			// The client-type label depends only on whether the app runs as the video client.
			if (Application.Current.GetApp().GetClientType() == ClientType.Video)
			{
				txtClientType.Content = "影视动画";
			}
			else
			{
				txtClientType.Content = "效果图";
			}

			// Corporate and sub-user accounts get no packet, wait list, recharge, redeem code,
			// bonus points or new-VIP entry, and the early return also skips the coupon list load.
			if (ui.Type == UserType.Corp || ui.Type == UserType.Subuser)
			{
				rPacket.Visibility = Visibility.Collapsed;
				rWait.Visibility = Visibility.Collapsed;
				btnRecharge.Visibility = Visibility.Collapsed;
				this.rRedeemCode.Visibility = Visibility.Collapsed;

				spBP.Visibility = Visibility.Collapsed;
				btnNewVip.Visibility = Visibility.Collapsed;
				return;
			}

			RefreshMyCouponList();
		}

		private void Ii_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RefreshUserInfo();
		}


		private void RefreshUserInfo()
		{
			// A fresh API item is built on each call, and its result lands in
			// GetUserInfoItem_Complated.
			var myItem = new GetUserInfoItem();
			myItem.Complated += this.GetUserInfoItem_Complated;
			myItem.Start();
		}

		private void GetMyCouponListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<MyCouponResultModel>>> e)
		{
			// The lock guards HasCouponIds, which is also read in AddCanCoupons. Completion handlers
			// here can run off the UI thread, as the Dispatcher.Invoke calls show.
			lock (HasCouponIds)
			{
				// HasCouponIds is rebuilt from the owned list before the claimable list is
				// requested. AddCanCoupons relies on it to hide coupons the user already holds.
				HasCouponIds.Clear();
			if (e.ResultData.Data != null)
			{
				foreach (var item in e.ResultData.Data)
				{
					// A Type 1 auto-get coupon claimed earlier is redeemed here, using the owned
					// record's Id and not the coupon definition id it was queued under.
					if (AutoUsedCouponIdList.Contains(item.CoupondbId))
					{
						var myCoupon = new UseMoneyCouponItem()
						{
							Id = item.Id + ""
						};
						myCoupon.Complated += UseMoneyCouponItem_Complated;
						myCoupon.Errored += UseMoneyCouponItem_Errored;
						myCoupon.Start();

						// Removing the id keeps a later owned-list response from sending a second
						// redeem request for the same coupon.
						AutoUsedCouponIdList.Remove(item.CoupondbId);
					}
					lock(HasCouponIds)
					{
						HasCouponIds.Add(item.CoupondbId + "");
					}
				}
			}
			}

			// The claimable list is requested only after HasCouponIds is rebuilt, so the filter in
			// AddCanCoupons sees the current holdings.
			var canListItem = new GetCanCouponListItem();
			canListItem.Complated += GetCanCouponListItem_Complated;
			canListItem.Start();
		}

		private void UseMoneyCouponItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
		{
			Logger.Error.LogFastV("use money coupon error", e.ResultData.Code);
		}

		private void UseMoneyCouponItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
		{
			// A redeemed coupon changes the balance, the packet and the pay list, so all three are
			// reloaded.
			this.Coupon_UsedComplated(null, null);
		}

		private void Coupon_UsedComplated(object sender, EventArgs e)
		{
			// API completions can arrive off the UI thread, and the refresh methods read controls
			// such as rCanUsed and psPacket.
			this.Dispatcher.Invoke(() =>
			{
				this.RefreshUserInfo();
				this.RefreshMyCouponList();
				this.RefreshList();
			});
		}

		/// <summary>
		/// Builds the wait-to-claim list from two sources: the normal claimable list, where
		/// CondRequired 4 is rejected, and the register-code list, where it is accepted. ids
		/// collects auto-get coupons from both sources for one claim request.
		/// </summary>
		private async void GetCanCouponListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<CanCouponResultModel>>> e)
		{
			ObservableCollection<CouponVM> listvm = new ObservableCollection<CouponVM>();
			List<int> ids = new List<int>();
			var list = e.ResultData.Data;
			AddCanCoupons(listvm, ids, list, false);

			// The register-code list is awaited in turn so both sources fill the same listvm and
			// ids. If that call fails, only the normal list is shown.
			var regCodeResult = await new GetRegCodeCanCouponListItem().StartAsync();
			if(regCodeResult.IsSuccess())
			{
				AddCanCoupons(listvm, ids, regCodeResult.Data, true);
			}
				
			this.Dispatcher.Invoke(() =>
			{
				lstWaitGetCoupon.ItemsSource = listvm;
			});

			// An empty ids list ends the chain. Once claimed coupons are returned as owned, they
			// are skipped next time, ids stays empty and no further claim is sent.
			if (ids.Count == 0)
				return;

			var claimItem = new GetCouponFromIdItem();
			claimItem.SendData = ids;
			claimItem.Complated += GetCouponFromIdItem_Complated;
			claimItem.Start();
		}

		/// <summary>
		/// Handles both manual claims (Tag holds the clicked CouponVM) and auto-claims (Tag is
		/// null).
		/// </summary>
		private void GetCouponFromIdItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<object>>> e)
		{
			var claimItem = sender as GetCouponFromIdItem;
			// Disabling the clicked coupon stops it from being claimed a second time while the
			// lists reload.
			if (claimItem.Tag != null)
			{
				this.Dispatcher.Invoke(() =>
				{
					(claimItem.Tag as CouponVM).Enabled = false;
				});
			}

			// Reloading the owned list also reloads the claimable list through
			// GetMyCouponListItem_Complated.
			var myItem = new GetMyCouponListItem();
			myItem.Complated += GetMyCouponListItem_Complated;
			myItem.Start();

			// Runs on the UI thread because it reads rCanUsed and psPacket. It builds the same
			// request as the end of RefreshMyCouponList.
			this.Dispatcher.Invoke(() =>
			{
				DataTablesWebApiBasic<MyCouponResultModel> myListItem = null;

				if (rCanUsed.IsChecked == true)
				{
					myListItem = new GetValidCouponListItem();
				}
				else
				{
					myListItem = new GetInvalidCouponListItem();
				}
				// Page size is 20, so page index 2 asks for records starting at 40. The apptype
				// column filters to the current client type.
				myListItem.SendData = new DatatablesSenderModel() { Start = (int) psPacket.PageIndex * 20, Length = 20, Columns = new List<ColumnModel>() { ColumnModel.CreateColumn("id"), ColumnModel.CreateColumn("apptype",false,false, Application.Current.GetApp().GetClientType().ToString()) }
					, Order = OrderModel.BuildDefaultOrderList() };
				myListItem.Complated += DataTables_Complated;
				myListItem.Start();
			});
		}

		/// <summary>
		/// Filters claimable coupons into listvm (shown for manual claiming) or ids (claimed
		/// automatically). A coupon passes only if Type is at most 3, it is not already owned,
		/// Status is 1, CondRequired is below 3 (or exactly 4 when has4 is true), and AppType
		/// matches the client type.
		/// </summary>
		private void AddCanCoupons(ObservableCollection<CouponVM> listvm, List<int> ids, List<CanCouponResultModel> list, bool has4)
        {
			if (list == null)
				return;

			foreach (var item in list)
			{
				if(item.Type > 3)
					continue;

				lock (HasCouponIds)
				{
					if (HasCouponIds.Contains(item.Id + ""))
						continue;
				}

				if (item.Status == 1)
				{
					// For example, CondRequired 4 is accepted only when has4 is true, which is the
					// register-code list. CondRequired 3 is never accepted.
					if (item.CondRequired < 3 || (has4 && item.CondRequired == 4))
					{
						if (item.AppType == Application.Current.GetApp().GetClientType())
						{
							bool en = item.Status == 1;
							if (en)
							{
								// CondRequired 2 coupons are listed but enabled only once the user
								// has filled in all profile info.
								if (item.CondRequired == 2)
								{
									if (GetUserInfoItem.FillAllInfos)
										en = true;
									else
										en = false;
								}
							}

							if (item.AutoGet)
							{
								ids.Add(item.Id);
								// Only Type 1 auto-get coupons are queued for redeeming. The lock
								// taken is HasCouponIds's, the same one that guards the owned-list
								// handler.
								if (item.Type == 1)
									lock (HasCouponIds)
										AutoUsedCouponIdList.Add(item.Id);
							}
							else
							{
								var vm = new CouponVM();

								vm.Amount = item.Amount;
								vm.Id = item.Id;
								vm.Type = item.Type;
								// MinChargeValue is in hundredths: 1550 gives 15.5 in the format
								// text, while 0 or less uses the no-minimum text.
								vm.MinChargeValue = item.MinChargeValue > 0 ? string.Format(LanguageS.GetConstText("UserCenter.CouponUsedMoneyFormat"), (item.MinChargeValue * 1.0 / 100).ToString("0.##")) : LanguageS.GetConstText("UserCenter.CouponUsedMoneyEvery");
								vm.ExpiryDate = item.ExpiryDate;
								vm.ValidDate = item.ValidDate;
								vm.Enabled = en;
								vm.Status = item.Status;
								vm.CardPacket = true;
								// Clicking the coupon in the list claims it through
								// Coupon_CheckedMe.
								vm.CheckedMe += Coupon_CheckedMe;
								listvm.Add(vm);
							}
						}
					}
				}
			}
		}

		private void Coupon_CheckedMe(object sender, EventArgs e)
		{
			var vm = sender as CouponVM;

			var myItem = new GetCouponFromIdItem();
			myItem.SendData = new List<int>() { vm.Id };
			// The view model goes in Tag so the completion handler can disable this coupon.
			myItem.Tag = vm;
			myItem.Complated += GetCouponFromIdItem_Complated;
			myItem.Start();
		}

		/// <summary>
		/// Levels 0 to 4 map to the text key "UserCenter.Level" plus the number, so 3 gives
		/// "UserCenter.Level3". Any other value gives "UserCenter.LevelOther".
		/// </summary>
		public static string GetPictureLevel(UserInfoModel userInfoModel)
		{
			switch (userInfoModel.picturelevel)
			{
				case 0:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.picturelevel}");
				case 1:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.picturelevel}");
				case 2:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.picturelevel}");
				case 3:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.picturelevel}");
				case 4:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.picturelevel}");
			}
			return LanguageS.GetConstText($"UserCenter.LevelOther");
		}

		/// <summary>
		/// Same mapping as GetPictureLevel, applied to videolevel.
		/// </summary>
		public static string GetVideoLevel(UserInfoModel userInfoModel)
		{
			switch (userInfoModel.videolevel)
			{
				case 0:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.videolevel}");
				case 1:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.videolevel}");
				case 2:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.videolevel}");
				case 3:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.videolevel}");
				case 4:
					return LanguageS.GetConstText($"UserCenter.Level{userInfoModel.videolevel}");
			}
			return LanguageS.GetConstText($"UserCenter.LevelOther");
		}

		/// <summary>
		/// v indexes a fixed six-entry label array (0 to 5), the same order used by the image name
		/// array in GetUserInfoItem_Complated.
		/// </summary>
		internal static string StaticGetVipShow(int v)
		{
			return new[] { "会员", "普通用户", "嘉朋", "贵宾", "金爵", "至尊" }[v];
		}

		private string getVipShow(int v, int m, long begin, long end)
		{
			string res = StaticGetVipShow(v);

			// Levels above 1 get a "VIP" suffix with the begin and end times, read as timestamps
			// through GetDateTime and shown as yyyy.M.d.
			if (v > 1)
			{
				res += "VIP " + begin.GetDateTime().ToString("yyyy.M.d") + " - " + end.GetDateTime().ToString("yyyy.M.d");
			}

			return res;
		}

		/// <summary>
		/// Writes the fresh user model into the app, both as CurrentUser and through the raw
		/// response data, before the rest of the UI reads it. GetLevel and the Loaded handler
		/// depend on CurrentUser.
		/// </summary>
		private void GetUserInfoItem_Complated(object sender, ApiEventArgs<ApiResultBasic<UserInfoModel>> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				// Image names for VIP levels 1 to 5. Index 0 is never used because it is only read
				// when the level is not 0.
				string[] vips = new[] { null, "pt", "bp", "gb", "jj", "zz" };

				txtMail.Content = e.ResultData.Data.Email;
				txtName.Content = e.ResultData.Data.FullName;
				txtPhone.Content = e.ResultData.Data.Phone;
				txtBP.Content = e.ResultData.Data.bonus_points;

				txtUsername.Text = Application.Current.GetApp().GetUserName();

				var text = Application.Current.GetApp().GetBlance().GrossToFloatMoneyText();

				// The balance text is split at the decimal point into integer and fractional parts
				// for separate styling: "123.45" gives "123" and ".45".
				var idx = text.IndexOf('.');
				txtBlance1.Text = text.Substring(0, idx);
				txtBlance2.Text = text.Substring(idx);

				var app = Application.Current.GetApp();

				var ui = (app.CurrentUser = e.ResultData.Data);

				app.UpdateUserModel(e.RawData);


				// Discounts of "0.7" and "0.6" get fixed labels. Any other value in the property
				// is shown as it is.
				if (ui.Properties.TryGetValue("buy_vip_coupon_discount", out string vdis))
				{
					vcdBorder.Visibility = Visibility.Visible;
					switch (vdis)
					{
						case "0.7":
							vcdText.Text = "VIP七折购";
							break;
						case "0.6":
							vcdText.Text = "VIP六折购";
							break;
						default:
							vcdText.Text = vdis;
							break;
					}
				}
				else
				{
					vcdBorder.Visibility = Visibility.Collapsed;
				}

				// Shown only for the picture client and only when both start and end times exist.
				// A value that will not parse as a long skips the display and leaves the text
				// hidden.
				if (app.GetClientType() == ClientType.Picture
					&& ui.Properties.TryGetValue("Mode12FreeStartTime", out string m12dts)
					&& ui.Properties.TryGetValue("Mode12FreeEndTime", out string m12dte))
				{
					try
					{
						txtMode12FreeDTRange.Text = $"{long.Parse(m12dts).GetDateTime():yyyy.MM.dd} - {long.Parse(m12dte).GetDateTime():yyyy.MM.dd}";
						txtMode12Free.Visibility = Visibility.Visible;
					}
					catch (Exception)
					{
					}
				}

				// A nonzero second-generation level wins over the older level text. It also swaps
				// in the new level header image, but only for the client type that matches this
				// level.
				if (ui.picturelevel2 != 0)
				{
					txtPicLevel.Text = $"{LanguageS.GetConstText("UserCenter.PictureClient")}" + getVipShow(ui.picturelevel2, ui.picturelevel2type, ui.picturelevel2begintime, ui.picturelevel2endtime);
					if (app.GetClientType() == ClientType.Picture)
					{
						newLevelHeader.Source = new BitmapImage(new Uri($"pack://application:,,,/GARLEZO.Client;component/Content/VIP/{vips[ui.picturelevel2]}.png"));
						newLevelHeader.Visibility = Visibility.Visible;
						oldLevelHeader.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					txtPicLevel.Text = $"{LanguageS.GetConstText("UserCenter.PictureClient")}" + GetPictureLevel(e.ResultData.Data);
				}

				if (ui.videolevel2 != 0)
				{
					txtVdoLevel.Text = $"{LanguageS.GetConstText("UserCenter.VideoClient")}" + getVipShow(ui.videolevel2, ui.videolevel2type, ui.videolevel2begintime, ui.videolevel2endtime);

					if (app.GetClientType() == ClientType.Video)
					{
						newLevelHeader.Source = new BitmapImage(new Uri($"pack://application:,,,/GARLEZO.Client;component/Content/VIP/{vips[ui.videolevel2]}.png"));
						newLevelHeader.Visibility = Visibility.Visible;
						oldLevelHeader.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					txtVdoLevel.Text = $"{LanguageS.GetConstText("UserCenter.VideoClient")}" + GetVideoLevel(e.ResultData.Data);
				}

				// VPS details are filled only for the picture client. When VPS is enabled on the
				// video client, the panel's visibility is left as it was.
				if (ui.VpsEnabled)
				{
					if (app.GetClientType() == ClientType.Picture)
					{
						vpsinfo.Visibility = Visibility.Visible;
						vpsBegin.Text = ui.VpsBeginTime.GetDateText();
						vpsMachineCount.Text = ui.VpsMachines.ToString();
						vpsEnd.Text = ui.VpsEndTime.GetDateText();
					}
				}
				else
				{
					vpsinfo.Visibility = Visibility.Collapsed;
				}

				if (TitleBar.FsVipEnabled)
				{
					txtFSVip.Visibility = Visibility.Visible;
					txtFSVip.Text = $"双11专属成就 {TitleBar.FsVipBegin:yyyy-MM-dd} - {TitleBar.FsVipEnd:yyyy-MM-dd}";
				}

				(Application.Current.MainWindow as IMainWnd).RefreshMainWnd();
			});
		}

		/// <summary>
		/// Modal dialog owned by this control's window, so it centres over it and blocks input
		/// until it closes.
		/// </summary>
		private void ChangePwd_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new ChangePwdWnd();
			wnd.Owner = Window.GetWindow(this);
			wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			wnd.ShowDialog();
		}

		private void GotoRechargeUC_Click(object sender, RoutedEventArgs e)
		{
			if (Application.Current.MainWindow is IMainWnd)
				(Application.Current.MainWindow as IMainWnd).GotoUC(typeof(RechargeUC));
		}

		private void psPageSelector_PageSelectionChanged(object sender, EventArgs e)
		{
			RefreshList();
		}

		/// <summary>
		/// Requests one page of 20 pay records, sorted by time, filtered to action "2" and the
		/// current client type. It uses the sub-user variant unless the first user-type entry is
		/// selected.
		/// </summary>
		private void RefreshList()
		{
			var ds = new DatatablesSenderModel()
			{
				Length = 20,
				Start = (int) psPageSelector.PageIndex * 20,
				Columns = new List<ColumnModel> {
					new ColumnModel{ Data = "time", Orderable = true ,Search = new SearchModel("") },
					new ColumnModel{ Data = "action" ,Search = new SearchModel("2"), Searchable = true},
					new ColumnModel{ Data = "apptype" ,Search = new SearchModel(Application.Current.GetApp().GetClientType().ToString()) }
				},
				Order = OrderModel.BuildDefaultOrderList(),
				Search = new SearchModel("")
			};

			GetPayListItem myItem = null;

			if (comUserType.SelectedIndex == 0)
			{
				myItem = new GetPayListItem();
			}
			else
			{
				myItem = new GetSubuserPayListItem();
			}
			myItem.SendData = ds;
			// Must run before Year and Month are read below, since the time block fills the
			// request's period.
			ftsTimeBlock.FillPageListItem(myItem);

			this.Dispatcher.Invoke(() =>
			{
				// From the threshold year and month onward, the grid shows the coupon and camera
				// columns in place of frame and method. Before it, the reverse. The Contains
				// checks keep columns from being inserted twice, and removing a column that is
				// absent changes nothing.
				if ((myItem.Year > 2023) || (myItem.Month >= 8 && myItem.Year == 2023))
				{
					if (!lstComGridView.Columns.Contains(this.gridColumnCoupon))
					{
						lstComGridView.Columns.Insert(6, gridColumnCoupon);
						lstComGridView.Columns.Insert(1, gridColumnCamera);
					}
					lstComGridView.Columns.Remove(gridColumnFrame);
					lstComGridView.Columns.Remove(gridColumnMethod);
				}
				else
				{
					lstComGridView.Columns.Remove(this.gridColumnCoupon);
					lstComGridView.Columns.Remove(this.gridColumnCamera);
					if (!lstComGridView.Columns.Contains(gridColumnFrame))
					{
						lstComGridView.Columns.Insert(1, gridColumnFrame);
						lstComGridView.Columns.Insert(2, gridColumnMethod);
					}
				}
			});
			myItem.Complated += GetPayListItem_Complated;
			myItem.Start();
		}

		private void GetPayListItem_Complated(object sender, ApiEventArgs<DataTablesResult<List<PayModel>>> e)
		{
			this.Dispatcher.Invoke(() =>
			{
				string moneyName = LanguageS.GetConstText("DownloadZip.MoneyName");
				string frameFormat = LanguageS.GetConstText("UserCenter.R_LV_FrameFormat");

				// Amounts are in hundredths and shown with two decimals (1234 gives "12.34").
				// Method 11 is paid by render coupon and leaves the original and net amounts
				// blank. Method 16 shows the money name instead of a frame number. Method 13 shows
				// a gross of "0". A null Labels gives false.
				lst.ItemsSource = e.ResultData.Data.Select(it => new
				{
					name = it.RenderTaskName,
					c = it.Camera,
					m = it.Method == 11 ? "渲染券" : "余额",
					f = it.Method == 16 ? moneyName : string.Format(frameFormat, it.RenderFrameIndex),
					t = it.Time.GetDateTimeText(),
					og = it.Method == 11 ? "" : (it.OGross * 1.0d / 100).ToString("F2"),
					g = it.Method == 13 ? "0" : (it.Gross * 1.0d / 100).ToString("F2"),
					ng = it.Method == 11 ? "" : (it.NetGross * 1.0d / 100).ToString("F2"),
					coupon = (it.coupongross * 1.0d / 100).ToString("F2"),
					time96 = it.task96timecost,
					label = it.Labels?.Contains("double11_act3") ?? false,
				});
				// The filtered record count sizes the pager.
				psPageSelector.Refresh((uint) e.ResultData.RecordsFiltered);
			});
		}

		private void FullUserInfo_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new FullUserInfoWnd();
			wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			wnd.Owner = Window.GetWindow(this);
			// Only a confirmed dialog triggers reloads, since filling in the profile can unlock
			// CondRequired 2 coupons and change the balance.
			if (wnd.ShowDialog() == true)
			{
				RefreshUserInfo();
				RefreshMyCouponList();
				RefreshList();
			}
		}

		private void psVipRecordPageSelector_PageSelectionChanged(object sender, EventArgs e)
		{
		}

		private void NewVipBtn_Click(object sender, RoutedEventArgs e)
		{
			WebSiteStart.Start($"{ConstText.DefaultAliyunHost}/home/index.html#/vip/new-vip");
		}

		private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

		}

		/// <summary>
		/// Picks the second-generation VIP level of the current client type, used to compare
		/// against a VIP card's level.
		/// </summary>
		private int GetLevel()
		{
			var item = Application.Current.GetApp().CurrentUser;
			if (Application.Current.GetApp().GetClientType() == (int) ClientType.Video)
			{
				return item.videolevel2;
			}
			else
			{
				return item.picturelevel2;
			}
		}

		private void RenderCardBtn_ActiveClick(object sender, RoutedEventArgs e)
		{
			Window wnd = null;
			var vm = (sender as Button).DataContext as RenderCouponVM;

			// A VIP card above the user's level activates normally. At the same level it activates
			// with the card's days passed as SameLevelDays. Below it, the failed window opens. For
			// example, user level 3 with a level 2 card fails.
			if (vm.Type == CouponType.Vip)
			{
				if (this.GetLevel() < vm.VipLevel)
				{
					wnd = new VipCardWnd()
					{
						WndType = CardWndType.DoActive,
						Owner = Window.GetWindow(this),
						CouponId = vm.Id
					};
				}
				else if (this.GetLevel() == vm.VipLevel)
				{
					wnd = new VipCardWnd()
					{
						WndType = CardWndType.DoActive,
						SameLevelDays = vm.VipDays,
						Owner = Window.GetWindow(this),
						CouponId = vm.Id
					};
				}
				else
				{
					wnd = new VipCardWnd()
					{
						WndType = CardWndType.ActiveFailed2,
						Owner = Window.GetWindow(this),
						CouponId = vm.Id
					};
				}
			}
			else if (vm.Type == CouponType.RenderCard)
			{
				var ct = CardWndType.DoActive;
				// A render card cannot be activated while another is in use, so the window opens
				// in its failed state.
				if (this.RenderCardUsing)
					ct = CardWndType.ActiveFailed2;
				wnd = new RenderCardWnd()
				{
					WndType = ct,
					Owner = Window.GetWindow(this),
					CouponId = vm.Id
				};
			}
			// A null window (any other coupon type) shows nothing.
			if (wnd?.ShowDialog() == true)
			{
				RefreshMyCouponList();
				if (vm.Type == CouponType.Vip)
				{
					StopVipIconEvent.Invoke(vm.VipLevel);
					RefreshUserInfo();
				}
			}
		}

		private void RenderCardBtn_TransferClick(object sender, RoutedEventArgs e)
		{
			Window wnd = null;
			var vm = (sender as Button).DataContext as RenderCouponVM;


			// Non-transferable coupons are rejected before any window opens.
			if (vm.DisabledTransfer)
			{
				MsgBoxEx.ShowMsg(this, "转赠失败 该券不可转赠");
				return;
			}

			if (vm.Type == CouponType.Vip)
			{
				wnd = new VipCardWnd()
				{
					WndType = CardWndType.ToTranfer,
					Owner = Window.GetWindow(this),
					CouponId = vm.Id
				};
			}
			else if (vm.Type == CouponType.RenderCard)
			{
				wnd = new RenderCardWnd()
				{
					WndType = CardWndType.ToTranfer,
					Owner = Window.GetWindow(this),
					CouponId = vm.Id
				};
			}
			if (wnd?.ShowDialog() == true)
			{
				RefreshMyCouponList();
			}
		}

		private void CouponBtn_UseClick(object sender, RoutedEventArgs e)
		{
			var vm = (sender as Button).DataContext as RenderCouponVM;

			var myCoupon = new UseMoneyCouponItem()
			{
				Id = vm.Id + ""
			};

			myCoupon.Complated += UseMoneyCouponItem_Complated;
			myCoupon.Errored += UseMoneyCouponItem_Errored;
			myCoupon.Start();
		}

		/// <summary>
		/// Tracks whether the pointer is over the packet button or its popup. The popup stays open
		/// while either flag is true.
		/// </summary>
		bool inPacket = false, inPopup = false;
		private const int PopupLeaveTimeout = 800;
		private const int PopupEnterTimeout = 400;

		private void rPacket_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			inPacket = false;
			refreshPopup(PopupLeaveTimeout);
		}

		private void rPacket_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			inPacket = true;
			refreshPopup(PopupEnterTimeout);
		}

		private void popPacket_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			inPopup = true;
			refreshPopup(PopupEnterTimeout);
		}

		private void popPacket_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			inPopup = false;
			refreshPopup(PopupLeaveTimeout);
		}

		/// <summary>
		/// Each mouse event starts its own delay and then reads both flags as they are at that
		/// moment. Enter waits 400 ms and leave waits 800 ms, so moving from the button into the
		/// popup within 800 ms sets inPopup first and keeps it open.
		/// </summary>
		private async void refreshPopup(int timeout)
		{
			await Task.Delay(timeout);
			if (!inPopup && !inPacket)
			{
				popPacket.IsOpen = false;
			}
			else
			{
				popPacket.IsOpen = true;
			}
		}

		private void psPacket_PageSelectionChanged(object sender, EventArgs e)
		{
			RefreshMyCouponList();
		}

		private void RefreshUsedCouponList()
		{
			var myItem = new GetUsedCouponListItem();
			myItem.Complated += GetUsedCouponListItem_Complated;
			myItem.Start();
		}

		/// <summary>
		/// Starts four independent requests: used coupons (render card panel), the coupon count for
		/// the title bar, the owned list (which leads into the claimable list chain), and the
		/// current packet page, valid or invalid depending on rCanUsed.
		/// </summary>
		private void RefreshMyCouponList()
		{
			RefreshUsedCouponList();


			var countItem = new GetCouponCountItem();
			countItem.Complated += GetCouponCountItem_Complated;
			countItem.Start();

			var myItem = new GetMyCouponListItem();
			myItem.Complated += GetMyCouponListItem_Complated;
			myItem.Start();

			DataTablesWebApiBasic<MyCouponResultModel> myListItem = null;

			if (rCanUsed.IsChecked == true)
			{
				myListItem = new GetValidCouponListItem();
			}
			else
			{
				myListItem = new GetInvalidCouponListItem();
			}
			myListItem.SendData = new DatatablesSenderModel() { Start = (int) psPacket.PageIndex * 20, Length = 20, Columns = new List<ColumnModel>() { ColumnModel.CreateColumn("id"), ColumnModel.CreateColumn("apptype", false, false, Application.Current.GetApp().GetClientType().ToString()) }
				, Order = OrderModel.BuildDefaultOrderList() };
			myListItem.Complated += DataTables_Complated;
			myListItem.Start();
		}

		private void GetCouponCountItem_Complated(object sender, ApiEventArgs<ApiResultBasic<CouponCountModel>> e)
		{
			TitleBar.CouponCount = e.ResultData.Data;
		}

		private void GetUsedCouponListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<MyCouponResultModel>>> e)
		{
			bool hasm = false;
			// A null list is treated as empty, so the render card panel collapses.
			foreach (var item in (e.ResultData.Data ?? new List<MyCouponResultModel>()))
			{
				// Each matching item overwrites the panel, so the last matching record is the one
				// shown. Amounts are in hundredths.
				if (item.AppType == Application.Current.GetApp().GetClientType())
				{
					hasm = true;
					this.Dispatcher.Invoke(() =>
					{
						spRenderCard.Visibility = Visibility.Visible;
						txtRenderCardBalance1.Text = (item.CurrentAmount * 1.0d / 100).ToString("F2");
						txtRenderCardBalance2.Text = (item.Amount * 1.0d / 100).ToString("F2");
						txtRenderCardEndTime.Text = item.ExpiryDate.GetDateTimeText();

						this.RenderCardUsing = true;
					});
				}
			}

			if (!hasm)
			{
				this.Dispatcher.Invoke(() =>
				{
					spRenderCard.Visibility = Visibility.Collapsed;

					this.RenderCardUsing = false;
				});
			}
		}

		/// <summary>
		/// Maps each owned coupon into a packet card. Status 1 means not active, except for an
		/// activated render card, which counts as used. Status 2 is used, 3 is using, and 4 or 5 is
		/// transferred. Other status values and other Type values under status 1 keep the default
		/// status.
		/// </summary>
		private void DataTables_Complated(object sender, ApiEventArgs<DataTablesResult<List<MyCouponResultModel>>> e)
		{
			var listvm = new List<RenderCouponVM>();
			if (e.ResultData.Data != null)
			{
				foreach (var item in e.ResultData.Data)
				{
					var vm = new RenderCouponVM();

					vm.Amount = item.Amount;
					vm.Source = item.Source;
					vm.VipLevel = item.VipLevel;
					vm.VipDays = item.VipDays;
					vm.ActivateTransferCount = item.ActivateTransferCount;
					vm.TransferCount = item.TransferCount;
					vm.MinChargeValue = item.MinChargeValue;
					vm.TaskMode = item.taskmode;
					vm.Balance = item.CurrentAmount;
					vm.Id = item.Id;
					vm.DisabledTransfer = item.disabletransfer;
					vm.CouponId = item.CouponID;
					vm.EndTime = item.ExpiryDate;
					vm.Type = (CouponType) item.Type;

					switch (item.Status)
					{
						case 1:
							switch (vm.Type)
							{
								case CouponType.Money:
									vm.Status = RenderCardStatus.NotActive;
									break;
								case CouponType.RenderCard:
									if (item.Activated)
									{
										vm.Status = RenderCardStatus.Used;
									}
									else
									{
										vm.Status = RenderCardStatus.NotActive;
									}
									break;
								default:
									break;
							}
							break;
						case 2:
							vm.Status = RenderCardStatus.Used;
							break;
						case 3:
							vm.Status = RenderCardStatus.Using;
							break;
						case 4:
						case 5:
							vm.Status = RenderCardStatus.Transfer;
							break;
						default:
							break;
					}

					// A positive EndTime earlier than the server-adjusted current time marks the
					// card as expired, unless it is already used or transferred. An EndTime of 0
					// never expires.
					if (vm.EndTime > 0 && (vm.EndTime - DateTimeEx.GetServerTime(DateTime.Now) - GetServerTimeItem.TimeEqua) < 0)
					{
						if (vm.Status != RenderCardStatus.Used && vm.Status != RenderCardStatus.Transfer && vm.Status != RenderCardStatus.Used)
							vm.Status = RenderCardStatus.EndTime;
					}

					listvm.Add(vm);
				}
			}

			// The owned-list request that accompanies every packet page load reloads the claimable
			// list, so the wait tab follows the packet tab.

			this.Dispatcher.Invoke(() =>
			{
				lstCoupons.ItemsSource = listvm;
				psPacket.Refresh((uint) e.ResultData.RecordsFiltered);
			});
		}

		private void RPacket_Click(object sender, RoutedEventArgs e)
		{
			// With the style preview checked, the list is filled with one sample card for each
			// coupon type and status pair, with no server call. CouponId is padded to five digits
			// ("00001") and Amount grows by 100 each step.
			if (rStyleShow.IsChecked == true)
			{
				List<RenderCouponVM> l = new List<RenderCouponVM>();
				int i = 1;
				foreach (CouponType item in Enum.GetValues(typeof(CouponType)))
				{
					foreach (RenderCardStatus item2 in Enum.GetValues(typeof(RenderCardStatus)))
					{
						l.Add(new RenderCouponVM()
						{
							Status = item2,
							Source = 1,
							Type = item,
							VipDays = 3,
							VipLevel = 2,
							CouponId = i.ToString().PadLeft(5, '0'),
							Amount = 100 * i
						});

						i++;
					}
				}
				lstCoupons.ItemsSource = l;
				return;
			}

			if (rPacket.IsChecked != true)
			{
				rPacket.IsChecked = true;
			}

			// Going back to page 0 makes the packet reload start from the first page.
			psPacket.PageIndex = 0;
			RefreshMyCouponList();
		}

		private void RPacketMain_Click(object sender, RoutedEventArgs e)
		{
			// Forces the valid-coupon filter before reloading the packet from its first page.
			rCanUsed.IsChecked = true;
			RPacket_Click(null, null);
		}

		/// <summary>
		/// Switches tabs on request from outside: "packet" only selects the packet tab, "packet-r"
		/// also selects valid coupons and reloads from page 0, and "com" selects the record tab.
		/// Other values do nothing.
		/// </summary>
		public void Change(string param)
		{
			if (param == "packet")
			{
				rPacket.IsChecked = true;
			}

			if (param == "packet-r")
			{
				// Both branches end the same way, with packet and valid coupons checked and a
				// reload from page 0.
				if (rPacket.IsChecked == true)
				{
					rCanUsed.IsChecked = true;
					RPacket_Click(null, null);
				}
				else
				{
					rPacket.IsChecked = true;
					rCanUsed.IsChecked = true;
					RPacket_Click(null, null);
				}
			}

			if (param == "com")
				rCom.IsChecked = true;
		}

		private void FirstShow_Click(object sender, RoutedEventArgs e)
		{
			FirstAdvertWnd.ShowLast();
		}

		#region 激活兑换码
		private void ActiveRedeemCodeBtn_Click(object sender, RoutedEventArgs e)
		{
			// All spaces are removed, not only those at the ends, so a code typed in
			// space-separated groups is accepted.
			var code = txtRedeemCode.Text;
			code = code.Trim();
			code = code.Replace(" ", "");

			if(string.IsNullOrEmpty(code))
			{
				MsgBoxEx.ShowMsg(this, "请输入兑换码");
				return;
			}

			// Codes must be exactly 20 characters after spaces are removed.
			if (code.Length != 20)
			{
				MsgBoxEx.ShowMsg(this, "兑换失败，此兑换码输入错误。");
				return;
			}

			// Together with the loop below, this limits codes to digits 2 to 9 and Latin letters
			// other than o, O, l and L. A code containing 0, 1 or a lowercase o is rejected before
			// any request.
			if(code.IndexOfAny(new[] { 'o', 'O', 'l', 'L' }) != -1)
			{
				MsgBoxEx.ShowMsg(this, "兑换码包含不合法字符");
				return;
			}

			foreach (var item in code)
			{
				if(item>='2' && item <= '9' || item >= 'a' && item <= 'z' || item >= 'A' && item <= 'Z')
				{
				}
				else
				{
					MsgBoxEx.ShowMsg(this, "兑换码包含不合法字符");
					return;
				}
			}

			var redeemCodeItem = new ActivateRedeemCodeItem();
			redeemCodeItem.SendData = new ActivateRedeemCodeModel() { Code = code, AppType = Application.Current.GetApp().GetClientType() };
			redeemCodeItem.Errored += ActivateRedeemCodeItem_Errored;
			redeemCodeItem.Complated += ActivateRedeemCodeItem_Complated;
			redeemCodeItem.Start();
		}

		private void ActivateRedeemCodeItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
		{
			// Shows the server's error text for a failed activation.
			MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
		}

		private void ActivateRedeemCodeItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
		{
			// Only a message is shown. Balance and coupon lists are not reloaded here.
			MsgBoxEx.ShowMsg(this, "兑换成功");
		}
		#endregion

		private void RedeemCodeHisLinkBtn_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new RedeemCodeHisWnd();
			wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			wnd.Owner = Window.GetWindow(this);
			wnd.ShowDialog();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			WebSiteStart.Start($"{ConstText.DefaultAliyunHost}/home/index.html#/my-integral/integral-store");
		}
	}
}
