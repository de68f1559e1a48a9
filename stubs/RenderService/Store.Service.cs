// Stand-in for the rendering service (not the real service): what the clients read of the service
// itself, kept in memory. The adverts (as a /stub/ route puts them), the emoji packs of the
// support mails (one pack of blank placeholder pictures), the service's own settings (the 96
// render pack is on sale, no night discount), the clients' log packets and the timing records of
// their transfers.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// Version of the emoji packs: the clients fetch them again when it grows.
        /// </summary>
        public const int EmojiVersion = 1;

        /// <summary>
        /// The emoji pack: its key, name and the keys of its (blank) pictures.
        /// </summary>
        public const string EmojiPackKey = "kx", EmojiPackName = "默认";
        public static readonly string[] EmojiKeys = { "1", "2", "3" };

        private readonly List<JsonObject> adverts = new List<JsonObject>();
        private readonly List<(string Username, string Filename, byte[] Bytes)> logPackets = new List<(string, string, byte[])>();
        private readonly List<JsonObject> transferRecords = new List<JsonObject>();
        private long lastAdvertId = 0;

        public List<JsonObject> AddAdverts(JsonArray array)
        {
            lock (sync)
            {
                foreach (var item in array.OfType<JsonObject>())
                {
                    var advert = (JsonObject)item.DeepClone();
                    advert["Id"] ??= ++lastAdvertId;
                    adverts.Add(advert);
                }
                return Copies(adverts);
            }
        }

        public List<JsonObject> Adverts()
        {
            lock (sync)
            {
                return Copies(adverts);
            }
        }

        /// <summary>
        /// The list of emoji packs as the clients' emojis.json holds it (sizes as "width,height").
        /// </summary>
        public static string EmojiConfig() => new JsonArray(new JsonObject
        {
            ["Key"] = EmojiPackKey,
            ["Name"] = EmojiPackName,
            ["Desc"] = EmojiPackName,
            ["SizeInSelectPanel"] = "32,32",
            ["SizeInChatWnd"] = "24,24",
        }).ToJsonString();

        /// <summary>
        /// The zip of a pack: "key.json", the list of its pictures, and each picture as
        /// "key/picture.png".
        /// </summary>
        public static byte[] EmojiZip(string key)
        {
            if (key != EmojiPackKey)
            {
                return null;
            }
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                var list = new JsonArray(EmojiKeys.Select(m => (JsonNode)new JsonObject { ["Key"] = m, ["Name"] = m, ["Type"] = "Png" }).ToArray());
                using (var entry = archive.CreateEntry(key + ".json").Open())
                {
                    entry.Write(Encoding.UTF8.GetBytes(list.ToJsonString()));
                }
                foreach (var name in EmojiKeys)
                {
                    using var entry = archive.CreateEntry(key + "/" + name + ".png").Open();
                    entry.Write(BlankPng(24, 24));
                }
            }
            return zip.ToArray();
        }

        /// <summary>
        /// A white picture: the placeholder of missing art.
        /// </summary>
        private static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width + 1) * height];
            Array.Fill(raw, (byte)255);
            for (int y = 0; y < height; y++)
            {
                raw[y * (width + 1)] = 0;
            }
            return GreyPng(raw, width, height);
        }

        public void AddLogPacket(string username, string filename, byte[] bytes)
        {
            lock (sync)
            {
                logPackets.Add((username, filename, bytes));
            }
        }

        public void AddTransferRecord(UserRecord user, JsonObject record)
        {
            lock (sync)
            {
                var row = (JsonObject)record.DeepClone();
                row["owner"] = user.Id;
                row["time"] = Now();
                transferRecords.Add(row);
            }
        }
    }
}
