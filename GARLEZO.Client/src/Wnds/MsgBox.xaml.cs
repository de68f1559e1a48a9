/*
 * Shows a modal message dialog whose text, inline links, extra elements and buttons are all built
 * from a MsgBoxModel when the window loads. Each button carries its MsgHandler in Tag, and
 * Button_Click runs that handler and closes the dialog unless the handler says otherwise. A
 * nonzero Delay drives a countdown on the default button. A positive Delay ends by pressing that
 * button or by closing the dialog, while a negative Delay starts with the button disabled and
 * enables it later. Closing by any other path runs the default handler, and a static list tracks
 * the open instances so the newest can be found.
 */
using GARLEZO.Basic.Converters;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Renders.Services.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Clipboard = System.Windows.Clipboard;
using Image = System.Windows.Controls.Image;
using ProgressBar = System.Windows.Controls.ProgressBar;
using UserControl = System.Windows.Controls.UserControl;
using WindowState = System.Windows.WindowState;

namespace GARLEZO.Client.Views.Wnds
{
	public partial class MsgBox : Window
	{
		/// <summary>
		/// Set only by Button_Click, so MsgBox_Closing can tell a button close from any other
		/// close.
		/// </summary>
		private bool isMeClosed;


		public MsgBoxModel MsgBoxModel { get; set; }
		private string DefaultButtonTitle = "";
		private bool?
			AutoHandleType = null;//为true表示时间到时自动点击默认按钮，否则激活默认按钮，以便下次点击时执行相应逻辑
		private int DelayIndex = 0;
		private Button DefaultButton;
		/// <summary>
		/// Instances join this list in the constructor and leave it in Closed, so it holds the open
		/// dialogs in creation order.
		/// </summary>
		static List<MsgBox> list = new List<MsgBox>();
		/// <summary>
		/// Built once by the first dialog to load and then shared by all later ones; Normal and
		/// Danger share one style.
		/// </summary>
		private static Dictionary<MsgBoxButtonCategory, Style> BtnStyleMap = null;
		public MsgBox()
		{
			this.InitializeComponent();
			this.Loaded += MsgBox_Loaded;
			this.Closing += MsgBox_Closing;
			this.Closed += MsgBox_Closed;
			list.Add(this);
		}

		public static MsgBox GetCurrentWnd()
		{
			// Returns the newest open dialog; Last() throws if none is open.
			return list.Last();
		}

		private void MsgBox_Closed(object sender, EventArgs e)
		{
			list.Remove(this);
		}

		private void MsgBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs the default handler when the dialog closes some other way, such as the close
			// button or the short-delay timeout. The bounds check keeps the index inside
			// HandlerList, and index 0 never qualifies.
			if (isMeClosed == false && MsgBoxModel != null && MsgBoxModel.DefaultHandler > 0 && MsgBoxModel.HandlerList.Count > MsgBoxModel.DefaultHandler)
			{
				MsgBoxModel.HandlerList[MsgBoxModel.DefaultHandler].Handler?.Invoke();
			}
		}

		private Brush GetColorBrush(string color)
		{
			// A leading "#" is parsed as a web color; any other value is looked up as an
			// application resource key, and a resource that is not a Brush yields null.
			if (color.StartsWith("#"))
			{
				return WebColor2SolidColorBrush.FromWebColorToBrush(color);
			}
			else if (Application.Current.FindResource(color) is Brush b)
			{
				return b;
			}
			return null;
		}
		private async void MsgBox_Loaded(object sender, RoutedEventArgs e)
		{
			if (MsgBoxModel != null && MsgBoxModel.CustomMargin.HasValue)
			{
				bd.Margin = MsgBoxModel.CustomMargin.Value;
			}
			if (MsgBoxModel == null)
			{
				// Without a model there is nothing to show, so the dialog closes at once.
				DialogResult = false;
				return;
			}
			else
			{
				// The close button is hidden when no default handler above index 0 exists, because
				// closing would then run nothing.
				if (MsgBoxModel.HideClose || MsgBoxModel.DefaultHandler <= 0)
				{
					if (Template.FindName("__btnClose", this) is Button btnClose)
					{
						btnClose.Visibility = Visibility.Hidden;
					}
				}
				this.txtContent.Text = MsgBoxModel.Content;
				if (string.IsNullOrEmpty(MsgBoxModel.Content))
				{
					txtContent.Visibility = Visibility.Collapsed;
				}
				if (MsgBoxModel.TopElementList != null && MsgBoxModel.TopElementList.Count > 0)
				{
					foreach (var top in MsgBoxModel.TopElementList)
					{
						spTopElementList.Children.Add(top);
					}
				}
				else
				{
					spTopElementList.Visibility = Visibility.Collapsed;
				}
				if (MsgBoxModel.ContentEx != null && MsgBoxModel.ContentEx.Count > 0)
				{
					txtContentEx.Visibility = Visibility.Visible;
					foreach (var item in MsgBoxModel.ContentEx)
					{
						Inline inline = null;
						if (string.IsNullOrEmpty(item.Url))
						{
							inline = new Run() { Text = item.Text };
						}
						else
						{
							var link = new Hyperlink() { DataContext = item };
							link.Inlines.Add(new Run() { Text = item.Text });
							link.PreviewMouseLeftButtonDown += Link_MouseLeftButtonDown;
							inline = link;
						}
						if (item.Color != null)
						{
							var color = GetColorBrush(item.Color);
							if (color != null)
							{
								inline.Foreground = color;
							}
						}
						if (item.MouseOverColor != null)
						{
							var color = GetColorBrush(item.MouseOverColor);
							if (color != null)
							{
								// Keeps the normal and hover brushes together so Line_MouseEnter
								// and Line_MouseLeave can swap between them.
								inline.Tag = new Brush[] { inline.Foreground, color };
								inline.MouseEnter += Line_MouseEnter;
								inline.MouseLeave += Line_MouseLeave;
							}
						}
						if (double.IsNaN(item.FontSize) == false)
						{
							inline.FontSize = item.FontSize;
						}
						this.txtContentEx.Inlines.Add(inline);
					}
				}
				if (string.IsNullOrEmpty(MsgBoxModel.Content))
				{
					txtContent.Visibility = Visibility.Collapsed;
				}
				this.Title = MsgBoxModel.Title ?? LanguageS.GetConstText("MsgBox.Title");
				if (BtnStyleMap == null)
				{
					BtnStyleMap = new Dictionary<MsgBoxButtonCategory, Style>();
					BtnStyleMap[MsgBoxButtonCategory.Normal] = BtnStyleMap[MsgBoxButtonCategory.Danger] = Application.Current.FindResource("BtnDefault") as Style;
					BtnStyleMap[MsgBoxButtonCategory.Highlight] = Application.Current.FindResource("ThemeBtnStyle") as Style;
					BtnStyleMap[MsgBoxButtonCategory.Cancel] = Application.Current.FindResource("GrayBtnStyle") as Style;
				}
				if (MsgBoxModel.Delay > TimeSpan.Zero)
				{
					//启动一个异步任务，倒计时后点击默认按钮退出
					//等待MsgBoxModel.Delay时间
					if (MsgBoxModel.Delay > TimeSpan.FromSeconds(2))
					{
						DelayIndex = 0;
						var timer = new System.Timers.Timer();
						timer.Elapsed += Timer_Elapsed;
						timer.Interval = 1000;
						AutoHandleType = true;
						timer.Start();
					}
					else
					{
						// Short delays just wait and then close the dialog with no countdown.
						// MsgBox_Closing then runs the default handler, since isMeClosed is still
						// false.
						await Task.Delay(MsgBoxModel.Delay);
						if (DialogResult != false)
						{
							DialogResult = false;
						}
					}
				}
				else if (MsgBoxModel.Delay < TimeSpan.Zero)
				{
					//初始让默认选项不可用，倒计时后激活它
					AutoHandleType = false;
					// Any negative delay is below two seconds, so this takes the timer branch.
					if (MsgBoxModel.Delay < TimeSpan.FromSeconds(2))
					{
						DelayIndex = 0;
						var timer = new System.Timers.Timer();
						timer.Elapsed += Timer_Elapsed;
						timer.Interval = 1000;
						timer.Start();
					}
					else
					{
						await Task.Delay(MsgBoxModel.Delay);
						if (DefaultButton != null && DefaultButton.IsEnabled == false)
						{
							DefaultButton.IsEnabled = true;
						}
					}
					// Negated before the buttons below are built, so the label and Timer_Elapsed
					// count positive seconds; the timer's first tick comes one second later.
					MsgBoxModel.Delay = -MsgBoxModel.Delay;
				}
				if (MsgBoxModel.HandlerList == null || MsgBoxModel.HandlerList.Count == 0)
				{
					// With no handlers, a single OK button that runs nothing is supplied.
					MsgBoxModel.HandlerList = new List<MsgHandler>() { new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), null) };
				}
				if (MsgBoxModel.HandlerList.Count > 1)
				{
					// When there are several buttons, a last button left as Normal is restyled as
					// Cancel.
					if (MsgBoxModel.HandlerList.Last().Category == MsgBoxButtonCategory.Normal)
					{
						MsgBoxModel.HandlerList.Last().Category = MsgBoxButtonCategory.Cancel;
					}
				}
				if (AutoHandleType.HasValue)
				{
					for (int i = 0; i < MsgBoxModel.HandlerList.Count; i++)
					{
						var handler = MsgBoxModel.HandlerList[i];

						//添加按钮
						var btn = new Button()
						{
							Content = handler.Title,
							ToolTip = handler.Tooltip,
							Tag = handler,
							Margin = new Thickness(5, 2, 5, 2),
							Style = BtnStyleMap[handler.Category],
							Padding = new Thickness(20, 5, 20, 5),
						};
						if (i == MsgBoxModel.DefaultHandler)
						{
							DefaultButtonTitle = handler.Title;
							// The label shows the remaining whole seconds, for example "OK[5]" for
							// a five-second delay.
							btn.Content = DefaultButtonTitle + "[" + ((int)MsgBoxModel.Delay.TotalSeconds).ToString() + "]";
							DefaultButton = btn;
							if (AutoHandleType.Value == false)
							{
								DefaultButton.IsEnabled = false;
							}
						}
						btn.Click += Button_Click;
						sp.Children.Add(btn);
					}
				}
				else
				{
					for (int i = 0; i < MsgBoxModel.HandlerList.Count; i++)
					{
						var handler = MsgBoxModel.HandlerList[i];

						//添加按钮
						var btn = new Button()
						{
							Content = handler.Title,
							ToolTip = handler.Tooltip,
							Margin = new Thickness(5, 2, 5, 2),
							Tag = handler,
							Style = BtnStyleMap[handler.Category],
							Padding = new Thickness(20, 5, 20, 5),
						};
						btn.Click += Button_Click;
						sp.Children.Add(btn);
					}
				}
			}
		}

		private void Line_MouseLeave(object sender, MouseEventArgs e)
		{
			(sender as Inline).Foreground = ((sender as Inline).Tag as Brush[])[0];
		}

		private void Line_MouseEnter(object sender, MouseEventArgs e)
		{
			(sender as Inline).Foreground = ((sender as Inline).Tag as Brush[])[1];
		}

		private void Link_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marks the click handled so the hyperlink does no handling of its own and the link is
			// opened only below.
			e.Handled = true;
			var link = sender as Hyperlink;
			var url = (link.DataContext as ContentExModel).Url;
			if (url.StartsWith("file:///"))
			{
				//打开目录并选选中
				ExplorerEx.OpenDir(url.Substring(8));
			}
			else if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				//打开url
				WebSiteStart.Start(url, ((link.Inlines.FirstInline) as Run).Text);
			}
			else
			{
				//打开url
				WebSiteStart.Start(ConstText.DefaultAliyunHost + url, ((link.Inlines.FirstInline) as Run).Text);
			}
		}

		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			DelayIndex++;
			// System.Timers.Timer fires on a worker thread, so the button is updated through the
			// UI dispatcher.
			this.Dispatcher.Invoke(() =>
			{
				// With a five-second delay the ticks show OK[4] down to OK[0]. On the fifth tick
				// the timer stops and the button is pressed, or it is enabled again with its plain
				// title.
				DefaultButton.Content = DefaultButtonTitle + "[" + ((int)(MsgBoxModel.Delay.TotalSeconds - DelayIndex)).ToString() + "]";
				if ((int)MsgBoxModel.Delay.TotalSeconds == DelayIndex)
				{
					(sender as System.Timers.Timer).Stop();
					if (AutoHandleType.Value)
					{
						Button_Click(DefaultButton, null);
					}
					else
					{
						DefaultButton.IsEnabled = true;
						DefaultButton.Content = DefaultButtonTitle;
					}
				}
			});
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Once a dialog result is set, further clicks do nothing; this also covers the
			// countdown firing after a manual choice.
			if (DialogResult != null)
			{
				return;
			}
			(sender as Button).IsEnabled = false;
			var handler = (sender as Button).Tag as MsgHandler;
			handler.Handler?.Invoke();
			// A handler with NotCloseWnd keeps the dialog open after it runs.
			if (!handler.NotCloseWnd)
			{
				isMeClosed = true;
				DialogResult = false;
			}
		}
	}
}
