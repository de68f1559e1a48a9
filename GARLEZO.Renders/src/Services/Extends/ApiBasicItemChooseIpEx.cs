using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.WebItems.Servers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Renders.Services.Extends
{
    /// <summary>
    /// Chooses the address of a data center for a call, from the data center list of the
    /// service (GetServerListItem), loaded on first use and again after ten minutes.
    /// </summary>
    public static class ApiBasicItemChooseIpEx
    {
        private static readonly object sync = new object();
        private static List<DataCenterHasIPsModel> dataCenters;
        private static DateTime loadTime;

        /// <summary>
        /// The ISP line the user chose (自动: the least loaded address).
        /// </summary>
        public static LineCate LineCate { get; set; } = LineCate.自动;

        /// <summary>
        /// The ISP line of the address the last transfer used.
        /// </summary>
        public static LineCate LastTransferLineCate { get; private set; } = LineCate.自动;

        /// <summary>
        /// The data center that holds the database, -1 while unknown.
        /// </summary>
        public static int DatabaseInDataCenter { get; private set; } = -1;

        /// <summary>
        /// Switches the service sets for a while; null until it has sent any.
        /// </summary>
        public static TempSwitchModel StaticTempSwitch { get; set; }

        /// <summary>
        /// Token sent to the test addresses.
        /// </summary>
        public static string testservertoken { get; set; }

        private static List<DataCenterHasIPsModel> DataCenters
        {
            get
            {
                lock (sync)
                {
                    if (dataCenters == null || DateTime.Now - loadTime > TimeSpan.FromMinutes(10))
                    {
                        var item = new GetServerListItem() { IsGnoreWebException = true };
                        item.Errored += (s, e) => { };
                        item.Exception += (s, e) => { };
                        item.StartSync();
                        loadTime = DateTime.Now;
                        if (item.Result != null && item.Result.IsSuccess() && item.Result.Data != null)
                        {
                            dataCenters = item.Result.Data;
                            var db = dataCenters.FirstOrDefault(m => m.Database != null && m.Database.StatusOK && !m.Database.NotAvailable);
                            DatabaseInDataCenter = db?.Id ?? -1;
                        }
                    }
                    return dataCenters ?? new List<DataCenterHasIPsModel>();
                }
            }
        }

        /// <summary>
        /// False when the data center is known and cannot be used.
        /// </summary>
        public static bool CanDataCenter(int dc)
        {
            var model = DataCenters.FirstOrDefault(m => m.Id == dc);
            return model == null || !(model.NotAvailable || model.Deleted);
        }

        public static bool IsDataCenterPowerOff(int dc)
        {
            return DataCenters.FirstOrDefault(m => m.Id == dc)?.PowerOff == true;
        }

        /// <summary>
        /// "http://ip:port/" of the data center for the call, or "" when it has no usable address.
        /// The address is on the chosen ISP line if it has one, and the least loaded one for the
        /// direction (isUpload; null: either). The custom address of IpLocker, when set, takes its place.
        /// </summary>
        public static string GetIpHost(this ApiBasic api, int dc, int server, bool? isUpload, bool isTransfer)
        {
            if (!string.IsNullOrEmpty(IpLocker.Ip))
            {
                return $"http://{IpLocker.Ip}:{IpLocker.Port ?? DataCenters.FirstOrDefault(m => m.Id == dc)?.Port.ToString()}/";
            }
            var model = DataCenters.FirstOrDefault(m => m.Id == dc);
            if (model == null || model.NotAvailable || model.Deleted || model.Interfaces == null || model.Interfaces.Count == 0)
            {
                return "";
            }
            IEnumerable<IPModel> ips = model.Interfaces;
            if (LineCate != LineCate.自动 && ips.Any(m => m.ISP.ToString() == LineCate.ToString()))
            {
                ips = ips.Where(m => m.ISP.ToString() == LineCate.ToString());
            }
            var ip = isUpload == true ? ips.OrderByDescending(m => m.GetCanUploadProc()).First()
                : isUpload == false ? ips.OrderByDescending(m => m.GetCanDownloadProc()).First()
                : ips.First();
            if (isTransfer)
            {
                LastTransferLineCate = Enum.TryParse(ip.ISP.ToString(), out LineCate line) ? line : LineCate.自动;
            }
            return $"http://{ip.IP}:{model.Port}/";
        }
    }

    /// <summary>
    /// Temporary switches of the service.
    /// </summary>
    public class TempSwitchModel
    {
        public bool AiWall { get; set; }
    }
}
