/*
 * Checks a remote emoji version number on a background thread. When that number is higher than the
 * one in version.txt, it saves the pack config as emojis.json, then downloads and unzips each pack
 * whose Key.json is missing. Control moves through completion handlers: DoUpdateEmojiVersion
 * requests the version, GetEmojiVersionItem_Complated compares it and requests the config, and
 * GetEmojiConfigItem_Complated fetches the packs and records the version, with pendingEmojiVersion
 * carrying the number between the two handlers. Lookups read the same folder, loading JSON lazily
 * into static caches, and GetEmojiFilename(content) turns a "pack/item" string into an image path
 * and display info.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.Zip;
using GARLEZO.Renders.Services.Extends;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;

namespace GARLEZO.Renders.Services.Emojis
{
    /// <summary>
    /// Downloads emoji packs into the local app data emojis folder and looks up their images. The
    /// caches are static and not locked.
    /// </summary>
    public static class EmojiService
    {
        /// <summary>
        /// Caches each pack's item list by pack key, filled by GetEmojiList; entries are never
        /// replaced or removed here, so a later update to a Key.json on disk is not picked up.
        /// </summary>
        private static Dictionary<string, List<EmojiItemModel>> EmojiMap = new Dictionary<string, List<EmojiItemModel>>();
        private static string emojifolder;
        private static string EmojiFolderPath
        {
            get
            {
                if (emojifolder == null)
                {
                    // Built once and reused; if USERPROFILE is unset, GetEnvironmentVariable
                    // returns null and Path.Combine throws ArgumentNullException.
                    emojifolder = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "appdata", "local", "GARLEZO.Client", "emojis");
                }
                return emojifolder;
            }
        }
        public static void InitUpdate()
        {
            Thread thread = new Thread(DoUpdateEmojiVersion);
            // A background thread does not keep the process alive, so the app can exit while an
            // update is still running.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void DoUpdateEmojiVersion()
        {
            if (!Directory.Exists(EmojiFolderPath))
            {
                Directory.CreateDirectory(EmojiFolderPath);
            }

            ApiBasicItemResultData<int> item = new ApiBasicItemResultData<int>
            {
                Host = "https://content.example/",

                Url = $"/emoji-version.json"
            };
            // The setting GARLEZO_API_HOST, when set, takes the place of the emoji host (here and below).
            item.Host = ApiBasic.SettingHost ?? item.Host;
            item.Complated += GetEmojiVersionItem_Complated;
            item.Start();
        }

        /// <summary>
        /// Lets version.txt record the exact remote number that started this download round.
        /// </summary>
        private static int pendingEmojiVersion;

        private static void GetEmojiVersionItem_Complated(object sender, ApiEventArgs<ApiResultBasic<int>> e)
        {
            var filename = Path.Combine(EmojiFolderPath, "version.txt");
            // Only a missing version.txt keeps -1, so a remote version of 0 or more counts as
            // newer; a failed TryParse resets currentVersion to 0, so a remote version of 0 is
            // then not newer.
            int currentVersion = -1;
            if (File.Exists(filename))
            {
                var t = File.ReadAllText(filename);
                if (!int.TryParse(t, out currentVersion))
                {
                    Logger.Error.LogFastV("emoji version err:", t);
                }
            }

            // The version is written only after the config and packs have been downloaded, so a
            // failed download is tried again later.
            if (e.ResultData.Data > currentVersion)
            {
                pendingEmojiVersion = e.ResultData.Data;

                ApiBasicItemResultData<string> item = new ApiBasicItemResultData<string>
                {
                    Url = $"/emojisconfig.json",
                    Host = "https://content.example/"
                };
                item.Host = ApiBasic.SettingHost ?? item.Host;
                item.Complated += GetEmojiConfigItem_Complated;
                item.Start();
            }
        }

        /// <summary>
        /// async void: exceptions after an await are still caught here, but callers cannot wait for
        /// completion.
        /// </summary>
        private async static void GetEmojiConfigItem_Complated(object sender, ApiEventArgs<ApiResultBasic<string>> e)
        {
            // Holds a label for the last step reached; the catch logs this label rather than the
            // exception.
            string error = "";
            try
            {
                error = "写入emojis.json";
                // Saved before parsing so EmojiPacketList can reload the config on a later start
                // without the network.
                File.WriteAllText(Path.Combine(EmojiFolderPath, "emojis.json"), e.ResultData.Data);

                // Replaces the cached list, so lookups use the new config straight away.
                emojiPacketList = JsonConvert.DeserializeObject<List<EmojiPacketModel>>(e.ResultData.Data);
                error = "emoji_packetlist" + e.ResultData.Data;
                if (emojiPacketList.Count > 0)
                {
                    HttpClient emojiDownloader = new HttpClient();
                    // The trailing slash makes the relative name resolve beneath this folder, e.g.
                    // key "wqb" becomes emojis/wqb.zip under the host.
                    emojiDownloader.BaseAddress = new Uri("https://content.example/emojis/");
                    if (ApiBasic.SettingHost != null)
                    {
                        // SettingHost is joined as plain text, so it needs a trailing "/" for
                        // "emojis/" to become its own path segment.
                        emojiDownloader.BaseAddress = new Uri(ApiBasic.SettingHost + "emojis/");
                    }
                    foreach (EmojiPacketModel item in emojiPacketList)
                    {
                        // Key becomes a file and zip name, so anything that is not a plain file
                        // name is skipped.
                        if (!IsPlainFileName(item.Key))
                        {
                            Logger.Error.LogFastV("emoji key err:", item.Key);
                            continue;
                        }
                        // A pack is downloaded only when its Key.json is missing; updated packs
                        // under an existing key are not fetched again.
                        if (!File.Exists(Path.Combine(EmojiFolderPath, item.Key + ".json")))
                        {
                            error = "emoji download" + item.Key;
                            // Packs download one at a time; an exception ends the loop, skips the
                            // remaining packs and leaves version.txt unchanged, so the next update
                            // run starts over.
                            var stream = await emojiDownloader.GetStreamAsync(item.Key + ".zip");
                            error = "emoji complate" + item.Key;
                            // Extracts into the emojis folder itself; the existence check above
                            // and GetEmojiList look for Key.json there, and GetEmojiFilename looks
                            // for images in a Key subfolder.
                            ZipFile.UnzipFiles(stream, EmojiFolderPath);
                        }
                    }
                }
                // Reached only when every needed pack has been unpacked; an empty pack list writes
                // it at once.
                File.WriteAllText(Path.Combine(EmojiFolderPath, "version.txt"), pendingEmojiVersion.ToString());
            }
            catch (Exception)
            {
                Logger.Error.LogFastV("emoji error", error);
            }
        }

        private static bool IsPlainFileName(string name)
        {
            // Path.GetInvalidFileNameChars includes the directory separators, so "../x" or "a/b"
            // is rejected and a key cannot reach outside the emojis folder.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        private static List<EmojiPacketModel> emojiPacketList;
        /// <summary>
        /// Reads emojis.json on first use. This throws if no update has written it yet.
        /// </summary>
        public static List<EmojiPacketModel> EmojiPacketList
        {
            get
            {
                if (emojiPacketList == null)
                {
                    emojiPacketList = JsonConvert.DeserializeObject<List<EmojiPacketModel>>(File.ReadAllText(Path.Combine(EmojiFolderPath, "emojis.json")));
                }
                return emojiPacketList;
            }
        }

        public static List<EmojiItemModel> GetEmojiList(string key)
        {
            List<EmojiItemModel> list = null;
            // A missing Key.json throws FileNotFoundException before anything is cached, so a
            // later call tries the file again.
            if (!EmojiMap.TryGetValue(key, out list))
            {
                var file = Path.Combine(EmojiFolderPath, key + ".json");
                EmojiMap[key] = list = JsonConvert.DeserializeObject<List<EmojiItemModel>>(File.ReadAllText(file));
            }
            return list;
        }

        public static string GetEmojiFilename(string key, EmojiItemModel m)
        {
            // Example: key "wqb", Key "1", Type Jpg gives emojis\wqb\1.jpg.
            return Path.Combine(EmojiFolderPath, key, m.Key + "." + m.Type.ToString().ToLower());
        }
        /// <summary>
        /// Keyed by the whole content string and filled only on a match, so strings that match
        /// nothing rescan the packet list on every call.
        /// </summary>
        private static Dictionary<string, EmojiShowInfoModel> cacheEmoji = new Dictionary<string, EmojiShowInfoModel>();

        /// <summary>
        /// emoji
        /// </summary>
        public static EmojiShowInfoModel GetEmojiFilename(string content)
        {
            EmojiShowInfoModel info = null;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            if (content != null && cacheEmoji.TryGetValue(content, out info))
            {
                return info;
            }
            if (string.IsNullOrEmpty(content) || !content.Contains("/"))
            {
                return null;
            }
            // For example, "wqb/1" gives ["wqb", "1"]; any parts after the second are ignored.
            var data = content.Split(new char[] { '/' });
            // Uses EmojiPacketList, which loads the packet list from disk on first use.
            foreach (EmojiPacketModel item in EmojiPacketList)
            {
                if (item.Key == data[0])
                {
                    var list = GetEmojiList(item.Key);
                    foreach (EmojiItemModel citem in list)
                    {
                        if (citem.Key == data[1])
                        {
                            var file = GetEmojiFilename(data[0], citem);
                            var ret = new EmojiShowInfoModel()
                            {
                                Filename = file,
                                ShowSize = item.SizeInChatWnd,
                                Name= item.Name,
                            };
                            cacheEmoji[content] = ret;
                            return ret;
                        }

                    }
                    // The first pack with a matching key ends the search, so an item missing from
                    // that pack returns null even if a later pack has the same key.
                    break;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// ShowSize comes from the pack's SizeInChatWnd, so every item in one pack shares the same
    /// display size.
    /// </summary>
    public class EmojiShowInfoModel
    {
        public string Filename { get; set; }
        public Size ShowSize { get; set; }

        public string Name { get; set; }

    }
}
