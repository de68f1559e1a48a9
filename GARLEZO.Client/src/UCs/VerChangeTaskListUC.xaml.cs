/*
 * Lists version-change tasks in a grid. The button opens a modal commit window, and a confirmed
 * dialog adds a row built from the entered task name and versions, then rebinds the grid.
 */
using GARLEZO.Client.Common;
using GARLEZO.Client.Tools;
using GARLEZO.Client.Views.Wnds;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// VerChangeTaskListUC.xaml 的交互逻辑
    /// </summary>
    public partial class VerChangeTaskListUC : UserControl
    {

        /// <summary>
        /// Rows currently shown in the grid; stays null until the first confirmed commit.
        /// </summary>
        List<VersionExchangeTaskVM> ListVM;

        public VerChangeTaskListUC()
        {
            InitializeComponent();
            this.Loaded += VerChangeTaskListUC_Loaded;
        }

        private void VerChangeTaskListUC_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void VersionChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            VersionChangeCommitWnd wnd = new VersionChangeCommitWnd();
            wnd.Owner = Window.GetWindow(this);
            // A null dialog result counts as cancelled, so no row is added.
            if (wnd.ShowDialog().GetValueOrDefault())
            {

                // Copying into a new list and reassigning ItemsSource makes the grid show the
                // added row, since a plain List raises no change notifications.
                List<VersionExchangeTaskVM> vers = new List<VersionExchangeTaskVM>();
                if (ListVM != null)
                    vers.AddRange(ListVM);
                // The versions are passed to VersionFormat along with their two-decimal text, so
                // 1.5 is passed as "1.50".
                vers.Add(new VersionExchangeTaskVM()
                {
                    ShowId = "",
                    Name = wnd.TaskName,
                    Info = VersionChangeCommitWnd.VersionFormat(wnd.FromVersion,wnd.FromVersion.ToString("F2")) + "=>" + VersionChangeCommitWnd.VersionFormat(wnd.ToVersion, wnd.ToVersion.ToString("F2")),
                    Status = "假成功",
                    TimeSpan = "-",
                    CreateTime = "",
                    Gross = "-",
                });
                dvtMain.ItemsSource = ListVM = vers;
            }
        }
    }

}
