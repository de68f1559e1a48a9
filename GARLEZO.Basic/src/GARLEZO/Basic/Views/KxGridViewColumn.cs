/*
 * Extends a GridView column with width limits, an order state and a name. Every Width change is
 * clamped between MinWidth and MaxWidth. Setting OrderType to a non-zero value raises
 * OrderButtonClick with that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Views
{
	/// <summary>
	/// 扩展的列
	/// </summary>
	public class KxGridViewColumn : GridViewColumn
	{
		public static readonly DependencyProperty MinWidthProperty =
			DependencyProperty.Register("MinWidth", typeof(double), typeof(KxGridViewColumn), new PropertyMetadata(40.0));
		/// <summary>
		/// 列最小宽度
		/// </summary>
		public double MinWidth
		{
			get => (double)GetValue(MinWidthProperty);
			set => SetValue(MinWidthProperty, value);
		}
		public static readonly DependencyProperty MaxWidthProperty =
			DependencyProperty.Register("MaxWidth", typeof(double), typeof(KxGridViewColumn), new PropertyMetadata(double.NaN));
		/// <summary>
		/// 最大宽度
		/// </summary>
		public double MaxWidth
		{
			get => (double)GetValue(MaxWidthProperty);
			set => SetValue(MaxWidthProperty, value);
		}
		public static readonly DependencyProperty OrderTypeProperty =
			DependencyProperty.Register("OrderType", typeof(int?), typeof(KxGridViewColumn), new PropertyMetadata(null, OrderTypePropertyChanged));
		/// <summary>
		/// 排序类型
		/// </summary>
		public int? OrderType
		{
			get => (int?)GetValue(OrderTypeProperty);
			set => SetValue(OrderTypeProperty, value);
		}

		public static readonly DependencyProperty ColumnNameProperty =
			DependencyProperty.Register("ColumnName", typeof(string), typeof(KxGridViewColumn), new PropertyMetadata(null));
		/// <summary>
		/// 列名称
		/// </summary>
		public string ColumnName
		{
			get => (string)GetValue(ColumnNameProperty);
			set => SetValue(ColumnNameProperty, value);
		}

		/// <summary>
		/// 排序按钮状态变化事件
		/// </summary>
		public event EventHandler<int> OrderButtonClick;

		/// <summary>
		/// 排序类型发生变化时，激发排序发生事件
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OrderTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Null and 0 raise nothing, so clearing the order is silent. For example, changing
			// from 1 to -1 raises the event with -1.
			if (e.NewValue != null && (int)e.NewValue != 0)
			{
				(d as KxGridViewColumn).OrderButtonClick?.Invoke(d, (int)e.NewValue);
			}
		}
		/// <summary>
		/// 记录当前头的渲染对象
		/// </summary>
		public GridViewColumnHeader ObjectHeader { get; set; }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == WidthProperty)
			{
				// A NaN Width (automatic size) fails both comparisons and is left alone. With the
				// default MinWidth of 40, setting Width to 25 resets it to 40. That assignment
				// re-enters this method, which then finds the width in range and stops.
				if (!double.IsNaN(MinWidth) && Width < MinWidth)
				{
					Width = MinWidth;
				}
				// The maximum check is skipped while MaxWidth is NaN (the default) or below
				// MinWidth, so the minimum wins when the two limits conflict.
				if (!double.IsNaN(MaxWidth) && !(MaxWidth < MinWidth) && Width > MaxWidth)
				{
					Width = MaxWidth;
				}
			}
		}
	}
}
