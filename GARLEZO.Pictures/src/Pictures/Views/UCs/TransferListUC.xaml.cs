/*
 * Shows the app's upload and download tasks in a list and keeps each row in step with the shared
 * TransferItem tasks. On load it builds TransferVM rows from TransferItem.TransferItemList and
 * subscribes to the static new-task, status and waiting-list events and to each item's progress
 * and completion events. These handlers marshal onto the UI thread with Dispatcher.Invoke before
 * touching the rows. Rows are matched to tasks by the TransferItem reference or by task id plus
 * shown file name; completion removes matching rows, and row buttons pause, resume or delete a
 * task.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Services;
using GARLEZO.Renders;
using GARLEZO.Renders.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Markup;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views;
using GARLEZO.Basic.Services.App;
namespace GARLEZO.Pictures.Views.UCs {
	public partial class TransferListUC:UserControl,IContentUC {
		/// <summary>
		/// Created in the Loaded handler and bound as the list's ItemsSource; it is only changed on
		/// the UI thread.
		/// </summary>
		ObservableCollection<TransferVM> ListVM;

		public TransferListUC() {
			this.InitializeComponent();
			this.Loaded+=TransfersListUC_Loaded;
		}

		private void TransfersListUC_Loaded(object sender,RoutedEventArgs e) {
			this.ListVM=new ObservableCollection<TransferVM>();
			
			ListViewColumnDef.RegisterListViewColumns(this.listTransfers);

			//上传下载任务增加
			TransferItem.NewTransferTask-=this.TransferItem_NewTransferTask;
			// Removing each handler before adding it keeps one subscription per event when Loaded
			// fires more than once; otherwise every update would run repeatedly.
			TransferItem.NewTransferTask+=this.TransferItem_NewTransferTask;
			TransferItem.StatusChanged-=this.TransferItem_StatusChanged;
			TransferItem.StatusChanged+=this.TransferItem_StatusChanged;
			TransferItem.JoinToWaittingList-=this.TransferItem_JoinToWaittingList;
			TransferItem.JoinToWaittingList+=this.TransferItem_JoinToWaittingList;
			// The shared list is locked while read; rows are made only for tasks with a TaskId,
			// starting at speed 0, with pausing disabled for zip downloads.
			lock(TransferItem.TransferItemList) {
				foreach(TransferItem item in TransferItem.TransferItemList) {
					item.ProcessChanged-=this.Item_ProcessChanged;
					item.ProcessChanged+=this.Item_ProcessChanged;

					item.Complated-=this.Item_Complated;
					item.Complated+=this.Item_Complated;

					if(item.TaskId!=null) {
						this.ListVM.Add(new TransferVM(item.TaskId,item,item.IsTransfing) {
							FileName=item.TaskShowFileName,
							FileSize=item.FileSize,
							IsUpload=item.IsUpload,
							SpeedValue=0,
							IsCanPause=!(item is DownloadZipItem),
						});
					}
				}
			}
			this.listTransfers.ItemsSource=this.ListVM;
		}

		private void TransferItem_JoinToWaittingList(object sender,EventArgs e) {
			this.Dispatcher.Invoke(() => {
				foreach(TransferVM item in this.ListVM) {
					if(item.Transfer==sender) {
						item.RefreshTransfing();
						// Progress becomes NaN on joining the waiting list; Item_ProcessChanged
						// passes NaN through the same way.
						item.Process=Double.NaN;
						return;
					}
				}
			});
		}

		private void TransferItem_StatusChanged(object sender,EventArgs e) {
			this.Dispatcher.Invoke(() => {
				foreach(TransferVM item in this.ListVM) {
					if(item.Transfer==sender) {
						//反转传输按钮显示
						TransferItem itemtrans=sender as TransferItem;
						// Each status event flips IsTransfing, so the row stays right only if
						// every start and stop raises exactly one event.
						item.IsTransfing=!item.IsTransfing;

						// For an upload that has just stopped, speed NaN is set for an expired
						// breakpoint and positive infinity when the task was not found on resend;
						// both also allow delete. Other stopped uploads keep their last speed.
						if(itemtrans is UploadFileItem&&!item.IsTransfing) {
							//过期断点
							if((itemtrans as UploadFileItem).IsExprie) {
								item.SpeedValue=Double.NaN;
								item.IsCanDelete=true;
								return;
							}

							//自动重传，任务没取到
							if((itemtrans as UploadFileItem).IsTaskNoHas) {
								item.SpeedValue=Double.PositiveInfinity;
								item.IsCanDelete=true;
								return;
							}
							return;
						}

						//暂停停下速度
						item.SpeedValue=0;
						return;
					}
				}
			});
		}

		private void TransferItem_NewTransferTask(object sender,EventArgs e) {
			TransferItem item=sender as TransferItem;
			// Tasks without a TaskId never get a row or progress handlers.
			if(item.TaskId==null) return;

			//任务上下线
			item.ProcessChanged-=this.Item_ProcessChanged;
			item.ProcessChanged+=this.Item_ProcessChanged;

			item.Complated-=this.Item_Complated;
			item.Complated+=this.Item_Complated;

			this.Dispatcher.Invoke(() => {
				//任务ID相同，传输项只增加一条
				foreach(TransferVM vm in this.ListVM) {
					//ZIP下载不处理
					if(item is DownloadZipItem) {
						// For zip downloads the loop breaks at once, so each such event adds a new
						// row even when one with the same id exists.
						break;
					}

					// A task with id "7" and file "a.jpg" already listed only gets IsTransfing
					// set; no second row is added.
					if(vm.Id==item.TaskId&&vm.FileName==item.TaskShowFileName) {
						vm.IsTransfing=true;
						return;
					}
				}

				this.ListVM.Add(new TransferVM(item.TaskId,item,item.IsTransfing) {
					FileName=item.TaskShowFileName,
					FileSize=item.FileSize,
					IsUpload=item.IsUpload,
					SpeedValue=item.Speed,
					IsCanPause=!(sender is DownloadZipItem),
				});
			});
		}

		private void Item_Complated(object sender,ApiEventArgs<ApiResultBasic> e) {
			this.Dispatcher.Invoke(() => {
				// Indexes are gathered first and removed from the highest down so removals don't
				// shift later ones; matches at 1 and 3 remove 3, then 1.
				List<int> indexesToRemove=new List<int>();
				TransferItem item=sender as TransferItem;
				for(int i=0;i<this.ListVM.Count;i++) {
					TransferVM vm=this.ListVM[i];
					if(vm.Id==item.TaskId&&vm.FileName==item.TaskShowFileName) {
						indexesToRemove.Add(i);
					}
				}
				for(int i=indexesToRemove.Count-1;i>=0;i--) this.ListVM.RemoveAt(indexesToRemove[i]);
			});
		}

		private void Item_ProcessChanged(object sender,double e) {
			this.Dispatcher.Invoke(() => {
				TransferItem thisitem=sender as TransferItem;
				foreach(TransferVM item in this.ListVM) {
					// Upload rows match on TaskId alone, so every row of one upload task shows the
					// same speed and progress; download rows also need the shown file name. The
					// fraction e becomes a percent: 0.25 gives 25.
					if(item.IsUpload&&item.Id==thisitem.TaskId) {
						item.SpeedValue=thisitem.Speed;
						item.IsCanDelete=false;
						item.Process=e*100;
					} else if(item.Id==thisitem.TaskId&&item.FileName==thisitem.TaskShowFileName) {
						item.SpeedValue=thisitem.Speed;
						item.IsCanDelete=false;
						if(Double.IsNaN(e)) {
							item.Process=Double.NaN;
						} else {
							item.Process=e*100;
						}
					}
				}
			});
		}

		private void DeleteBtn_Click(object sender,RoutedEventArgs e) {
			foreach(TransferVM item in this.ListVM) {
				if(item==((sender as Button).DataContext as TransferVM)) {
					// The loop returns right after Remove, so the collection is never enumerated
					// again after it changes. Matching is by the clicked row itself, so only that
					// row is removed.
					this.ListVM.Remove(item);
					// The row is taken out of the list before the task itself is deleted.
					item.Transfer.DelTask();
					return;
				}
			}
		}

		private void TransferItemBtn_StatusChanged(object sender,EventArgs e) {
			TransferStatusBtn btn=(TransferStatusBtn)sender;
			TransferVM item=btn.DataContext as TransferVM;

			// A paused button moves to Wait and starts the task; any other status pauses it.
			if(TransferStatus.Pause==btn.Status) {
				btn.GotoStatus(TransferStatus.Wait);
				item.Transfer.Start();
				return;
			}
			item.Transfer.Pause();
			btn.GotoStatus(TransferStatus.Pause);
		}

		public void Change(string param) {
		}
	}

	class TransferVM:TransferVMBasic {
		public bool IsUpload {
			get;set;
		}
		public string Type {
			get {
				// The label comes from a language lookup by key, chosen by IsUpload.
				if(!this.IsUpload) return LanguageS.GetConstText("TransferList.T_Type_Download");
				return LanguageS.GetConstText("TransferList.T_Type_Upload");
			}
		}
		public String FileName {
			get;set;
		}
		public long FileSize {
			get;set;
		}

		internal void RefreshTransfing() {
			this.RefreshProperty("IsTransfing");
		}

		bool _IsCanDelete_private;
		public bool IsCanDelete {
			get {
				return this._IsCanDelete_private;
			}
			set {
				// Goes through Set with the property name, unlike the auto-properties here.
				this.Set(ref this._IsCanDelete_private,value,"IsCanDelete");
			}
		}

		/// <summary>
		/// Defaults to true; only zip-download rows set it false.
		/// </summary>
		public bool IsCanPause {
			get;set;
		}=true;

		public TransferVM(string id,TransferItem transfer,bool istranf):base(id,transfer,istranf) {

		}
	}
}
