/*
 * Login request sent to one server address with a token, using a 4-second timeout and ignoring web
 * exceptions. IP, ServerId and ServerPort are not used inside this class, and the log entry gains
 * a dctest tag.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Servers
{
    internal class TestServer : ApiBasicItemSimple
    {
        public IPModel IP { get; set; }
        public int ServerId { get; set; }
        public int ServerPort { get; set; }
        public TestServer(string url, string token)
        {
            Url = "api/v1/aaa/login";
            // url is joined between the scheme and a trailing slash, so it is expected as host or
            // host:port alone.
            Host = @"http://" + url + @"/";
            SetParamter("kxtoken", token);
            Errored += (object s, ApiEventArgs<ApiResultBasic> e) =>
            {

            };
            RequestTimeout = 4000;
            IsGnoreWebException = true;
        }
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            loglist.Add("dctest");

        }
    }
}
