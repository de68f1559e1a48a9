/*
 * Handlers for the task detail window's commands and buttons. They show or copy task identifiers,
 * open a frame's download folder and start a frame download. They also reload the frame list
 * through GetFrameList and attach a column-chooser menu to dtFrameList. Frame-level handlers take
 * their FrameVM from the clicked control, so each row template must supply it in the place each
 * handler reads.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.Video.Lib.Services.WebItems;
using GARLEZO.Video.Views.UCs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Video.Views.Wnds
{
    public partial class TaskDetailWnd
    {
        private void TaskRIdShow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the internal RenderModel.Id; the first button copies it to the clipboard as
            // text, and the second only closes the box.
            MsgBoxEx.ShowMsg(this, "任务内置Id：" + RenderModel.Id, "提示",
                new List<MsgHandler>
                {
                    new MsgHandler("复制", () =>
                    {
                        GARLEZO.Basic.Services.Shell.Clipboard.Copy(RenderModel.Id.ToString());

                    }),
                    new MsgHandler("关闭")
                }
            );
        }
        private void TaskRIdShow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled, whatever the task state.
            e.CanExecute = true;
        }

        private void Lookup_Click(object sender, RoutedEventArgs e)
        {
            // This handler reads the frame from the button's DataContext, while Download_Click
            // reads it from Tag, so the row template has to set both.
            var taskModel = (sender as Button).DataContext as FrameVM;
            ExplorerEx.OpenDir(taskModel.DownloadDir);
        }
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            // CheckTaskCanDownload decides from the task's creation time alone; when it returns
            // false the click is ignored here.
            if (!DownloadTaskService.CheckTaskCanDownload(RenderModel.CreateTime))
            {
                return;
            }

            var taskModel = (sender as Control).Tag as FrameVM;
            // A null FileList is treated as "no output yet", but an empty list passes this check
            // and goes on to the download call.
            if (taskModel.FileList == null)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskDetail.Unoutput"));
                return;
            }
            // The frame list is reloaded right after queuing, so the grid shows the frames' state
            // after the download was started.
            DownloadMgr.DoDownloadFrame(taskModel, RenderModel, RenderModel.Owner, true);
            GetFrameList();
        }
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            GetFrameList();
        }
        private void SearchTextButton_Click(object sender, RoutedEventArgs e)
        {
            GetFrameList();
        }
        private void SelectColumnBtn_Click(object sender, RoutedEventArgs e)
        {
            // A fresh menu is built from dtFrameList's current columns on every click rather than
            // being cached.
            var menu = ListViewColumnDef.BuildDataTableColumnHandleContextMenu(dtFrameList);
            var btn = sender as Button;
            btn.ContextMenu = menu;
            // The menu's Tag carries the button back to ContextMenu_Closed, which detaches the
            // menu so the next click builds a new one.
            menu.Tag = btn;
            btn.ContextMenu.Closed += ContextMenu_Closed;
            menu.IsOpen = true;
        }
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            (((ContextMenu)sender).Tag as Button).ContextMenu = null;
        }
        private bool poup;
        private void GetData(object sender, RoutedEventArgs e)
        {
            // Each call inverts poup before the list is reloaded, so repeated calls alternate its
            // value.
            poup = !poup;
            GetFrameList();
        }

        private void CopyInfo_Click(object sender, RoutedEventArgs e)
        {
            // Copies the user-facing ShowId, not the internal Id shown by TaskRIdShow.
            GARLEZO.Basic.Services.Shell.Clipboard.Copy("任务号：" + RenderModel.ShowId);
        }

        private void LookUpPriceWebSite_Click(object sender, RoutedEventArgs e)
        {
            WebSiteStart.Start("http://www.render-pricing.example/price-picture.html", "计费规则");
        }
    }
}
