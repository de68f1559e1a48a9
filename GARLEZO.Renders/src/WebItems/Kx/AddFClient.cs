/*
 * Defines a request item that sends an AddFClientModel, with client version, client type, machine
 * name and key, and a list of client entries, to the client-add endpoint.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.App;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class AddFClientItem : ApiBasicItemJson<AddFClientModel>
    {
        public AddFClientItem()
        {
            Url = "api/v1/aaa/clients/add";
        }
    }

    public class AddFClientModel
    {
        public string ClientVersion { get; set; }
        public int ClientType { get; set; }
        public string MachineName { get; set; }
        public string MachineKey { get; set; }
        public List<FClientInfoModel> Clients { get; set; }
    }
}
