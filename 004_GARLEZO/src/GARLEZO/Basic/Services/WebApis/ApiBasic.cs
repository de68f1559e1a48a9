using System.Net.NetworkInformation;
using System.Timers;
using System.Web;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Builds the host for a data center number, varying for uploads and transfer items.
    /// </summary>
    public delegate string BuildDataCenterHost(ApiBasic api, int dc, bool isUpload, bool isTransferItem);

    /// <summary>
    /// Set handled to true to stop the default error handling.
    /// </summary>
    public delegate void DelegatePreviewDoError(IApiResultBasic apiResult, ApiBasic apiBasic, ref bool handled);

    /// <summary>
    /// UsedDataCenter records which data center served the request.
    /// </summary>
    public interface IApiBasic
    {
        int UsedDataCenter { set; get; }
        string Url { set; get; }
    }
}
