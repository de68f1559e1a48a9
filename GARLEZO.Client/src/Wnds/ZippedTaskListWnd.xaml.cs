/*
 * Lists zip tasks reported by CreateTaskService and lets the user stop one. Progress reports are
 * matched to rows by GUID on the UI thread. An unknown GUID adds a row, a completed report removes
 * it, and other reports update its progress. The service's stop event also removes the row.
 * Stopping works in two steps: the button only flags the row, and the next report for that GUID
 * has IsStoped set on its event args. Update positions the left or right element against the
 * hosting Popup's target.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
	/// <summary>
	/// ZippedTaskListWnd.xaml 的交互逻辑
	/// </summary>
	public partial class ZippedTaskListWnd : UserControl
	{
		ObservableCollection<ZipTaskVM> ListVM = new ObservableCollection<ZipTaskVM>();
		/// <summary>
		/// Raised for each newly added task, but only while the main window is visible and active.
		/// </summary>
		public static event EventHandler FirstZipped;

		public ZippedTaskListWnd()
		{
			InitializeComponent();
			CreateTaskService.TaskZippedProcessChanged += TaskZippedProcessChanged;
			CreateTaskService.StopCreateTask += TaskStopCreated;
			this.Loaded += ZippedTaskListWnd_Loaded;
		}

		private void TaskStopCreated(object sender, string e)
		{
			this.Dispatcher.Invoke(() =>
			{
				foreach (var task in ListVM)
				{
					if (task.GUID == e)
					{
						ListVM.Remove(task);
						break;
					}
				}
			});
		}

		private void TaskZippedProcessChanged(object sender, ZipEventArgsBasic e)
		{
			this.Dispatcher.Invoke(() =>
			{
				bool has = false;
				foreach (var task in ListVM)
				{
					if (task.GUID == e.GUID)
					{
						if (task.IsStoped)
						{
							// Hands the stop back to the raiser through the event args and leaves
							// the row untouched.
							e.IsStoped = true;
							return;
						}
						has = true;
						if (e.Completed)
						{
							ListVM.Remove(task);
						}
						else
						{
							task.Process = e.ProcessValue;
						}
						break;
					}
				}
				if (!has)
				{
					// A task whose first report is already complete is added with progress 0.
					ListVM.Add(new ZipTaskVM { GUID = e.GUID, TaskName = e.TaskName, Process = e.Completed ? 0 : e.ProcessValue });
					if (Application.Current.MainWindow.IsVisible && Application.Current.MainWindow.IsActive)
					{
						FirstZipped?.Invoke(this, EventArgs.Empty);
					}
				}
			});
		}

		private void ZippedTaskListWnd_Loaded(object sender, RoutedEventArgs e)
		{
			mainList.ItemsSource = ListVM;
		}

		private void StopZiped_Click(object sender, RoutedEventArgs e)
		{
			(((sender as Button).DataContext) as ZipTaskVM).IsStoped = true;
		}

		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

		}

		internal async void Update()
		{
			await Task.Delay(100);//等待相关视图计算完毕
			try
			{
				if (!this.IsLoaded)
					return;
				// Assumes the Popup host; any failure here, another host included, is logged
				// rather than thrown.
				var placementTarget = (this.Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget;//Popup
				if (placementTarget is FrameworkElement && (!(placementTarget as FrameworkElement).IsLoaded))
				{
					return;
				}

				if (!SystemParameters.MenuDropAlignment)
				{
					Point p = new Point(0, 0);
					Point pp = placementTarget.PointToScreen(p);
					Point pt = this.PointToScreen(p);
					if (pp.X > pt.X)
					{
						// Aligns the left element with the target's left edge. For example, a
						// target at screen x 300 and this control at 250 give a left margin of 60;
						// a target at or left of the control gets 10.
						left.Margin = new Thickness(pp.X - pt.X + 10, 0, 10, 0);
					}
					else
					{
						left.Margin = new Thickness(10, 0, 10, 0);
					}
					left.Visibility = Visibility.Visible;
					right.Visibility = Visibility.Collapsed;
				}
				else
				{//右
					Point pt = placementTarget.PointToScreen(new Point((placementTarget as FrameworkElement).ActualWidth, 0));
					Point p = this.PointToScreen(new Point(this.ActualWidth, 0));
					if (pt.X < p.X)
					{
						// Mirrors the left case on right edges without the extra 10. For example,
						// a target right edge at 480 and this control's at 520 give a right margin
						// of 40.
						right.Margin = new Thickness(10, 0, p.X - pt.X, 0);
					}
					else
					{
						right.Margin = new Thickness(10, 0, 10, 0);
					}
					right.Visibility = Visibility.Visible;
					left.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				Logger.Error.Log(ex.ToString());
			}
		}
	}

	class ZipTaskVM : VmBase
	{
		private double process;
		private bool isStoped;

		public string TaskName { get; set; }
		public string GUID { get; set; }
		public double Process { get { return process; } set { Set(ref process, value, "Process"); } }
		/// <summary>
		/// 是否取消
		/// </summary>
		public bool IsStoped { get { return isStoped; } set { Set(ref isStoped, value, "IsStoped"); } }
	}
}
