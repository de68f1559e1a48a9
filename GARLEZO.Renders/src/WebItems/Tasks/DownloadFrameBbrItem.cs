/*
 * Downloads one byte range of a frame file through a BBR node and streams the body into the shared
 * ".dl" file at StartPosition. FillHost points the request at that node's port, and RewriteRequest
 * sets the Range header and a custom User-Agent. Both the exception path and the Errored path
 * increment _consecutiveFailures, which only a 200 or 206 response resets to zero. Once the
 * counter reaches FallbackThreshold, failures raise FallbackRequested instead of TransferErrored
 * or TransferTimeout. Unlike DownloadFrame2Item, it never copies a placeholder to the target file,
 * always uses a 10 MiB buffer, and keeps OffsetPosition when paused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.ViewModels.Items;
using GARLEZO.Renders.Services.WebApis.Items;
using GARLEZO.Renders.Services.WebApis.Items.Tasks;
using SolreRa.Shared.Recorder;

namespace GARLEZO.Renders.WebItems.Tasks
{
	/// <summary>
	/// 基于 BBR 传输的下载帧数据。
	/// 通过失败计数检测 BBR 传输层是否持续失败，达到阈值后请求降级
	/// </summary>
	public class DownloadFrameBbrItem : TransferItem2<object>, ITransferItem, ICanServerItem
	{
		#region 常量

		/// <summary>
		/// 正在下载的数据文件扩展名
		/// </summary>
		public new const string DownloadingFileExt = ".dl";

		/// <summary>
		/// 连续失败次数达到此值时触发降级
		/// </summary>
		private const int FallbackThreshold = 3;

		/// <summary>
		/// BBR 数据中心
		/// </summary>
		private const int BbrDataCenter = 4;

		#endregion

		#region 字段

		/// <summary>
		/// Per-instance count shared by both failure handlers; each item counts its own failures.
		/// </summary>
		private int _consecutiveFailures = 0;

		private static object locker = new object();

		#endregion

		#region 事件

		/// <summary>下载完成事件</summary>
		public new event EventHandler TransferCompleted;

		/// <summary>下载出错事件</summary>
		public new event EventHandler TransferErrored;

		/// <summary>传输超时事件</summary>
		public new event EventHandler TransferTimeout;

		/// <summary>
		/// 请求降级
		/// </summary>
		public event EventHandler FallbackRequested;

		#endregion

		#region 属性

		/// <summary>
		/// BBR 节点端口
		/// </summary>
		private static int BbrPort => System.Windows.Application.Current.GetApp().IsSandBox ? 50432 : 50431;

		/// <summary>当前对象</summary>
		private DownloadFrame Current => (DownloadFrame)this.TransferItemBase;

		/// <summary>获取或设置子账号id</summary>
		public string SubUserId
		{
			get { return this.GetParamter("subid"); }
			set { this.SetParamter("subid", value); }
		}

		/// <summary>帧索引</summary>
		public string FrameIndex { get; set; }

		/// <summary>记录发到服务器上的 RangeKey</summary>
		public string RangeKey { get; set; }

		/// <summary>Hash 值</summary>
		public string HashValue { get; set; }

		/// <summary>检查 Hash</summary>
		public bool CheckDownloadHash { get; set; }

		#endregion

		#region 构造

		/// <inheritdoc />
		public DownloadFrameBbrItem()
		{
			this.Url = "api/v1/quavera/task/download";
			this.Exception += DownloadFrameBbrItem_Exception;
			this.Errored += DownloadFrameBbrItem_Errored;
			this.RequestTimeout = ApiBasicItem.TimeoutMaxMS;
		}

		#endregion

		#region 事件处理

		/// <summary>
		/// 通过 GetIpHost 获取 BBR 目标主机
		/// </summary>
		protected override void FillHost()
		{
			// Asks GetIpHost for a host in data center 4; an empty answer leaves Host unchanged
			// and skips base.FillHost.
			var hostObj = this.GetIpHost(BbrDataCenter, this.Server, false, true);
			if (string.IsNullOrEmpty(hostObj))
				return;

			// 提取 host，组装成 BBR 端口
			try
			{
				// Keeps only the host name of the answer, forcing http and the BBR port (50432 in
				// sandbox, 50431 otherwise) and dropping any path. A string that cannot be parsed
				// as a URI is used as Host unchanged.
				var uri = new Uri(hostObj);
				this.Host = $"http://{uri.Host}:{BbrPort}/";
			}
			catch (System.Exception ex)
			{
				Logger.Error.LogFastV("【BBR下载】FillHost异常", "错误:" + ex.Message + ", 原始Host:" + hostObj);
				this.Host = hostObj;
			}
			base.FillHost();
		}

		private void DownloadFrameBbrItem_Exception(object sender, ApiExceptionArgs e)
		{
			// Counted before any branch, so 404s and restarted timeouts also move the counter
			// toward the threshold.
			_consecutiveFailures++;

			if (e.Exception is WebException webexp)
			{
				if (webexp.Response is HttpWebResponse resp &&
					resp.StatusCode == HttpStatusCode.NotFound)
				{
					this.DoError(new ApiEventArgs<ApiResultBasic<object>>(new ApiResultBasic<object>() { Code = 404 }));
					return;
				}
				if (webexp.Status == WebExceptionStatus.Timeout)
				{
					// The first three timeouts throw RestartCallException. After that, a counter
					// at 3 or more requests fallback; otherwise TransferTimeout is raised.
					if (this.TimeoutRestartCount < 3)
						throw new RestartCallException();
					if (_consecutiveFailures >= FallbackThreshold)
					{
						// BBR 传输层超时，触发降级
						Logger.Info.LogFastV("【BBR下载】超时触发降级", $"连续失败次数:{_consecutiveFailures}");
						FallbackRequested?.Invoke(this, EventArgs.Empty);
						return;
					}
					TransferTimeout?.Invoke(this, EventArgs.Empty);
					return;
				}
				// Below the threshold, connection and name lookup failures fall through to
				// TransferErrored and logging, like other exceptions.
				if (webexp.Status == WebExceptionStatus.ConnectFailure ||
						  webexp.Status == WebExceptionStatus.NameResolutionFailure)
				{
					// At or above the threshold, connect and name-lookup failures request
					// fallback; every other web status falls through to TransferErrored.
					if (_consecutiveFailures >= FallbackThreshold)
					{
						Logger.Info.LogFastV("【BBR下载】连接失败触发降级", $"状态:{webexp.Status}");
						FallbackRequested?.Invoke(this, EventArgs.Empty);
						return;
					}
				}
			}
			TransferErrored?.Invoke(this, EventArgs.Empty);

			Logger.Error.LogModelList(new List<LogBodyModel>
			{
				new LogBodyModel("【BBR下载】请求异常"),
				new LogBodyModel(true, "Url:{0}, 耗时:{1}, 异常:{2}",
					(sender as DownloadFrameBbrItem).Url,
					this.HttpUsingTime.ToString(),
					e.Exception.ToString())
			});
		}

		private void DownloadFrameBbrItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
		{
			// Example: two exception callbacks leave the counter at 2; an error result here makes
			// it 3 and raises FallbackRequested instead of TransferErrored.
			_consecutiveFailures++;

			Logger.Info.LogModelListV(new List<LogBodyModel>
			{
				new LogBodyModel("【BBR下载】下载错误"),
				new LogBodyModel(true, "TaskId:{0}, FrameIndex:{1}, 文件:{2}, 错误码:{3}, 消息:{4}",
					this.Current.TaskIdList.FirstOrDefault(),
					this.FrameIndex,
					this.Current.Filename,
					e.ResultData.Code,
					e.ResultData.Msg)
			});

			if (_consecutiveFailures >= FallbackThreshold)
			{
				// BBR 传输层错误超过阈值，触发降级
				Logger.Info.LogFastV("【BBR下载】错误触发降级", $"错误码:{e.ResultData.Code}");
				FallbackRequested?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				this.TransferErrored?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion

		#region 重写

		/// <summary>
		/// 重写请求头
		/// </summary>
		protected override void RewriteRequest(HttpWebRequest request)
		{
			base.RewriteRequest(request);
			request.AddRange(this.StartPosition, this.BlockSize + this.StartPosition - 1);
			this.RangeKey = string.Format("bytes={0}-{1}", this.StartPosition, this.BlockSize + this.StartPosition - 1);
			// Marks requests from this item with a BBR-specific User-Agent header.
			request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) GARLEZO-BBR/1.0";
		}

		/// <summary>
		/// 读取响应
		/// </summary>
		protected override void ReadResponse(HttpWebResponse response)
		{
			// A JSON body is a result object rather than file bytes, so the base class parses it
			// and the counter is not reset.
			if (response.ContentType.ToLower().StartsWith("application/json"))
			{
				base.ReadResponse(response);
				return;
			}

			this.OffsetPosition = 0;

			double blockCount = this.Current.FileSize * 1.0 / this.BlockSize;
			// Same estimate as the plain item: the block count truncated toward zero, capped at
			// MaxThreadCount.
			int maxThreadCount = blockCount > this.Current.MaxThreadCount ? this.Current.MaxThreadCount : (int)blockCount;

			var speed = TransferProcessService.GetTransferSpeed(this.DataCenter.Value, false);
			Logger.Info.LogFastV("【BBR下载】开始下载",
				$"文件:{Current.Filename}, 块大小:{BlockSize}, 起始位置:{StartPosition}, UID:{TransferUID}, 速度:{speed}, 最大线程:{Current.MaxThreadCount}");

			var result = new ApiEventArgs<ApiResultBasic<object>>(new ApiResultBasic<object>());

			try
			{
				var dir = Path.GetDirectoryName(this.Current.Filename);
				if (!Directory.Exists(dir))
					Directory.CreateDirectory(dir);

				if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.PartialContent)
				{
					// Reached only for 200 or 206, so an error status never clears the counter.
					_consecutiveFailures = 0; // 响应成功，重置计数器

					using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
					{
						// Writes straight into the shared ".dl" file; the target file itself is
						// not created here.
						using (var ms = new FileStream(this.Current.Filename + DownloadingFileExt, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
						{
							ms.Position = this.StartPosition + this.OffsetPosition;
							try
							{
								byte[] buff = new byte[10 << 20];
								Stopwatch ws = new Stopwatch();

								if (this.CheckDownloadHash)
								{
									CRC32Hash crc = new CRC32Hash();
									crc.InitCrc32();
									while (!this.IsPaused)
									{
										ws.Restart();
										var len = reader.Read(buff, 0, buff.Length);
										if (len == 0) break;
										ms.Write(buff, 0, len);
										crc.AppendBuffer(buff, len);
										this.OffsetPosition += len;
										this.OnProcessChanged();
										TransferProcessService.TransferSleep(1, speed, maxThreadCount, ws, len);
									}

									var hashint = crc.CalcCrcValue();
									var s = hashint.ToString("x8");
									// A block that ended early gets the "errhash-" prefix, and no
									// separate hash log entry is written.
									if (this.OffsetPosition == this.BlockSize)
										this.HashValue = s;
									else
										this.HashValue = "errhash-" + s;
								}
								else
								{
									while (!this.IsPaused)
									{
										ws.Restart();
										var len = reader.Read(buff, 0, buff.Length);
										if (len == 0) break;
										ms.Write(buff, 0, len);
										this.OffsetPosition += len;
										this.OnProcessChanged();
										TransferProcessService.TransferSleep(1, speed, maxThreadCount, ws, len);
									}
								}
							}
							catch (IOException exs)
							{
								this.ErrorMsg = exs.Message;
								Logger.Error.LogFastV("【BBR下载】IO异常", "错误:" + exs.Message);
								TransferErrored?.Invoke(this, EventArgs.Empty);
								return;
							}
							catch (Exception exe)
							{
								Logger.Error.LogFastV("【BBR下载】下载异常", "错误:" + exe.Message);
								throw new RestartCallException();
							}
							// On pause the method returns with the bytes counted so far kept in
							// OffsetPosition and raises no event.
							if (this.IsPaused)
								return;
						}
					}

					this.DoComplate(result);
					// A finished block whose request took more than 136 seconds is reported as
					// TransferTimeout.
					if (this.HttpUsingTime > TimeSpan.FromMilliseconds(135000) + TimeSpan.FromSeconds(1))
						TransferTimeout?.Invoke(this, EventArgs.Empty);
					else
						TransferCompleted?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					result.ResultData.Code = 9999;
					this.DoError(result);
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Access denial gives ErrorCode 1 and TransferErrored, and leaves the failure
				// counter unchanged.
				this.ErrorCode = 1;
				this.ErrorMsg = "";
				TransferErrored?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// Only the exception message is logged here, not the full text, before
				// RestartCallException is thrown.
				Logger.Error.LogFast("【BBR下载】未知异常", new LoggerArgs(new object[] { "错误:" + ex.Message }));
				throw new RestartCallException();
			}
		}

		/// <summary>构建日志</summary>
		protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
		{
			base.BuildWebApiRecordLoggerInfoList(loglist);
			// The "[BBR]" prefix sets these entries apart from the plain download item's log
			// lines.
			loglist.Add("[BBR] ids:" + string.Join(",", this.Current.TaskIdList) + ",size:" + this.BlockSize.ToShowSizeText()
				+ ",position:" + this.StartPosition.ToShowSizeText() + ",filename=" + Current.Filename);
		}

		#endregion

		#region ITransferItem

		/// <inheritdoc />
		TimeSpan ITransferItem.HttpUsingTime => this.HttpUsingTime;

		/// <inheritdoc />
		int? ITransferItem.DataCenter
		{
			get => this.DataCenter;
			set => this.DataCenter = value;
		}

		#endregion
	}
}
