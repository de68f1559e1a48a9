/*
 * Downloads one byte range of a task frame file over HTTP and writes it into a shared ".dl" file
 * at that range's offset. A second item in the file asks the server for a file's size.
 * RewriteRequest sets the Range header and records RangeKey. ReadResponse then either hands a JSON
 * body to the base class or streams the binary body in chunks, optionally computing a CRC into
 * HashValue. Failures reach listeners through the three hiding events, and a static lock guards
 * creation of the target file that parallel items share.
 */
using GARLEZO.Basic;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.ViewModels.Items;
using GARLEZO.Renders.Services.WebApis.Items.Tasks;
using SolreRa.Shared.Recorder;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GARLEZO.Basic.Models;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.WebApis.Items;

namespace GARLEZO.Renders.WebItems.Tasks
{
	/// <summary>
	/// 下载帧数据
	/// </summary>
	public class DownloadFrame2Item: TransferItem2<object>, ITransferItem, ICanServerItem
	{
		/// <summary>
		/// 正在下载的数据文件
		/// </summary>
		public new const string DownloadingFileExt = ".dl";

		/// <inheritdoc />
		public DownloadFrame2Item()
		{
			// Sets the endpoint, routes both the exception path and the Errored path to this
			// item's handlers, and uses ApiBasicItem.TimeoutMaxMS as the request timeout.
			this.Url = "api/v1/quavera/task/download";
			this.Exception += DownloadFrame2Item_Exception;
			this.Errored += DownloadFrameItem_Errored;
			this.RequestTimeout = ApiBasicItem.TimeoutMaxMS;
		}

		/// <summary>
		/// Exception += DownloadFrame2Item_Exception;
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DownloadFrame2Item_Exception(object sender, ApiExceptionArgs e)
		{
			// Only WebExceptions get special handling; a 404 becomes an error result with Code 404
			// sent through DoError, and nothing is logged here.
			if (e.Exception is WebException)
			{
				var webexp = e.Exception as WebException;
				if (webexp.Response is HttpWebResponse && (webexp.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound)
				{
					this.DoError(new ApiEventArgs<ApiResultBasic<object>>(new ApiResultBasic<object>()
					{
						Code = 404
					}));
					return;
				}
				// The first three timeouts (TimeoutRestartCount 0, 1 and 2) throw
				// RestartCallException out of the handler; from then on TransferTimeout is raised
				// and nothing is logged.
				if (webexp.Status == WebExceptionStatus.Timeout)
				{
					if (this.TimeoutRestartCount < 3)
						throw new RestartCallException();
					TransferTimeout?.Invoke(this, EventArgs.Empty);
					return;
				}
			}
			// Every other exception, including web failures that are not timeouts, raises
			// TransferErrored and is then logged with the url and the elapsed time.
			TransferErrored?.Invoke(this, EventArgs.Empty);

			Logger.Error.LogModelList(new List<LogBodyModel>
			{
				new LogBodyModel("downloadFrame2Item:"),
				new LogBodyModel(true, (sender as DownloadFrame2Item).Url),
				new LogBodyModel(true, this.HttpUsingTime.ToString()),
				new LogBodyModel(true, e.Exception.ToString())
			});
		}

		/// <summary>
		/// 当前对象
		/// </summary>
		#region Current
		private DownloadFrame Current
		{
			get
			{
				// TransferItemBase is read as a DownloadFrame; the cast throws
				// InvalidCastException if it holds any other type.
				return (DownloadFrame)this.TransferItemBase;
			}
		}
		#endregion

		#region SubUserId
		/// <summary>
		/// 获取或设置子账号id
		/// </summary>
		public string SubUserId
		{
			// Read and written through the request parameter named "subid", not a backing field.
			get { return this.GetParamter("subid"); }
			set { this.SetParamter("subid", value); }
		}
		#endregion
		#region FrameIndex
		/// <summary>
		/// 帧索引，在传输层记录，用了计算准确强度时使用
		/// </summary>
		public string FrameIndex
		{
			get;
			set;
		}
		#endregion
		#region RangeKey
		/// <summary>
		/// 记录发到服务器上的RnageKey
		/// </summary>
		public string RangeKey
		{
			// Holds the Range header text built in RewriteRequest, for example "bytes=1000-1499".
			get;
			set;
		}
		#endregion
		#region HashValue
		/// <summary>
		/// hash的字符串，用于确定是否整个blocksize都下完了，以防超过部分不写入
		/// </summary>
		public string HashValue
		{
			// Set only when CheckDownloadHash is on: eight lowercase hex digits of the CRC,
			// prefixed "errhash-" when the bytes written differ from BlockSize.
			get;
			set;
		}
		#endregion
		#region TransferCompleted
		/// <summary>
		/// TransferCompleted
		/// </summary>
		public new event EventHandler TransferCompleted;
		#endregion
		#region TransferErrored
		/// <summary>
		/// TransferErrored
		/// </summary>
		public new event EventHandler TransferErrored;
		#endregion
		#region TransferTimeout
		/// <summary>
		/// TransferTimeout
		/// </summary>
		public new event EventHandler TransferTimeout;
		#endregion
		#region TempFile
		/// <summary>
		/// TempFile
		/// </summary>
		private static string tempFile;
		/// <summary>
		/// TempFile
		/// </summary>
		private static string TempFile
		{
			get
			{
				// Resolved lazily to downloading.jpg in the application base directory; this file
				// is copied in when the target does not exist yet.
				if (tempFile == null)
					tempFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"downloading.jpg");
				return tempFile;
			}
		}
		#endregion
		#region Resposne
		/// <summary>
		/// 优化数据连接情况
		/// </summary>
		/// <param name="response"></param>
		protected override void ReadResponse(HttpWebResponse response)
		{
			//日志与响应文件，有可能出错
			if (response.ContentType.ToLower().StartsWith("application/json"))
			{
				// A JSON content type means a result object rather than file bytes, so the base
				// class parses it and nothing is written to disk.
				base.ReadResponse(response);
				return;
			}

			// Bytes written by this response are counted from zero; StartPosition plus
			// OffsetPosition places the write stream.
			this.OffsetPosition = 0;

			// Example: FileSize 25 MiB and BlockSize 10 MiB give 2.5 blocks; with MaxThreadCount 4
			// the cast truncates this to 2, and a file smaller than one block gives 0.
			double blockCount = this.Current.FileSize * 1.0 / this.BlockSize;

			int maxThreadCount = blockCount > this.Current.MaxThreadCount ? this.Current.MaxThreadCount : (int)blockCount;

			// DataCenter must have a value here, or .Value throws InvalidOperationException; the
			// speed also picks the buffer size below.
			var speed = TransferProcessService.GetTransferSpeed(this.DataCenter.Value, false);
			Logger.Info.LogFastV("begin download m: ", this.Current.Filename, this.BlockSize, this.StartPosition,
				this.TransferUID, "speed:" + speed.ToString(), "MaxThread:" + this.Current.MaxThreadCount.ToString());
			var result = new ApiEventArgs<ApiResultBasic<object>>(new ApiResultBasic<object>());
			try
			{
				var dir = Path.GetDirectoryName(this.Current.Filename);
				if (!Directory.Exists(dir))
					Directory.CreateDirectory(dir);

				// Only 200 and 206 carry data; any other status becomes an error result with Code
				// 9999.
				if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.PartialContent)
				{
					//创建文件
					if (!File.Exists(this.Current.Filename))
					{
						// The second check inside the static lock makes parallel blocks of the
						// same file copy the placeholder only once.
						lock (locker)
						{
							if (!File.Exists(this.Current.Filename))
							{
								File.Copy(TempFile, this.Current.Filename, true);
							}
						}
					}

					//读取响应
					using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
					{
						long tpos = 0;
						// Bytes go to the ".dl" companion file, not to Filename; OpenOrCreate with
						// FileShare.ReadWrite lets several items write their own ranges into it at
						// once.
						using (var ms = new FileStream(this.Current.Filename + DownloadingFileExt, FileMode.OpenOrCreate,FileAccess.ReadWrite, FileShare.ReadWrite))
						{
							ms.Position = this.StartPosition + this.OffsetPosition;
							//创建流写入文件
							try
							{
								byte[] buff;
								// Speed 0 selects a 10 MiB buffer (10 << 20 = 10,485,760 bytes);
								// any other speed selects 4 MiB.
								if (speed == 0)
									buff = new byte[10 << 20];
								else
									buff = new byte[4 << 20];
								Stopwatch ws = new Stopwatch();
								if (this.CheckDownloadHash)
								{
									CRC32Hash crc = new CRC32Hash();
									crc.InitCrc32();
									// Each pass writes one read's bytes at the current position,
									// adds them to the CRC and OffsetPosition, and reports
									// progress. It then hands the chunk length and the stopwatch,
									// restarted before the read, to TransferSleep. The loop ends
									// when Read returns 0 or IsPaused turns true.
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
									// A short body, such as 800 bytes of a 1000-byte block, still
									// gets a hash, but marked "errhash-".
									if (this.OffsetPosition == this.BlockSize)
									{
										this.HashValue = s;
									}
									else
									{
										this.HashValue = "errhash-" + s;
									}
									if (LocalStorage.LogPlus)
									{
										Logger.Info.LogFastV("download hash record:", string.Join(",", this.Current.TaskIdList), this.Current.Filename,
											this.OffsetPosition, this.StartPosition.ToShowSizeText(), this.BlockSize.ToShowSizeText(), this.HashValue, "isall:" + (this.OffsetPosition == this.BlockSize).ToString());

									}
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
								// An IOException while reading or writing ends the item with
								// TransferErrored and keeps the message in ErrorMsg. Any other
								// exception throws RestartCallException instead.
								this.ErrorMsg = exs.Message;
								Logger.Error.LogFastV("downloaderror: exexe ", exs.ToString());

								TransferErrored?.Invoke(this, EventArgs.Empty);
								return;
							}
							catch (Exception exe)
							{
								Logger.Error.LogFastV("downloaderror: exexe ", exe.ToString());
								throw new RestartCallException();
							}
							// On pause, OffsetPosition is set to tpos, which stays 0, and the
							// method returns without DoComplate or any event.
							if (this.IsPaused)
							{
								this.OffsetPosition = tpos;
								return;
							}

						}
					}

					// DoComplate runs first. A request that took more than 136 seconds (135000 ms
					// plus one second) then raises TransferTimeout instead of TransferCompleted.
					this.DoComplate(result);
					if (this.HttpUsingTime > TimeSpan.FromMilliseconds(135000) + TimeSpan.FromSeconds(1))
					{
						//如果超出时长后无果就算超时
						TransferTimeout?.Invoke(this, EventArgs.Empty);
					}
					else
					{
						TransferCompleted?.Invoke(this, EventArgs.Empty);
					}
				}
				else
				{
					result.ResultData.Code = 9999;
					this.DoError(result);
				}
			}
			catch (UnauthorizedAccessException)
			{
				//只读文件将无法访问
				this.ErrorCode = 1;
				// ErrorCode 1 with an empty message marks this case for TransferErrored listeners,
				// and no RestartCallException is thrown.
				this.ErrorMsg = "";
				TransferErrored?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				// Other failures outside the read loop, such as directory creation or the file
				// copy, are logged in full and rethrown as RestartCallException.
				Logger.Error.LogFast("downloaderror ex:", new LoggerArgs(new object[] { ex.ToString() }));
				throw new RestartCallException();
			}

		}
		#endregion
		#region BuildWebApiRecordLoggerInfoList
		/// <summary>
		/// 创建webapi记录信息
		/// </summary>
		/// <param name="loglist"></param>
		protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
		{
			base.BuildWebApiRecordLoggerInfoList(loglist);
			loglist.Add("ids:" + string.Join(",", this.Current.TaskIdList) + ",size:" + this.BlockSize.ToShowSizeText()
				+ ",postion:" + this.StartPosition.ToShowSizeText() + ",filename=" + Current.Filename);
		}
		#endregion

		#region RewriteRequest
		/// <summary>
		/// OK
		/// </summary>
		/// <param name="request"></param>
		protected override void RewriteRequest(HttpWebRequest request)
		{
			base.RewriteRequest(request);
			// The Range end is inclusive, hence the minus one: StartPosition 1000 and BlockSize
			// 500 request bytes 1000-1499, exactly 500 bytes.
			request.AddRange(this.StartPosition, this.BlockSize + this.StartPosition - 1);
			this.RangeKey = string.Format("bytes={0}-{1}", this.StartPosition, this.BlockSize + this.StartPosition - 1);

		}
		#endregion

		private static object locker = new object();
		#region DownloadErrored
		/// <summary>
		/// DownloadErrored
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownloadFrameItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
		{
			// Logs only the first task id, then forwards every error result to TransferErrored.
			Logger.Info.LogModelListV(new List<LogBodyModel>
			{
				new LogBodyModel("DownloadError:  "),
				new LogBodyModel(true, "TaskId: {0}, FrameIndex: {1}, FName: {2}，ErrorCode:{3}，Msg:{4}",
					this.Current.TaskIdList.FirstOrDefault(), this.FrameIndex,
					this.Current.Filename, e.ResultData.Code, e.ResultData.Msg)
			});
			this.TransferErrored?.Invoke(this, EventArgs.Empty);

		}
		#endregion

		/// <inheritdoc />
		TimeSpan ITransferItem.HttpUsingTime => this.HttpUsingTime;

		/// <inheritdoc />
		int? ITransferItem.DataCenter
		{
			get => this.DataCenter;
			set => this.DataCenter = value;
		}
		/// <summary>
		/// 检查Hash
		/// </summary>
		public bool CheckDownloadHash { get; set; }
	}


	/// <summary>
	/// Sends a SubUserDownloadSizeModel to the filesize endpoint and expects a nullable long back,
	/// with a 30-second request timeout.
	/// </summary>
	public class CheckDownloadSizeItem : ApiBasicItemJson<long?, SubUserDownloadSizeModel>, ICanServerItem
	{
		/// <inheritdoc />
		public CheckDownloadSizeItem()
		{
			this.Url = "api/v1/quavera/task/filesize";
			this.RequestTimeout = 30000;
		}

		/// <summary>
		/// A ZeroCount above zero makes PreStart block the calling thread for 5 seconds after the
		/// base preparation.
		/// </summary>
		public int ZeroCount { get; set; }
		protected override void PreStart()
		{
			base.PreStart();
			if (this.ZeroCount > 0)
				Thread.Sleep(5000);
		}

		/// <inheritdoc />
		protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
		{
			base.BuildWebApiRecordLoggerInfoList(loglist);
			// The queried path is added both to the request log entries and to the web-exception
			// entries.
			loglist.Add("path:" + this.SendData.FilePath);
		}

		/// <inheritdoc />
		protected override void BuildWebException(List<object> list)
		{
			base.BuildWebException(list);
			list.Add(this.SendData.FilePath);
		}


		/// <inheritdoc />
		public int Server { get; set; }
	}


	/// <summary>
	/// Request body for CheckDownloadSizeItem; its FilePath also appears in that item's logs.
	/// </summary>
	public class SubUserDownloadSizeModel
	{
		public long SubUserID { get; set; }

		public string FilePath { get; set; }
	}
}
