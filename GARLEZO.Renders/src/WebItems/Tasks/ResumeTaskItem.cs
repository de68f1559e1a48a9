/*
 * Resumes or suspends a task by posting its id, with ResumeTaskItem and PauseTaskItem sharing
 * ResumeModel as the payload. Each adds "taskid:" and the id to the logged request details after
 * the base entries.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class ResumeTaskItem : ApiBasicItemJson<ResumeModel>
    {
        public ResumeTaskItem()
        {
            Url = "api/v1/quavera/task/resume";
        }
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            // Reads the id from SendData, so SendData must be set before the log list is built.
            loglist.Add("taskid:" + SendData.Id);
        }
    }
    public class PauseTaskItem : ApiBasicItemJson<ResumeModel>
    {
        public PauseTaskItem()
        {
            Url = "api/v1/quavera/task/suspend";
        }
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            loglist.Add("taskid:" + SendData.Id);
        }
    }
    public class ResumeModel
    {
        public long Id { get; set; }
    }
}
