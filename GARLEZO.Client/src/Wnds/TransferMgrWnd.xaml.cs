/*
 * Lists the transfer records that are stored as JSON files under the app's local transfer folder,
 * and lets the user filter, select and delete them. RefreshList rebuilds everything from disk: it
 * loads every record into AllListVM, then narrows it by category and owner into ListVM, which is
 * the list bound to lstTransfer. The checkbox handlers keep the "select all" box and the
 * bulk-delete button in step with item selection on ListVM. Each delete removes record files and
 * then calls RefreshList again.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using GARLEZO.Basic.Models.ShowMsg;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// TransferMgrWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TransferMgrWnd : Window
    {
        /// <summary>
        /// Currently displayed, filtered records; selection and bulk delete act only on these.
        /// </summary>
        private List<TransferItemVM> ListVM = new List<TransferItemVM>();
        /// <summary>
        /// Every record loaded by the last RefreshList, before any filtering.
        /// </summary>
        private List<TransferItemVM> AllListVM;

        public TransferMgrWnd()
        {
            InitializeComponent();
            // The selection handlers are attached only after the first RefreshList, so setting
            // comUserList.SelectedIndex during that first load does not start another refresh
            // through them.
            Loaded += delegate
            {
                RefreshList();
                btnBDel.Click += onBtnBDelClick;
                comUserList.SelectionChanged += delegate { RefreshList(); };
                comCate.SelectionChanged += delegate { RefreshList(); };
            };
        }

        private void RefreshList()
        {
            AllListVM = new List<TransferItemVM>();
            var dir = Path.Combine(Application.Current.GetApp().LocalAppData, GARLEZO.Renders.Services.App.ConstText.Folder_TransferDirName);
            var ownernames = new List<string>();
            if (!Directory.Exists(dir))
            {
                lstTransfer.ItemsSource = AllListVM;
                return;
            }
            // Files are read recursively; a file that is empty, deserializes to null or throws
            // anywhere in the loop body is skipped.
            foreach (var filename in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
            {
                try
                {
                    var content = File.ReadAllText(filename);
                    if (string.IsNullOrWhiteSpace(content))
                        continue;
                    var config = JsonConvert.DeserializeObject<TransferConfig>(content);
                    if (config == null)
                        continue;
                    var cate = 0;
                    var ownername = string.Empty;
                    try
                    {
                        // The owner is the first folder below dir, or the file name if the file
                        // sits directly in dir: "alice\t1.json" gives "alice", and "t1.json" gives
                        // "t1".
                        var relativePath = filename.Substring(dir.Length + 1);
                        var index = relativePath.IndexOf("\\");
                        if (index > 0)
                        {
                            ownername = relativePath.Substring(0, index);
                        }
                        else
                        {
                            ownername = relativePath.Replace(".json", "");
                        }
                    }
                    catch
                    {
                        ownername = Path.GetFileNameWithoutExtension(filename);
                    }

                    if (!ownernames.Contains(ownername))
                    {
                        ownernames.Add(ownername);
                    }

                    string cateText = "";
                    // Cate is numbered 1 to 3 so it can be compared directly with
                    // comCate.SelectedIndex; a type not listed stays 0 with empty text.
                    switch (config.Cate)
                    {
                        case TransferType.上传:
                            cate = 1;
                            cateText = "上传";
                            break;
                        case TransferType.下载:
                            cate = 2;
                            cateText = "下载";
                            break;
                        case TransferType.下载文件包:
                            cate = 3;
                            cateText = "下载包";
                            break;
                    }
                    AllListVM.Add(new TransferItemVM()
                    {
                        Filename = config.Filename,
                        ConfigFile = filename,
                        CreateTime = config.CreateTime,
                        TaskName = config.TaskName,
                        Cate = cate,
                        CateText = cateText,
                        OwnerName = ownername,
                        Filesize = config.FileSize.ToShowSizeText(),
                        ShowIdList = config.ShowIdList ?? new List<string>() { "-" }
                    });
                }
                catch (Exception)
                {
                }
            }

            var selindex = comUserList.SelectedIndex;
            // The owner filter is shown only when there are at least two owners. "全部" at index 0
            // means no owner filter, and an earlier selection is kept if it is still in range.
            if (ownernames.Count <= 1)
            {
                comUserList.Visibility = Visibility.Collapsed;
            }
            else
            {
                comUserList.Visibility = Visibility.Visible;
                ownernames.Insert(0, "全部");
                comUserList.ItemsSource = ownernames;
                if (selindex == -1 || selindex >= ownernames.Count)
                {
                    selindex = 0;
                }
                comUserList.SelectedIndex = selindex;
            }

            // Index 0 of comCate shows all categories; any other index is matched against Cate.
            if (comCate.SelectedIndex == 0)
            {
                ListVM = AllListVM;
            }
            else
            {
                ListVM = new List<TransferItemVM>();
                foreach (var item in AllListVM)
                {
                    if (item.Cate == comCate.SelectedIndex)
                    {
                        ListVM.Add(item);
                    }
                }
            }

            // With a real owner selected, ownernames[selindex] works because index 0 is the
            // inserted "全部" entry.
            if (selindex != 0 && ownernames.Count > 1)
            {
                var vms = new List<TransferItemVM>();
                foreach (var item in ListVM)
                {
                    if (item.OwnerName == ownernames[selindex])
                    {
                        vms.Add(item);
                    }
                }

                ListVM = vms;
            }


            lstTransfer.ItemsSource = ListVM;
        }

        /// <summary>
        /// Set while chkItem_Checked updates chkAll, so that the chkAll handlers do not push that
        /// state back onto every item.
        /// </summary>
        private bool changall = false;
        private void chkItem_Checked(object sender, RoutedEventArgs e)
        {
            var cnt = ListVM.Where(m => m.IsSelected).Count();
            changall = true;
            // The all-box becomes true when every visible item is selected, false when none are,
            // and null (indeterminate) for a mix.
            if (cnt == ListVM.Count)
            {
                chkAll.IsChecked = true;
            }
            else if (cnt == 0)
            {
                chkAll.IsChecked = false;
            }
            else
            {
                chkAll.IsChecked = null;
            }
            changall = false;
            this.UpdateMCheckStatus();
        }
        private void chkAll_Checked(object sender, RoutedEventArgs e)
        {
            if (changall)
                return;
            foreach (var item in ListVM)
            {
                item.IsSelected = true;
            }
            this.UpdateMCheckStatus();
        }

        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (changall)
                return;
            foreach (var item in ListVM)
            {
                item.IsSelected = false;
            }
            this.UpdateMCheckStatus();
        }

        private void UpdateMCheckStatus()
        {
            // The bulk-delete button stays visible for both true and indeterminate, meaning
            // whenever at least one item is selected.
            btnBDel.Visibility = chkAll.IsChecked == false ? Visibility.Collapsed : Visibility.Visible;
        }


        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // The row button's DataContext is its TransferItemVM; only that record's JSON file is
            // deleted, after confirmation.
            var vm = (sender as Button).DataContext as TransferItemVM;
            if (vm != null)
            {
                MsgBoxEx.ShowMsg(this, "确认删除任务：" + vm.TaskName + "？", "提示", new List<MsgHandler>()
                {
                    new MsgHandler("删除",()=>{
                        File.Delete(vm.ConfigFile);
                        RefreshList();
                    }),
                    new MsgHandler("取消")
                });
            }
        }

        void onBtnBDelClick(object sender, RoutedEventArgs e)
        {

            MsgBoxEx.ShowMsg(this, "确认删除选中任务？", "提示", new List<MsgHandler>()
                {
                    new MsgHandler("删除",()=>{
                        // Only selected items in the filtered ListVM are deleted, not hidden ones
                        // in AllListVM.
                        foreach (var vm in ListVM.Where(m => m.IsSelected))
                        {
                            File.Delete(vm.ConfigFile);
                        }
                        RefreshList();
                    }),
                    new MsgHandler("取消")
                });
        }
    }

    /// <summary>
    /// Row model for one transfer record. Cate (0 to 3) lines up with comCate indices, and Filesize
    /// is already formatted text.
    /// </summary>
    public class TransferItemVM : CanSelectedVM
    {
        public string ShowIdFirst
        {
            get
            {
                // RefreshList swaps a null list for a single "-", so First has an element for
                // records without ids.
                return ShowIdList.First();
            }
        }
        public List<string> ShowIdList { get; set; }
        public bool HasOtherId
        {
            get
            {
                // True when there are ids beyond the first; OtherIdText then lists all of them,
                // one per line.
                return ShowIdList.Count > 1;
            }
        }
        public string OtherIdText
        {
            get
            {
                return string.Join("\n", ShowIdList);
            }
        }
        public string TaskName { get; set; }
        public string CateText { get; set; }
        public int Cate { get; set; }
        public string Filename { get; set; }
        public string ConfigFile { get; set; }
        public string Filesize { get; set; }
        public string CreateTime { get; set; }
        public string OwnerName { get; set; }
    }
}
