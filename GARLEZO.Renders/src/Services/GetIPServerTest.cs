/*
 * Asks the server which network line to use and reports it as an integer. Start issues a
 * GetIPServerItem request to the geoip isp endpoint. When it completes, the handler converts the
 * suggested line and raises Completed.
 */
using System;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.Services
{
    /// <summary>
    /// 获取线路信息
    /// </summary>
    class GetIPServerTest : IIPServerTest
    {
        public event EventHandler<int> Completed;
        public void Start()
        {
            // A new request item is created on each Start, so repeated calls send independent
            // requests.
            var item = new GetIPServerItem();
            item.Complated += Item_Complated;
            item.Start();
        }

        private void Item_Complated(object sender, ApiEventArgs<ApiResultBasic<ISPServerModel>> e)
        {
            // An ISPToUse of 0 stays 0, and any other value is shifted down by one, so 3 becomes
            // 2.
            var isp = 0;//默认国内
            if (e.ResultData.Data.ISPToUse != 0)
            {
                isp = e.ResultData.Data.ISPToUse - 1;
            }
            //这里需要将服务端默认线路转换为当前线路的定义
            Completed?.Invoke(this, isp);
        }
    }

    public class GetIPServerItem : ApiBasicItem<ApiResultBasic<ISPServerModel>>
    {
        public GetIPServerItem()
        {
            Url = "api/v1/geoip/isp";
            RequestTimeout = 30000;
        }
    }

    public class ISPServerModel
    {
        /// <summary>
        /// 线路名称
        /// </summary>
        public string ISPName { get; set; }
        /// <summary>
        /// 线路类型 [1 电信 2 联通 3 移动]
        /// </summary>
        public int ISPType { get; set; }
        /// <summary>
        /// 建议使用线路 [0：默认国内 1 海外 2 电信 3 联通 4 移动]
        /// </summary>
        public int ISPToUse { get; set; }
        /// <summary>
        /// 用户IP
        /// </summary>
        public string IP { get; set; }
        public string ISPFullName { get; set; }
    }
}
