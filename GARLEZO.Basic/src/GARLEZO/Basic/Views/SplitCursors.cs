/*
 * Lazily loads two cursors from named manifest resource streams. Each cursor is created on the
 * first access of its property, and the cached instance is returned afterwards.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace GARLEZO.Basic.Views
{
	/// <summary>
	/// 分隔符 光标
	/// </summary>
	public static class SplitCursors
	{
		private static Cursor _split;

		public static Cursor SplitCursor => BuildCursor("split.cur", ref _split);

		private static Cursor _splitopen;

		public static Cursor SplitOpenCursor => BuildCursor("splitopen.cur", ref _splitopen);

		private static Cursor BuildCursor(string cur, ref Cursor cursor)
		{
			if (cursor == null)
			{
				cursor = new Cursor(typeof(FrameworkElement).Assembly.GetManifestResourceStream(cur));
			}
			return cursor;
		}
	}
}
