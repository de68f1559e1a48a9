/*
 * Lists upload transfers in uploadListView. The list is an ObservableCollection of UploadVM rows
 * keyed by task id. Rows come from the shared TransferItem.TransferItemList when the control
 * loads, and from the static NewTransferTask event afterwards. Each transfer's ProcessChanged
 * event updates its row and its Complated event removes it. StatusChanged flips a row's running
 * state, and the status button starts or pauses the transfer. The handlers marshal their work onto
 * the UI thread with Dispatcher.Invoke because the collection is bound to the view. Every
 * subscription removes the handler before adding it, so repeated loads do not attach it twice.
 */
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;

namespace GARLEZO.Video.Views.UCs
{
    /// <summary>
    /// UploadListUC.xaml 的交互逻辑
    /// </summary>
    public partial class UploadListUC : UserControl
    {
        ObservableCollection<UploadVM> ListVM = new ObservableCollection<UploadVM>();

        public UploadListUC()
        {
            this.InitializeComponent();
            this.Loaded += UploadListUC_Loaded;
        }

        /// <summary>
        /// Loaded can fire more than once. Removing a handler before adding it keeps each handler
        /// attached only once. The list is rebuilt from TransferItemList each time, skipping tasks
        /// already shown.
        /// </summary>
        private void UploadListUC_Loaded(object sender, RoutedEventArgs e)
        {
            TransferItem.NewTransferTask -= UploadFileItem_NewTransferTask;
            TransferItem.NewTransferTask += UploadFileItem_NewTransferTask;
            TransferItem.StatusChanged -= TransferItem_StatusChanged;
            TransferItem.StatusChanged += TransferItem_StatusChanged;

            ListViewColumnDef.RegisterListViewColumns(uploadListView);

            this.uploadListView.ItemsSource = this.ListVM;
            // Holds the list's lock for the whole enumeration, so code that also locks
            // TransferItemList cannot change it meanwhile.
            lock (TransferItem.TransferItemList)
            {
                foreach (var newupload in TransferItem.TransferItemList)
                {
                    // Only uploads with a task id are listed. Handlers are re-attached even when a
                    // row already exists, so that row keeps receiving progress and completion
                    // events.
                    if (newupload.IsUpload && newupload.TaskId != null)
                    {
                        newupload.ProcessChanged -= Item_ProcessChanged;
                        newupload.ProcessChanged += Item_ProcessChanged;
                        newupload.Complated -= Item_Complated;
                        newupload.Complated += Item_Complated;

                        if (this.ListVM.Any(v => v.Id == newupload.TaskId))
                        {
                            continue;
                        }

                        this.ListVM.Add(new UploadVM(newupload.TaskId, newupload, newupload.IsTransfing)
                        {
                            TaskName = newupload.TaskShowFileName,
                            Process = 0,
                            CanClickStatus = true,
                        });
                    }
                }
            }

            // Hides the loading indicator after the initial fill, even when no uploads matched.
            this.loading.Hide();
        }

        private void Item_Complated(object sender, ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Matching indexes are collected first and then removed from the highest down, so
                // earlier indexes stay valid. For example, with rows 1 and 3, row 3 is removed
                // before row 1.
                var rowIndexes = new List<int>();
                var id = (sender as TransferItem).TaskId;
                for (int i = 0; i < this.ListVM.Count; i++)
                {
                    if (this.ListVM[i].Id == id)
                    {
                        rowIndexes.Add(i);
                    }
                }
                for (int i = rowIndexes.Count - 1; i >= 0; i--)
                {
                    this.ListVM.RemoveAt(rowIndexes[i]);
                }
            });
        }

        private void Item_ProcessChanged(object sender, double e)
        {
            this.Dispatcher.Invoke(() =>
            {
                var transfer = sender as TransferItem;
                foreach (var l in this.ListVM)
                {
                    if (l.Id == transfer.TaskId)
                    {
                        l.SpeedValue = transfer.Speed;
                        // The progress value is multiplied by 100, so 0.42 becomes 42.
                        l.Process = (e) * 100; ;
                    }
                }
            });
        }

        private void TransferItem_StatusChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                foreach (var l in this.ListVM)
                {
                    // Matches by transfer reference and toggles the state instead of reading it,
                    // so a row stays correct only if each status change fires exactly once. Only
                    // the first matching row is changed.
                    if (l.Transfer == sender)
                    {
                        l.IsTransfing = !l.IsTransfing;
                        l.SpeedValue = 0;
                        l.CanClickStatus = true;
                        return;
                    }
                }
            });
        }

        //自己新建的
        private void UploadFileItem_NewTransferTask(object sender, EventArgs e)
        {
            var item = sender as TransferItem;
            if (item.TaskId == null || !item.IsUpload)
            {
                return;
            }

            // Subscribes before the duplicate check runs on the UI thread, so a task that already
            // has a row still receives updates.
            item.ProcessChanged -= Item_ProcessChanged;
            item.ProcessChanged += Item_ProcessChanged;
            item.Complated -= Item_Complated;
            item.Complated += Item_Complated;
            this.Dispatcher.Invoke(() =>
            {
                foreach (var l in this.ListVM)
                {
                    if (l.Id == item.TaskId)
                    {
                        return;
                    }
                }
                this.ListVM.Add(new UploadVM(item.TaskId, item, item.IsTransfing)
                {
                    TaskName = item.TaskShowFileName,
                    FileName = item.TaskShowFileName,
                    SpeedValue = item.Speed,
                    CanClickStatus = true,

                });

                this.loading.Hide();
            });
        }

        /// <summary>
        /// A paused button resumes the transfer; any other state pauses it. The button stays
        /// disabled until TransferItem_StatusChanged sets CanClickStatus back to true.
        /// </summary>
        private void TransferItemBtn_StatusChanged(object sender, EventArgs e)
        {
            var btn = (TransferStatusBtn)sender;
            var item = (btn.DataContext) as UploadVM;
            if (TransferStatus.Pasuing == btn.Status)
            {
                btn.GotoStatus(TransferStatus.Run);
                item.Transfer.Start();
            }
            else
            {
                item.Transfer.Pause();

                btn.GotoStatus(TransferStatus.Pasuing);
            }
            item.CanClickStatus = false;
        }
    }

    /// <summary>
    /// Row model for one upload. Id, Transfer, IsTransfing, SpeedValue and Process come from
    /// TransferVMBasic.
    /// </summary>
    class UploadVM : TransferVMBasic
    {
        string _TaskName_private;


        public string TaskName
        {
            get { return _TaskName_private; }
            set { Set(ref _TaskName_private, value, "TaskName"); }
        }


        bool _CanClickStatus_private;


        public bool CanClickStatus
        {
            get { return _CanClickStatus_private; }
            set { Set(ref _CanClickStatus_private, value, "CanClickStatus"); }
        }


        /// <summary>
        /// Set only for rows added through NewTransferTask; rows created on load leave it null.
        /// </summary>
        public string FileName { get; internal set; }

        public UploadVM(string id, TransferItem transfer, bool istranf) : base(id, transfer, istranf)
        {
        }
    }
}
