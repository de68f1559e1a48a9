/*
 * Defines two request items that fetch QR-code entries from a URL given by the caller. They return
 * either a list of DD2Model or one DDModel. Both models add targeting data to the shared QR text,
 * type and tip lines.
 */
using System;
using System.Collections.Generic;

using GARLEZO.Basic.Services.WebApis;
using Microsoft.Win32;
using GARLEZO.Basic.Services.WebSockets;
using Newtonsoft.Json;
using Conditions.Model.Shared;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class GetDD2Item : ApiBasicItemResultData<List<DD2Model>>
    {
        /// <summary>
        /// Sets IsGnore404 and attaches handlers that do nothing to Errored and Exception.
        /// </summary>
        public GetDD2Item(string url)
        {
            Url = url;
            IsGnore404 = true;
            base.Errored += (ss, ee) => { };
            base.Exception += (ss, ee) => { };
        }
    }
    public class GetDDItem : ApiBasicItemResultData<DDModel>
    {
        public GetDDItem(string url)
        {
            Url = url;
            IsGnore404 = true;
            base.Errored += (ss, ee) => { };
            base.Exception += (ss, ee) => { };
        }
    }

    public class QrCodeModel
    {
        public string QrCodeText { get; set; }

        public string Type { get; set; }

        public List<string> TipText { get; set; }
    }

    /// <summary>
    /// Adds a ConditionModel and an AppType to the QR fields.
    /// </summary>
    public class DD2Model : QrCodeModel
    {
        public ConditionModel ConditionModel { get; set; }

        public int AppType { get; set; }
    }

    /// <summary>
    /// Adds a begin/end time window, user type and level strings, and an optional registration-time
    /// range.
    /// </summary>
    public class DDModel : QrCodeModel
    {
        public long BeginTime { get; set; }
        public long EndTime { get; set; }
        public string UserTypes { get; set; }
        public string UserLevels { get; set; }
        public long? RegBeginTime { get; set; }
        public long? RegEndTime { get; set; }
    }
}
