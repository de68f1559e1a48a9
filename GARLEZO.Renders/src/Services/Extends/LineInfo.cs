namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Renders.WebItems.Servers;
    using System.Collections.Generic;

    internal class LineInfo
    {
        /// <summary>
        /// Address lists per purpose, with Port and Servers alongside; ISP records which provider
        /// the lists belong to.
        /// </summary>
        public List<string> UploadLineIP { get; set; }
        
        public List<string> DownloadLineIP { get; set; }
        
        public List<string> NormalApiIP { get; set; }

        public string Port { get; set; }

        public List<ServerModel> Servers { get; set; }

        public ISPCate ISP { get; set; }
    }

    /// <summary>
    /// One server entry; Port is read from the JSON field "UserPort", so renaming the property
    /// keeps the mapping.
    /// </summary>
    internal class ServerModel
    {
        /// <summary>
        /// Debug form only, for example "{Id:3,Port:8080}".
        /// </summary>
        public override string ToString()
        {
            return $"{{Id:{Id},Port:{Port}}}";
        }

        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("UserPort")]
        public int Port { get; set; }

        public bool NotAvailable { get; set; }
    }
}
