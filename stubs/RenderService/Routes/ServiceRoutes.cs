// Stand-in for the rendering service (not the real service): what the clients read of the service
// itself. The adverts, the emoji packs (version, list and the pack zips), the settings of the 96
// render pack and of the night discount, the line proposed for the caller's network, the data
// centres (one: this stand-in, at the address it was called on), the upload of a client's log
// packet and the timing records of transfers (Store.Service.cs). The /stub/ route puts adverts in.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class ServiceRoutes
    {
        public static void MapServiceRoutes(this WebApplication app, Store store)
        {
            app.MapGet("/api/v1/ad/get", () => Reply.Ok(store.Adverts()));

            app.MapGet("/emoji-version.json", () => Reply.Ok(Store.EmojiVersion));

            // The list of packs, as the text of the clients' emojis.json.
            app.MapGet("/emojisconfig.json", () => Reply.Ok(Store.EmojiConfig()));

            // A pack's zip, "<key>.zip".
            app.MapGet("/emojis/{file}", (string file) =>
            {
                var zip = file.EndsWith(".zip") ? Store.EmojiZip(file.Substring(0, file.Length - 4)) : null;
                return zip == null ? Results.NotFound() : Results.File(zip, "application/zip", file);
            });

            // The 96 render pack is on sale here (api/v1/pay/weixinpay/buyrender96time).
            app.MapGet("/api/v1/quavera/task/render96/setting", () => Reply.Ok(new Dictionary<string, string> { ["96.render.time.can.buy"] = "true" }));

            // The stand-in gives no night discount.
            app.MapGet("/api/v1/quavera/task/nightmode/setting/get", () =>
                Reply.Ok(new { Enabled = false, Discount = 100, SubmitStartTime = "22:00", SubmitEndTime = "23:59" }));

            // The line for the caller's network: the stand-in has one, the default (ISPToUse 0).
            app.MapGet("/api/v1/geoip/isp", (HttpContext context) =>
                Reply.Ok(new { ISPName = "本机", ISPFullName = "本机", ISPType = 0, ISPToUse = 0, IP = context.Connection.RemoteIpAddress?.ToString() }));

            // The data centres: one, numbered 1 as the tasks' data centre, reached at the address
            // this call came to.
            app.MapGet("/api/v1/quavera/serverinfo/datacenter/all", (HttpRequest req) => Reply.Ok(new[]
            {
                new
                {
                    Id = 1,
                    NotAvailable = false,
                    Deleted = false,
                    PowerOff = false,
                    UserPort = req.Host.Port ?? 80,
                    Interfaces = new[] { new { IP = req.Host.Host, ISP = 0, MaxDownload = 100, MaxUpload = 100, TXBPS = 0, RXBPS = 0 } },
                    Database = new { StatusOK = true, NotAvailable = false },
                },
            }));

            // A client's log packet, the body: query username, filename, time.
            app.MapPost("/api/v1/crashreport/upload", async (HttpRequest req) =>
            {
                var ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                if (ms.Length == 0 || string.IsNullOrEmpty(req.Query["filename"]))
                {
                    return Reply.Error(Store.MissingParameter, "缺少文件");
                }
                store.AddLogPacket(req.Query["username"], req.Query["filename"], ms.ToArray());
                return Reply.Ok(null);
            });

            // The timing record of a finished transfer of the signed-in user.
            app.MapPost("/api/v1/quavera/task/transfer/record/add", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                store.AddTransferRecord(user, body ?? new JsonObject());
                return Reply.Ok(null);
            });

            // Test route: adverts, [{AdvertModel fields: AppType, ShowPosition, Enable, NavigateUrl,
            // ConditionModel, ...}]; answers all adverts with their ids.
            app.MapPost("/stub/adverts", (JsonArray body) => Reply.Ok(store.AddAdverts(body)));
        }
    }
}
