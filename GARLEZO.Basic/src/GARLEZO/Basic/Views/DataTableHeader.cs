/*
 * A clickable column header built by DataTableColumn.BuildColumnHeader, which sets Column to the
 * source column. LastPart defaults to false, and nothing in this class acts on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GARLEZO.Basic.Views
{
	public class DataTableHeader : ButtonBase
	{
		public DataTableColumn Column { get; internal set; }

		public DataTableHeader()
		{
			this.DefaultStyleKey = typeof(DataTableHeader);
		}

		public static readonly DependencyProperty LastPartProperty =
			DependencyProperty.Register("LastPart", typeof(bool), typeof(DataTableHeader), new PropertyMetadata(false));
		public bool LastPart
		{
			get => (bool)GetValue(LastPartProperty);
			set => SetValue(LastPartProperty, value);
		}
	}
}
