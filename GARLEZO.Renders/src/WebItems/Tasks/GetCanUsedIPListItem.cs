/*
 * Posts a CanUsedIPListModel to the interface-analysis endpoint and reads back a list of
 * CanUsedResultItemModel entries.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;
using Newtonsoft.Json;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.Products;
using GARLEZO.Renders.Models.Networks;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetCanUsedIPListItem : ApiBasicItemJson<List<CanUsedResultItemModel>, CanUsedIPListModel>
    {
        public GetCanUsedIPListItem() : base()
        {
            Url = "api/v1/quavera/task/interface/analyze";
        }
    }
}
