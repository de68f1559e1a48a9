using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Extends;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// Rules of downloading the results of a task: how long they stay downloadable, the names of
    /// the saved files and folders, and the data centers whose downloads are always hash checked.
    /// </summary>
    public static class DownloadTaskService
    {
        /// <summary>
        /// Results of a task can be downloaded for this long after the task was created.
        /// </summary>
        private static readonly TimeSpan DownloadableTimeSpan = TimeSpan.FromDays(14);

        /// <summary>
        /// Characters a value may not bring into a file or folder name (Windows' rules); each
        /// becomes '_'.
        /// </summary>
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private static readonly object hashConfigLocker = new object();
        private static AliyunHashConfigModel hashConfig;
        private static DateTime hashConfigLoadTime;

        /// <summary>
        /// False once the task (createTime: the service's seconds) is older than
        /// DownloadableTimeSpan; the service no longer keeps its results then.
        /// </summary>
        public static bool CheckTaskCanDownload(long createTime)
        {
            return DateTime.Now - createTime.GetDateTime() <= DownloadableTimeSpan;
        }

        /// <summary>
        /// Suffix of the download folder of a task: "_s" in the sandbox, so its files stay apart
        /// from the live service's, as the transfer folders do.
        /// </summary>
        public static string GetDownloadTaskFolderExName()
        {
            return (Application.Current.GetApp()?.IsSandBox ?? false) ? "_s" : "";
        }

        /// <summary>
        /// True when the data center's downloads must always be hash checked, as the service's
        /// static "/aliyunhashconfig.json" says (read on first use and again after ten minutes; the
        /// last one read holds, none read is false).
        /// </summary>
        public static bool MustDownloadHash(int dc)
        {
            AliyunHashConfigModel config;
            lock (hashConfigLocker)
            {
                if (DateTime.Now - hashConfigLoadTime > TimeSpan.FromMinutes(10))
                {
                    var item = new ApiBasicItemResultData<AliyunHashConfigModel>
                    {
                        Url = "/aliyunhashconfig.json",
                        IsGnore404 = true,
                        IsGnoreWebException = true
                    };
                    item.Errored += (s, e) => { };
                    item.Exception += (s, e) => { };
                    item.StartSync();
                    hashConfigLoadTime = DateTime.Now;
                    if (item.Result != null && item.Result.IsSuccess() && item.Result.Data != null)
                    {
                        hashConfig = item.Result.Data;
                    }
                }
                config = hashConfig;
            }
            if (config?.DataCenterConfigs == null)
            {
                return false;
            }
            return config.DataCenterConfigs.TryGetValue(dc, out var dcConfig) && dcConfig != null && dcConfig.MustHash;
        }

        /// <summary>
        /// The name of a downloaded file (or folder) from a name template (TextTemplateEngine) and
        /// the task m. The template can use:
        /// RawFileName and Ext (the server file's name without and with only its extension),
        /// IsGamma (the file lies in a "gamma" folder of the results), TaskName, ShowId, Id,
        /// OutputName (the task's output file name), Channel (the render element part of the file
        /// name between OutputName and the frame number, undefined when there is none), Camera,
        /// Layer, Take, CreateTime (a DateTime), Index (index, e.g. "&lt;Index:D4&gt;"),
        /// SameFilenameCount (defined from the second file that gets the same name through
        /// samerenamemap, counting 1, 2, ...) and the task's Properties. Values are cleaned of
        /// characters a file name cannot hold.
        /// With changeFileName false the server file's own name is returned. path is the
        /// folder below the task's folder that the file belongs in ("gamma" for gamma files), or
        /// null. Returns null when the template is malformed.
        /// </summary>
        public static string CalcFilenameFormat2(string format, bool changeFileName, string rawFilename, out string path
            , int index = 0, IRenderTaskVM m = null, Dictionary<string, int> samerenamemap = null)
        {
            rawFilename = (rawFilename ?? "").Replace('\\', '/');
            int slash = rawFilename.LastIndexOf('/');
            string name = rawFilename.Substring(slash + 1);
            bool isGamma = slash > 0 && rawFilename.Substring(0, slash).Split('/').Any(m2 => string.Equals(m2, "gamma", StringComparison.OrdinalIgnoreCase));
            path = isGamma ? "gamma" : null;
            if (!changeFileName)
            {
                return name;
            }

            string ext = System.IO.Path.GetExtension(name);
            string rawName = name.Substring(0, name.Length - ext.Length);
            var data = new Dictionary<string, object>();
            if (m?.Properties != null)
            {
                foreach (var kv in m.Properties)
                {
                    data[kv.Key] = SafeName(kv.Value);
                }
            }
            data["RawFileName"] = SafeName(rawName);
            data["Ext"] = SafeName(ext);
            data["IsGamma"] = isGamma;
            data["Index"] = index;
            if (m != null)
            {
                data["Id"] = m.Id;
                data["TaskName"] = SafeName(m.TaskName);
                data["ShowId"] = SafeName(m.ShowId);
                data["Camera"] = SafeName(m.Camera);
                data["Layer"] = SafeName(m.Layer);
                data["Take"] = SafeName(m.Take);
                data["CreateTime"] = m.CreateTime.GetDateTime();
                if (m.OutputFilename != null)
                {
                    data["OutputName"] = SafeName(m.OutputFilename);
                    string channel = GetChannel(rawName, m.OutputFilename);
                    if (!string.IsNullOrEmpty(channel))
                    {
                        data["Channel"] = SafeName(channel);
                    }
                }
            }

            try
            {
                var engine = new TextTemplateEngine(format ?? "");
                string result = engine.Complie(data);
                if (samerenamemap != null)
                {
                    string key = (path == null ? "" : path + "/") + result;
                    samerenamemap.TryGetValue(key, out int count);
                    samerenamemap[key] = count + 1;
                    if (count > 0)
                    {
                        data["SameFilenameCount"] = count;
                        result = engine.Complie(data);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error.LogFastV("download name template error:", format, rawFilename, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// The render element part of a file name: what lies between the output name and the
        /// frame number, without separators. "out_Reflection0001" with output "out" gives
        /// "Reflection"; "out0001" gives "". Null when the name does not start with the output
        /// name.
        /// </summary>
        private static string GetChannel(string rawName, string outputName)
        {
            if (!rawName.StartsWith(outputName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string rest = rawName.Substring(outputName.Length).TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            return rest.Trim('_', '.', '-', ' ');
        }

        private static string SafeName(string value)
        {
            if (value == null)
            {
                return null;
            }
            foreach (var c in InvalidNameChars)
            {
                value = value.Replace(c, '_');
            }
            return value;
        }
    }
}
