using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Renders.WebItems.Profiles;
using SolreRa.Shared.Recorder;
using System;
using System.IO;

namespace GARLEZO.Renders.Services.WebSockets
{
    /// <summary>
    /// Requests of the service to the client ("control"): GetLogs packs the client's logs of the
    /// last OffsetDay days and uploads the pack.
    /// </summary>
    public class ControlController : ControllerBasic
    {
        /// <summary>
        /// Replies an error (and shows nothing) when the logs cannot be packed or uploaded.
        /// </summary>
        public object GetLogs(LogGetterModel model)
        {
            try
            {
                var config = LogConfigModel.Default;
                var file = Path.Combine(Path.GetTempPath(), $"{config.LogName}_{DateTime.Now:yyyyMMddHHmmss}_{model.OffsetDay}.klogpkg");
                LoggerPacket.Packet(config.LogPath, config.LogName, model.OffsetDay, file);
                var item = new UploadErrorLogZipItem
                {
                    Username = ApiBasic.S_LoginnedUserName,
                    Filename = Path.GetFileName(file),
                    Time = DateTime.Now.GetServerTime().ToString(),
                    LogFileName = file,
                };
                item.Errored += (s, e) => { };
                item.Exception += (s, e) => { };
                item.StartSync();
                if (item.Result == null)
                {
                    return Error("log upload failed");
                }
                return item.Result.IsSuccess() ? Success() : Error(item.Result.GetErrorMsg());
            }
            catch (Exception e)
            {
                Logger.Error.LogFastV("logs not sent:", e.ToString());
                return Error(e.Message);
            }
        }
    }
}
