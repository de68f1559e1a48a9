/*
 * Sends a task id to the downloadpay endpoint; DownloadPayModel carries only TaskId, and the item
 * sets nothing but the url.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
	/// <summary>
	/// DownloadPay
	/// </summary>
	public class DownloadPayItem : ApiBasicItemJson<DownloadPayModel>
	{
		/// <inheritdoc />
		public DownloadPayItem()
		{
			this.Url = "api/v1/quavera/task/downloadpay";
		}
	}

	/// <summary>
	/// DownloadPayModel
	/// </summary>
	public class DownloadPayModel
	{
		public long TaskId { get; set; }
		 
	}
}
