/*
 * Plain settings models: AliyunHashConfigModel maps long keys to DataCenterHashConfigModel
 * entries, each holding one MustHash flag. Neither type initializes its values, so
 * DataCenterConfigs stays null until assigned.
 */
using System.Collections.Generic;
using GARLEZO.Basic;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.Services.Core;
using GARLEZO.Renders.Views;
using System.Net.Http;
using Newtonsoft.Json;

namespace GARLEZO.Renders.Services.Tasks
{
    public class AliyunHashConfigModel
    {
        public Dictionary<long, DataCenterHashConfigModel> DataCenterConfigs { get; set; }
    }
    public class DataCenterHashConfigModel
    {
        public bool MustHash { get; set; }
    }

}
