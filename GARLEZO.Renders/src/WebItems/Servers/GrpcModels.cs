/*
 * Model types for the data center lists returned by the server list requests. DataCenterModel
 * holds the id, availability, port and deletion flag. DataCenterHasIPsModel adds network
 * interfaces, a database status and servers. IPModel reports each interface's address, ISP,
 * traffic rates and limits, with helpers that turn current traffic into remaining capacity.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Servers
{
    //{"Id":1,"NotAvailable":false,"offline":0,"UserPort":1,"Interfaces":[{"IP":"10.1.4.7","Time":-1,"ISP":"有线","TX":-1,"RX":-1,"TXBPS":-1,"RXBPS":-1,"MaxDownload":-1,"MaxUpload":-1}],"Database":{"dockerid":"testdb-ssc","NotAvailable":false,"offline":0,"ReplayLag":0,"StatusOK":true,"UpdateTime":-1,"State":""}}

    public class DataCenterModel
    {
        public int Id { get; set; }

        public bool NotAvailable { get; set; }

        /// <summary>
        /// Port is bound to the UserPort key of the reply.
        /// </summary>
        [JsonProperty("UserPort")]
        public int Port { get; set; }



        public bool Deleted { get; set; }

    }



    class DataCenterHasIPsModel : DataCenterModel
    {
        public List<IPModel> Interfaces { get; set; }

        public DataBaseModel Database { get; set; }
        public List<GARLEZO.Renders.Services.Extends.ServerModel> Servers { get; set; }
    }


    class DataBaseModel
    {
        public bool NotAvailable { get; set; }
        public int ReplayLag { get; set; }
        public bool StatusOK { get; set; }
        public long UpdateTime { get; set; }
        public string State { get; set; }
    }
    class IPModel
    {
        public string IP { get; set; }
        public long Time { get; set; }
        public ISPCate ISP { get; set; }

        public double RXBPS { get; set; }
        public double TXBPS { get; set; }
        public double RXBPS2 { get; set; }
        public double TXBPS2 { get; set; }

        public int MaxDownload { get; set; }
        public int MaxUpload { get; set; }

        public int LinkType { get; set; }

        public string ToShow() {
            return $"{IP}:{ISP}";
        }

        


        /// <summary>
        /// Remaining share of max in ten-thousandths. Worked example: max 100 and used 25 give (75
        /// / 100) * 10000 = 7500. The cast to int truncates any fraction.
        /// </summary>
        private static int CalcCanValue(int max, double used) {
            return (int)((max - used) / max * 10000d);
        } 

        public int GetCanDownloadProc()
        {
            // Download capacity is computed from TXBPS, the transmit rate, against MaxDownload.
            return CalcCanValue(MaxDownload, TXBPS);
        }
       
        public int GetCanUploadProc()
        {
            // Upload capacity is computed from RXBPS, the receive rate, against MaxUpload.
            return CalcCanValue(MaxUpload, RXBPS);
        }
        



    }
}
