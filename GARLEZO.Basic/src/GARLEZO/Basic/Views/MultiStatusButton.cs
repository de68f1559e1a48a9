/*
 * A button that changes status in two steps. A click raises WantChangeStatus unless a change is
 * already pending. The handler then calls GotoStatus to record the target and set StatusChanging,
 * and later calls ChangeComplete to apply the target to Status.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Views
{
	/// <summary>
	/// 具有多种状态的控制
	/// </summary>
	/// <typeparam name="TEnumStatus"></typeparam>
	public class MultiStatusButton<TEnumStatus> : Button
	{

		public static readonly DependencyProperty StatusChangingProperty =
			DependencyProperty.Register("StatusChanging", typeof(bool), typeof(MultiStatusButton<TEnumStatus>), new PropertyMetadata(false));
		public bool StatusChanging
		{
			get => (bool)GetValue(StatusChangingProperty);
			set => SetValue(StatusChangingProperty, value);
		}
		private TEnumStatus WantGotoStatus;
		public static readonly DependencyProperty StatusProperty =
			DependencyProperty.Register("Status", typeof(TEnumStatus), typeof(MultiStatusButton<TEnumStatus>), 
				new PropertyMetadata(default(TEnumStatus), ChangedCallback));
		
		/// <summary>
		/// Any change to Status, including one set directly, clears the pending flag.
		/// </summary>
		private static void ChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MultiStatusButton<TEnumStatus>)d).StatusChanging = false;
		}

		/// <summary>
		/// 按钮状态
		/// </summary>
		public TEnumStatus Status
		{
			get => (TEnumStatus)GetValue(StatusProperty);
			set => SetValue(StatusProperty, value);
		}
		public event EventHandler WantChangeStatus;

		public MultiStatusButton()
		{
			this.Click += MultiStatusButton_Click;
		}

		private void MultiStatusButton_Click(object sender, RoutedEventArgs e)
		{
			if (!StatusChanging)
			{
				WantChangeStatus?.Invoke(this,EventArgs.Empty );
			}
		}

		/// <summary>
		/// 状态切换中...
		/// </summary>
		/// <param name="newStatus"></param>
		public void GotoStatus(TEnumStatus newStatus)
		{
			// Compared with the last requested status, which starts as the default value. A
			// request equal to it is ignored, including a request for the default before any other
			// request.
			if (WantGotoStatus.Equals(newStatus)) return;
			WantGotoStatus = newStatus;
			StatusChanging = true;
		}

		/// <summary>
		/// 状态切换完成
		/// </summary>
		public void ChangeComplete()
		{
			// Cleared here because the Status callback runs only when the value actually differs.
			StatusChanging = false;
			Status = WantGotoStatus;
		}

	}
}
