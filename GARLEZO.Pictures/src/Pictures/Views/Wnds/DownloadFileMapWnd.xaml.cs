using GARLEZO.Basic.Services.Extends;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Picture.Lib.Services;
using GARLEZO.Pictures.Views.UCs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// The result files of a task and the local files they are downloaded to (dimmed while not on
    /// disk); from the task list it also re-downloads them with every block hash checked.
    /// </summary>
    public partial class DownloadFileMapWnd : Window
    {
        internal TaskVM TaskVM { get; set; }

        /// <summary>
        /// The task list that opened the window; without it there is no re-download.
        /// </summary>
        internal TaskListUC TaskListUC { get; set; }

        public DownloadFileMapWnd()
        {
            InitializeComponent();
            this.Loaded += DownloadFileMapWnd_Loaded;
        }

        private void DownloadFileMapWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (TaskListUC == null)
            {
                btnRedownload.Visibility = Visibility.Collapsed;
                txtTip.Visibility = Visibility.Collapsed;
            }
            var list = new List<DownloadFileMapModel>();
            if (TaskVM?.FileList != null)
            {
                string dir = null;
                var samerenamemap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // The names are worked out as NewDownload does, so each row shows where the file
                // goes.
                foreach (var frame in TaskVM.FileList.Distinct(new RenderOutputCompare()))
                {
                    var savePath = DownloadMgr.CalcSavePathToDir(ref dir, TaskVM, frame, false, false, true, samerenamemap);
                    list.Add(new DownloadFileMapModel
                    {
                        Index = list.Count + 1,
                        SrcPath = frame.Name,
                        SrcName = frame.Name?.Substring(frame.Name.LastIndexOf('/') + 1),
                        DownName = savePath == null ? "-" : Path.GetFileName(savePath),
                        Size = frame.Size.ToShowSizeText(),
                        RawItem = frame,
                        Op = savePath != null && File.Exists(savePath) ? 1 : 0.5,
                    });
                }
            }
            lstFiles.ItemsSource = list;
        }

        private void RedownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            TaskListUC.ToDownload(TaskVM, false, true);
            DialogResult = true;
        }
    }
}
