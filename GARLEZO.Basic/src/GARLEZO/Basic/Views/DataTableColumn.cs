/*
 * Describes one column of a DataTableView: header content, width limits, cell template, key and
 * visibility. A visibility change asks the owning view to redo its layout. BuildColumnHeader turns
 * the column into a DataTableHeader, copies the column's settings onto it, and forwards header
 * clicks through Click.
 */
using System.Windows;
using System.Windows.Data;

namespace GARLEZO.Basic.Views
{
	[System.Windows.Markup.ContentProperty("Header")]
	public class DataTableColumn : DependencyObject
	{
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(object), typeof(DataTableColumn), new PropertyMetadata(null));
		public object Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}

		public BindingBase DisplayMemberBinding { get; set; }

		public static readonly DependencyProperty MaxWidthProperty =
			DependencyProperty.Register("MaxWidth", typeof(double), typeof(DataTableColumn), new PropertyMetadata(double.MaxValue));
		public double MaxWidth
		{
			get => (double)GetValue(MaxWidthProperty);
			set => SetValue(MaxWidthProperty, value);
		}
		public static readonly DependencyProperty MinWidthProperty =
			DependencyProperty.Register("MinWidth", typeof(double), typeof(DataTableColumn), new PropertyMetadata(2.0));
		public double MinWidth
		{
			get => (double)GetValue(MinWidthProperty);
			set => SetValue(MinWidthProperty, value);
		}

		/// <summary>
		/// Defaults to NaN, which is copied as is onto the header and leaves the header's width
		/// automatic.
		/// </summary>
		public static readonly DependencyProperty WidthProperty =
			DependencyProperty.Register("Width", typeof(double), typeof(DataTableColumn), new PropertyMetadata(double.NaN));
		public double Width
		{
			get => (double)GetValue(WidthProperty);
			set => SetValue(WidthProperty, value);
		}

		public static readonly DependencyProperty CellTemplateProperty =
			DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(DataTableColumn), new PropertyMetadata(null));
		public DataTemplate CellTemplate
		{
			get => (DataTemplate)GetValue(CellTemplateProperty);
			set => SetValue(CellTemplateProperty, value);
		}

		public static readonly DependencyProperty UKeyProperty =
			DependencyProperty.Register("UKey", typeof(string), typeof(DataTableColumn), new PropertyMetadata(null));
		public string UKey { 
			get => (string)GetValue(UKeyProperty);
			set => SetValue(UKeyProperty, value);
		}

		public static readonly DependencyProperty IsVisibilityProperty =
			DependencyProperty.Register("IsVisibility", typeof(bool), typeof(DataTableColumn), new PropertyMetadata(true, OnVisibleChanged));
		public bool IsVisibility
		{
			get => (bool)GetValue(IsVisibilityProperty);
			set => SetValue(IsVisibilityProperty, value);
		}
		/// <summary>
		/// Does nothing until Owner is set, so toggling visibility on a column not yet attached to
		/// a view triggers no layout.
		/// </summary>
		private static void OnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DataTableColumn col)
			{
				col.Owner?.ResetLayout();
			}
		}

		/// <summary>
		/// 重写头部生成事件
		/// </summary>
		public event DataTableColumnHeaderCreator HeaderBuild;
		public event RoutedEventHandler Click;

		internal DataTableHeader BuildColumnHeader()
		{
			// If several handlers are attached to HeaderBuild, only the last handler's header is
			// used. With no handler, a plain DataTableHeader is created.
			var header = this.HeaderBuild?.Invoke(this) ?? new DataTableHeader();
			// Widths and content are copied once here, so later changes to this column are not
			// carried to a header that is already built.
			header.Width = Width;
			header.MinWidth = MinWidth;
			header.MaxWidth = MaxWidth;
			header.Content = Header;
			header.Column = this;
			// Each built header gets its own subscription. Click is raised with the header as
			// sender, not the column.
			header.Click += Header_Click;
			return header;
		}

		private void Header_Click(object sender, RoutedEventArgs e)
		{
			Click?.Invoke(sender, e);
		}

		internal DataTableView Owner { get; set; }
	}
}
