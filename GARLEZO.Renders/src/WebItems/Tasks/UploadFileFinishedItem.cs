/*
 * Reports finished uploads to the server with a POST. The file ids go in the id parameter and the
 * time string in time, and the request runs on the system thread pool. Server is the property that
 * ICanServerItem requires.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    class UploadFileFinishedItem : ApiBasicItemSimple,ICanServerItem
    {
        public int Server { get;set; }

        public List<long> Ids {
            // Ids has no backing field. It reads and writes the id request parameter as an object.
            get { return GetParamterObject<List<long>>("id"); }
            set { SetParamterObject("id", value); }
        }
        public string UploadTimespan {
            get { return GetParamter("time"); }
            set { SetParamter("time", value); }
        }
        public UploadFileFinishedItem():base()
        {
            Url = "api/v1/quavera/task/uploadfinished";
            Method = "POST";
            UsedSystemThreadPool = true;
        }
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            // The log line lists the ids read back from the id parameter, joined by commas.
            loglist.Add("ids:" + string.Join(",",Ids));
        }
    }
}
