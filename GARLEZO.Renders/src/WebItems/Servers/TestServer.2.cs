/*
 * Probes a data center by calling its login endpoint over plain HTTP at the given address with a
 * token. It uses a 4000 request timeout, ignores errors and web exceptions, and adds a dctest tag
 * to the log.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Servers
{
    class TestServer : ApiBasicItemSimple
    {
        public IPModel IP { get; set; }

        public TestServer(string url, string token) : base() {
            Url = "api/v1/aaa/login";
            // The address is used as given between the scheme and a trailing slash, so it should
            // not carry its own scheme.
            Host = "http://" + url + "/";
            SetParamter("kxtoken", token);
            // An empty handler, so an error leads to no further action from this item.
            Errored += (s, e) => {
                //不作处理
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
