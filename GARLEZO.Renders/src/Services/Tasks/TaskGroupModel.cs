/*
 * Collects the bookkeeping for one batch of tasks under a Guid: the expected task count, lists for
 * each outcome, file details and several settings. The constructor sets the identifier, the count
 * and the local creation time, and creates empty success, completed, error and error-code lists so
 * callers can add to them at once. TempProjFile is not created and stays null until assigned.
 */
using GARLEZO.Renders.Services.WebSockets;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.Tasks
{
    class TaskGroupModel
    {
        public string Guid { get; set; }
        public int TaskCnt { get; set; }
        public List<TaskCreateCompleteModel> SuccessList { get; set; }
        public List<string> CompletedList { get; set; }
        public List<string> ErrorList { get; set; }
        public List<int> ErrCodeList { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Only code in the same assembly can assign this.
        /// </summary>
        public string GroupName { get; internal set; }
        public int DataCenter { get; set; }
        public int Server { get; set; }
        public bool UsedDissReTransfer { get; set; }

        public string UserLineTag { get; set; }
        public string IniFile { get; set; }
        public string TempIniFile { get; set; }
        public List<string> TempProjFile { get; set; }

        public TaskGroupModel(string guid, int cnt)
        {
            this.Guid = guid;
            // A count of zero is stored as one, so new TaskGroupModel(g, 0) has TaskCnt 1;
            // negative counts are kept as given.
            this.TaskCnt = cnt == 0 ? 1 : cnt;
            this.CompletedList = new List<string>();
            this.ErrCodeList = new List<int>();
            this.ErrorList = new List<string>();
            this.SuccessList = new List<TaskCreateCompleteModel>();
            this.CreateTime = DateTime.Now;
        }
    }
}
