/*
 * Dialog listing warning and error items, sorted the same way as the must-repair list. Items whose
 * Type is not 3 are preselected on load. Only Type 3 items are toggled by the buttons, and
 * btnChanged stays enabled while any of them is selected. Either action button sets DialogResult
 * true, with SelectedValues holding the chosen Type 3 codes or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// WarningRepairedDlg.xaml 的交互逻辑
    /// </summary>
    public partial class WarningRepairedDlg : Window
    {
        /// <summary>
        /// Null until one of the action buttons is clicked.
        /// </summary>
        public List<string> SelectedValues { get; set; }
        public List<WarnningRepairedVM> ListVM { get; set; } = new List<WarnningRepairedVM>();
        public WarningRepairedDlg()
        {
            InitializeComponent();
            this.Loaded += WarningRepairedDlg_Loaded;
        }

        private void WarningRepairedDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // First character descending, then numeric suffix ascending; for example E10, W1, E2
            // becomes W1, E2, E10.
            ListVM.Sort((l, r) =>
            {
                int t = l.Code[0].CompareTo(r.Code[0]);
                if (t == 0)
                {
                    t = -(int.Parse(l.Code.Substring(1)).CompareTo(int.Parse(r.Code.Substring(1))));
                }
                return -t;
            });
            WarnningRepairedVM lastCategoryItem = null;
            foreach(var item in ListVM)
            {
                if (item.Type != 3)
                {
                    item.IsSelected = true;
                }

                if (lastCategoryItem != null && lastCategoryItem.Type != item.Type)
                {
                    lastCategoryItem.LastItem = true;
                    break;
                }
            }

            // ListVM must not be empty here, because Last throws on an empty list.
            ListVM.Last().LastItem = true;


            lst.ItemsSource = ListVM;
        }
        
        private void CheckSelected_Click(object sender, RoutedEventArgs e)
        {
            int selectedCount = ListVM.Where(m => m.Type == 3 && m.IsSelected).Count();
            btnChanged.IsEnabled = selectedCount > 0;
        }

        private void ToChangedBtn_Click(object sender, RoutedEventArgs e)
        {
            SelectedValues = new List<string>();
            foreach (var v in ListVM)
            {
                if(v.Type == 3 && v.IsSelected)
                {
                    SelectedValues.Add(v.Code);
                }
            }

            this.DialogResult = true;
        }

        private void GotoContinueBtn_Click(object sender, RoutedEventArgs e)
        {
            // An empty list with a true result lets the caller continue without changing any item.
            SelectedValues = new List<string>();
            this.DialogResult = true;
        }

        private void AllCheckedBtn_Click(object sender, RoutedEventArgs e)
        {
            // 是否是全部选择状态
            int selectedCount = ListVM.Where(m => m.IsSelected).Count();
            bool allChecked = true;
            // The count covers all items, including the preselected non-3 ones. With 2 errors and
            // 3 warnings all checked, 5 equals 5 and the warnings are cleared. With only the
            // errors checked, 2 differs from 5 and all warnings are checked.
            if(selectedCount == ListVM.Count)
            {
                allChecked = false;
            }

            foreach(var v in ListVM)
            {
                if (v.Type == 3)
                {
                    v.IsSelected = allChecked;
                }
            }

            selectedCount = ListVM.Where(m => m.Type == 3 && m.IsSelected).Count();
            btnChanged.IsEnabled = selectedCount > 0;
        }
    }

    /// <summary>
    /// Row model for the dialog; IsSelected comes from the base class.
    /// </summary>
    public class WarnningRepairedVM: GARLEZO.Basic.ViewModels.CanSelectedVM
    {
        public string Code { get; set; } //代码
        public int Type { get; set; } // 1： 重要 2 错误， 3警告
        public string Text { get; set; } //阐述
        public bool LastItem { get; set; } // 最后一项,警告和错误之显示
        public List<string> ValueList { get; set; }
        public string VType { get; set; }
       
    }
}
