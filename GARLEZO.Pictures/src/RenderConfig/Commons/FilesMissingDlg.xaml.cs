/*
 * Lists the missing file paths passed in through MissFiles, which must be set before the window
 * loads, and lets the user filter them by extension or export them. On load, ExplainFilename
 * splits each path into folder, short name and extension and stores the result in ListAll. The
 * distinct lowercased extensions fill the combo box after an all-types entry. Only ten rows show
 * until the show-all button collapses, and after that the filter handler lists every match. The
 * export button writes every entry to a UTF-8 CSV, whatever the current filter.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.RenderConfig.Commons.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.RenderConfig.Commons
{
	/// <summary>
	/// FilesMissingDlg.xaml 的交互逻辑
	/// </summary>
	public partial class FilesMissingDlg : Window
	{
		/// <summary>
		/// Parsed entries for all missing files; filtering and export both read from here rather
		/// than from the bound list.
		/// </summary>
		List<MissFileModel> ListAll = new List<MissFileModel>();
		public FilesMissingDlg()
		{
			InitializeComponent();
			this.Loaded += FilesMissingDlg_Loaded;
		}

		class FileClass
		{
			public string Ext { get; set; }
			public string ShortName { get; set; }
			public string FolderPath { get; set; }
		}

		/// <summary>
		/// Splits at the last slash or backslash and takes the extension only from a dot after it.
		/// For "C:\a.b\file" the separator is at 6 and the dot at 4, so Ext keeps its default;
		/// "C:\x\pic.PNG" gives Ext "PNG". With no separator the whole name is the short name and
		/// the folder is empty.
		/// </summary>
		FileClass ExplainFilename(string filename)
		{
			FileClass result = new FileClass { Ext = "未知" };
			try
			{
				int separatorIndex = filename.LastIndexOfAny(new char[] { '\\', '/' });

				if (separatorIndex != -1)
				{
					result.FolderPath = filename.Substring(0, separatorIndex);
					result.ShortName = filename.Substring(separatorIndex + 1);
				}
				else
				{
					result.ShortName = filename;
					result.FolderPath = "";
				}

				int dotIndex = filename.LastIndexOf('.');
				if (dotIndex != -1 && dotIndex > separatorIndex)
				{
					result.Ext = filename.Substring(dotIndex + 1);
				}
			}
			catch (Exception)
			{
				result.ShortName = result.Ext = result.FolderPath = filename;
				MessageBox.Show("无效特殊文件名：\n" + filename);
			}
			return result;
		}

		private void FilesMissingDlg_Loaded(object sender, RoutedEventArgs e)
		{
			HashSet<string> extensions = new HashSet<string> { "全部类型" };

			foreach (var file in MissFiles)
			{
				var fileInfo = ExplainFilename(file);

				// Extensions are stored lowercased but matched case-insensitively by the filter,
				// so "PNG" and "png" files share one entry.
				if (!extensions.Contains(fileInfo.Ext.ToLower()))
				{
					extensions.Add(fileInfo.Ext.ToLower());
				}

				ListAll.Add(new MissFileModel
				{
					ExtName = fileInfo.Ext,
					ShortName = fileInfo.ShortName,
					Folder = fileInfo.FolderPath
				});
			}
			comExtTypes.ItemsSource = extensions.ToArray();

			comExtTypes.SelectedIndex = 0;
			// Subscribed only after the initial selection, so setting index 0 does not run the
			// filter.
			comExtTypes.SelectionChanged += ComExtTypes_SelectionChanged;

			lablefilecount.Content = ListAll.Count;
			lst.ItemsSource = ListAll.Take(10);
			if (ListAll.Count <= 10)
			{
				btnShowAll.Visibility = Visibility.Collapsed;
			}
		}

		private void ComExtTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			List<MissFileModel> list = new List<MissFileModel>();

			string ext = comExtTypes.SelectedItem as string;
			// Index 0 is the all-types label seeded first in the load handler, so selecting it
			// means no filter.
			if (comExtTypes.SelectedIndex == 0)
			{
				ext = null;
			}
			list.Clear();

			// While the show-all button is visible, at most ten matches are listed; once it is
			// clicked there is no cap.
			int toshowcount = int.MaxValue;
			if (btnShowAll.Visibility == Visibility.Visible)
			{
				toshowcount = 10;
			}

			foreach (var item in ListAll)
			{
				if (ext == null || string.Equals(item.ExtName, ext, StringComparison.OrdinalIgnoreCase))
				{
					list.Add(item);
					if (toshowcount == list.Count)
						break;
				}
			}

			lst.ItemsSource = list;
		}

		public List<string> MissFiles
		{
			get; set;
		}

		private void btnShowAll_Click(object sender, RoutedEventArgs e)
		{
			btnShowAll.Visibility = Visibility.Collapsed;
			// The handler ignores its arguments, so nulls are passed to rerun the current filter
			// without the ten-row limit.
			ComExtTypes_SelectionChanged(null, null);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sd = new SaveFileDialog();
			sd.Title = "导出文件丢失";
			sd.Filter = "表格|*.csv";
			if (sd.ShowDialog() == true)
			{
				try
				{
					using (StreamWriter sw = new StreamWriter(sd.FileName, false, Encoding.UTF8))
					{
						sw.WriteLine("文件名,扩展名,文件位置");

						foreach (var item in ListAll)
						{
							sw.WriteLine(item.ShortName + "," + item.ExtName + "," + item.Folder);
						}
					}
					MsgBoxEx.ShowMsg(this, "导出成功");
				}
				catch (Exception ex)
				{
					MsgBoxEx.ShowMsg(this, ex.Message);
				}
			}
		}
	}

	public class MissFileModel
	{
		public string ShortName { get; set; }
		public string ExtName { get; set; }
		public string Folder { get; set; }
	}
}
