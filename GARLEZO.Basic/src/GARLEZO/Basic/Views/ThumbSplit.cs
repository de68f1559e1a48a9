/*
 * A drag thumb with its own style that carries an associated column.
 */
using System.Windows.Controls.Primitives;

namespace GARLEZO.Basic.Views
{
	public class ThumbSplit : Thumb
	{
		public DataTableColumn Column { get; set; }

		public ThumbSplit()
		{
			this.DefaultStyleKey = typeof(ThumbSplit);
		}
	}
}
