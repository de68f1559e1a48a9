/*
 * Data-center record extended with a list of interfaces, a database status and a list of servers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Servers
{
    internal class DataCenterHasIPsModel: DataCenterModel
    {
        public List<IPModel> Interfaces { get; set; }
        public DataBaseModel Database { get; set; } 
        public List<Services.Extends.ServerModel> Servers { get; set; }
    }
}
