/*
 * Camera picker: lstCams shows every camera in AllCamList, and SelectedCamList holds the ticked
 * ones, with each camera's IsSelected set alongside. A three-state "select all" box follows the
 * ticked count. Editing is handed to the owner through CamDoModify, after which the gross column
 * is recalculated from each camera's own resolution, or from MainWidth/MainHeight, when
 * AutoCalcGross is on. InitCamList fills both lists and attaches the select-all handler, so it
 * must run before that box does anything.
 */
using GARLEZO.Basic.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.RenderConfig.Commons
{
    /// <summary>
    /// CamManagerUC.xaml 的交互逻辑
    /// </summary>
    public partial class CamManagerUC : UserControl
    {
        /// <summary>
        /// AllCamList holds every camera and is what the list shows.
        /// SelectedCamList is the ticked subset.
        /// </summary>
        public int MaxSelectedCount { get; set; }
        /// <summary>
        /// Mirrors SelectedCamList.Count. It is reset in the CollectionChanged handler and in
        /// RefreshCheckBoxStatus, so the increment in InitCamList is overwritten on each Add.
        /// </summary>
        public int SelectedCamCount { get; private set; } = 0;
        ObservableCollection<CamVM> SelectedCamList;
        ObservableCollection<CamVM> AllCamList;
        /// <summary>
        /// SelecteChanged fires on every change to SelectedCamList, with the collection as sender.
        /// SelectionChanged carries the name of the highlighted row and is unrelated to ticking.
        /// </summary>
        public event EventHandler SelecteChanged;
        public event EventHandler<string> SelectionChanged;
        /// <summary>
        /// MainWidth and MainHeight give the default resolution for cameras without their own; they
        /// are used in RecalcGross and in both reset handlers.
        /// </summary>
        public int MainWidth { get; set; }
        public int MainHeight { get; set; }
        public bool AutoCalcGross { get; set; }
        public GrossCalcerShared.RenderCate RenderCate { get; set; }
        public CamManagerUC()
        {
            if (Services.CommonFunctions.IsKxPictureApp)
            {
                this.Resources = new ResourceDictionary() { Source = new Uri("/Themes/RenderConfigStyles.xaml", UriKind.RelativeOrAbsolute) };
            }
            InitializeComponent();

            this.lstCams.ItemsSource = AllCamList = new ObservableCollection<CamVM>();
            SelectedCamList = new ObservableCollection<CamVM>();
            SelectedCamList.CollectionChanged += SelectedCamList_CollectionChanged;
            // Assigned with = rather than +=, so it replaces whatever handler was stored there
            // before.
            Themes.RenderConfigStyles.DoubleClick = LstCamsDoubleClick;
        }
        /// <summary>
        /// Does nothing unless AutoCalcGross is set. The resolution is truncated to int, so a width
        /// of 1920.7 counts as 1920.
        /// </summary>
        public void RecalcGross()
        {
            if (AutoCalcGross)
            {
                foreach (var cam in AllCamList)
                {
                    int w, h;
                    if (cam.IsChangedResolution)
                    {
                        w = (int)cam.Resolution.Width;
                        h = (int)cam.Resolution.Height;
                    }
                    else
                    {
                        w = MainWidth;
                        h = MainHeight;
                    }
                    cam.Gross = GrossCalcerShared.GrossCalcer.CalcGross(w, h, RenderCate);
                }
            }
        }

        /// <summary>
        /// RecalcGross runs after the handlers return, so changes a CamDoModify handler makes
        /// synchronously show up in the gross values.
        /// </summary>
        private void LstCamsDoubleClick(System.Windows.Controls.ListView listview, System.Windows.Controls.ListViewItem listViewItem)
        {
            CamDoModify?.Invoke(this, new List<CamVM> { listViewItem.DataContext as CamVM });
            RecalcGross();
        }

        private void SelectedCamList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SelectedCamCount = SelectedCamList.Count;
            SelecteChanged?.Invoke(sender, EventArgs.Empty);
        }

        public IReadOnlyList<CamVM> GetSelectedCamList()
        {
            // Returns the live collection rather than a copy, so later ticks show up in it.
            return SelectedCamList;
        }
        public void InitCamList(Dictionary<string, CamVM> allCamList, List<string> defaultSelected)
        {
            // Removing before adding keeps exactly one subscription when InitCamList is called
            // more than once.
            ckAllSelected.Click -= CkAllSelected_Click;
            ckAllSelected.Click += CkAllSelected_Click;
            AllCamList.Clear();
            SelectedCamList.Clear();
            CamVM firstSelectedItem = null;
            foreach (var kv in allCamList)
            {
                // Matching uses the dictionary key, not CamVM.Key. Cameras selected here are added
                // directly, skipping AddCam's name check.
                if (defaultSelected.Contains(kv.Key))
                {
                    SelectedCamCount++;
                    SelectedCamList.Add(kv.Value);
                    kv.Value.IsSelected = true;
                    if (firstSelectedItem == null)
                        firstSelectedItem = kv.Value;
                }
                AllCamList.Add(kv.Value);
            }

            RefreshAllCamList();

            // For example, 2 of 5 selected leaves the box indeterminate (null), 0 clears it, and 5
            // of 5 ticks it.
            if (SelectedCamCount == 0)
                ckAllSelected.IsChecked = false;
            else if (SelectedCamCount == AllCamList.Count)
                ckAllSelected.IsChecked = true;
            else
                ckAllSelected.IsChecked = null;

            if (firstSelectedItem != null)
                this.lstCams.ScrollIntoView(firstSelectedItem);
            RecalcGross();

        }

        /// <summary>
        /// Selecting all works only when AllCamList.Count &lt;= MaxSelectedCount. Unlike
        /// btnAllUsed_Click, a limit of 0 is not read as "no limit" here. Over the limit, nothing
        /// changes and no message is shown, and RefreshCheckBoxStatus then sets the box back to
        /// match the real count.
        /// </summary>
        private void CkAllSelected_Click(object sender, RoutedEventArgs e)
        {
            if (ckAllSelected.IsChecked == true)
            {
                if (AllCamList.Count <= this.MaxSelectedCount)
                {
                    SelectedCamList.Clear();
                    foreach (var cam in AllCamList)
                    {
                        // A camera with an illegal name shows a message and stays out of the list.
                        if (AddCam(cam))
                            cam.IsSelected = true;
                    }
                }
            }
            else
            {
                SelectedCamList.Clear();
                foreach (var cam in AllCamList)
                {
                    cam.IsSelected = false;
                }
            }
            RefreshCheckBoxStatus();
        }
        private void RefreshAllCamList()
        {
            this.lstCams.ItemsSource = AllCamList;
        }
        /// <summary>
        /// A MaxSelectedCount of 0 means no limit. The check adds the already-ticked count to the
        /// full list size: with a limit of 10 and 6 cameras, 5 of them ticked, 5 + 6 = 11 &gt; 10,
        /// so the limit message is shown.
        /// </summary>
        private void btnAllUsed_Click(object sender, RoutedEventArgs e)
        {
            if (this.MaxSelectedCount != 0 && SelectedCamList.Count + AllCamList.Count > this.MaxSelectedCount)
            {
                ShowSelectedCamCountMax();
            }
            else
            {
                foreach (var cam in AllCamList)
                {
                    if (!SelectedCamList.Contains(cam) && AddCam(cam))
                        cam.IsSelected = true;
                }
                RefreshAllCamList();
                RefreshCheckBoxStatus();
            }
        }

        /// <summary>
        /// Used by AddCam; the message lists them joined by spaces.
        /// </summary>
        static char[] illegalNameChars = new char[] { ',', '\'', '\\', '"', '?', '/', ':', '<', '>', '|', ':', '【', '】' };
        /// <summary>
        /// Returns false, after showing a message, when the name contains a character from illegalNameChars. A
        /// rejected camera is not added to SelectedCamList.
        /// </summary>
        private bool AddCam(CamVM cam)
        {
            if (cam.Name.IndexOfAny(illegalNameChars) != -1)
            {
                MsgBoxEx.ShowMsg(this, $"相机名中不能包含非法字符，请修改后再选择此相机\n" +
                    $"所有非法字符如下:\n" +
                    $"{string.Join(" ", illegalNameChars)}", "提示");
                return false;
            }



            // Adding raises CollectionChanged, which updates SelectedCamCount and fires
            // SelecteChanged.
            SelectedCamList.Add(cam);
            return true;
        }

        private void ResetToDefaultResoluton_Click(object sender, RoutedEventArgs e)
        {
            // Puts this row's camera back on the main resolution, and the converters then show it
            // as default.
            var vm = (sender as Button).DataContext as CamVM;
            vm.IsChangedResolution = false;
            vm.Resolution = new Size(this.MainWidth, this.MainHeight);
            RecalcGross();


        }

        private void ModifyBtn_Click(object sender, RoutedEventArgs e)
        {
            CamDoModify?.Invoke(this, new List<CamVM> { (sender as Button).DataContext as CamVM });
            RecalcGross();

        }

        /// <summary>
        /// 分发最大数量超出事件
        /// </summary>
        private void ShowSelectedCamCountMax()
        {
            // A SelectCamCountMax subscriber, when present, replaces the built-in message.
            if (SelectCamCountMax == null)
                MsgBoxEx.ShowMsg(this, $"选择相机数不可超过{this.MaxSelectedCount}个", null);
            else
                SelectCamCountMax(this, EventArgs.Empty);
        }




        private void btnAllRem_Click(object sender, RoutedEventArgs e)
        {
            // Cameras are unticked before the list is cleared; clearing first would leave nothing
            // to untick.
            foreach (var cam in SelectedCamList)
            {
                cam.IsSelected = false;
            }
            SelectedCamList.Clear();
            RefreshAllCamList();
            RefreshCheckBoxStatus();

        }





        /// <summary>
        /// The control never edits cameras itself; handlers receive the cameras to change.
        /// </summary>
        public event EventHandler<List<CamVM>> CamDoModify;
        public event EventHandler SelectCamCountMax;


        private void btnBatchSet_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedCamCount == 0)
                return;
            // Nothing happens when no camera is ticked. ToList passes a separate list, so
            // selection changes made during the handler do not alter it.
            CamDoModify?.Invoke(this, SelectedCamList.ToList());
            RecalcGross();

        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Gross values keep their previous numbers until RecalcGross next runs.
            foreach (var cam in SelectedCamList)
            {
                cam.IsChangedResolution = false;
                cam.Resolution = new Size(MainWidth, MainHeight);
                cam.FrameIndex = null;
                cam.Note = "";
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                var cam = cb.DataContext as CamVM;
                if (cb.IsChecked == true)
                {
                    // If the name is rejected, the camera is unticked again.
                    if (!AddCam(cam))
                    {
                        cb.IsChecked = false;
                        cam.IsSelected = false;
                    }
                }
                else
                {
                    SelectedCamList.Remove(cam);
                }

                // Unticking removes the camera from SelectedCamList; either way, the count and the
                // select-all box are brought back in line.
                SelectedCamCount = SelectedCamList.Count;
                RefreshCheckBoxStatus();
            }
        }
        void RefreshCheckBoxStatus()
        {
            SelectedCamCount = SelectedCamList.Count;
            if (SelectedCamCount == 0)
                ckAllSelected.IsChecked = false;
            else if (SelectedCamCount == AllCamList.Count)
                ckAllSelected.IsChecked = true;
            else
                ckAllSelected.IsChecked = null;
        }

        /// <summary>
        /// Inserting at index 5 needs at least five other columns, or Insert throws
        /// ArgumentOutOfRangeException. The Contains checks stop the column from being added or
        /// removed twice.
        /// </summary>
        public void GrossVisible(bool visible)
        {
            if (visible)
            {
                AutoCalcGross = true;
                if (!this.columns.Columns.Contains(this.columnGross))
                    this.columns.Columns.Insert(5, this.columnGross);
                RecalcGross();
            }
            else
            {
                AutoCalcGross = false;
                if (this.columns.Columns.Contains(this.columnGross))
                    this.columns.Columns.Remove(this.columnGross);
            }
        }

        /// <summary>
        /// Cameras already ticked are skipped, and those already in the list only get IsSelected
        /// set. No MaxSelectedCount check is made here.
        /// </summary>
        public void AddCheckList(List<CamVM> e)
        {
            foreach (var cam in e)
            {
                if (!cam.IsSelected)
                {
                    if (SelectedCamList.Contains(cam) || AddCam(cam))
                        cam.IsSelected = true;
                }
            }
            RefreshCheckBoxStatus();
        }

        private void lstCams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null after the highlight is cleared, and then no event is raised.
            CamVM item = this.lstCams.SelectedItem as CamVM;
            if (item != null)
            {
                SelectionChanged?.Invoke(this, item.Name);
            }
        }
    }
}
