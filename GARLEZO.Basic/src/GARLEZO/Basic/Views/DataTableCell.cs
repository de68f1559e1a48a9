/*
 * A Border cell that remembers its DataTableColumn and uses its own default style.
 */
using System.Windows.Controls;

namespace GARLEZO.Basic.Views
{
	public class DataTableCell : Border
	{
		public DataTableColumn Column { get; internal set; }

		public DataTableCell()
		{
			this.DefaultStyleKey = typeof(DataTableCell);
		}
	}
}
