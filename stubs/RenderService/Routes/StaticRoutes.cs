// Stand-in for the rendering service (not the real service): the static JSON files on the API
// host. The maintenance notices (server_repair_online.json, server_repair_sandbox.json) are
// computed from the maintenance windows a /stub/ route sets; any other file is served as a
// /stub/ route has put it, in the reply shape {"error":0,"data":...}, and is 404 until then.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class StaticRoutes
    {
        public static void MapStaticRoutes(this WebApplication app, Store store)
        {
            app.MapGet("/server_repair_online.json", () => Reply.Ok(store.CurrentMaintenance(false, DateTimeOffset.Now.ToUnixTimeSeconds())));

            app.MapGet("/server_repair_sandbox.json", () => Reply.Ok(store.CurrentMaintenance(true, DateTimeOffset.Now.ToUnixTimeSeconds())));

            app.MapGet("/{name}.json", (string name) =>
                store.TryGetStaticFile(name + ".json", out var data) ? Reply.Ok(data) : Results.NotFound());

            // Test route: the maintenance windows, {sandbox, windows: [{RepairTime, TimeSpan,
            // AdvanceTip, TipMsg}]}; they replace the earlier ones.
            app.MapPost("/stub/maintenance", (JsonObject body) =>
            {
                store.SetMaintenances((bool?)body["sandbox"] ?? false, body["windows"] as JsonArray ?? new JsonArray());
                return Reply.Ok(null);
            });

            // Test route: a static file, {file: "RechargeTime.json", data: ...}; data null removes it.
            // A file of a folder ("plugin_setup/....json") is read through api/v1/quavera/task/json/get.
            app.MapPost("/stub/static", (JsonObject body) =>
            {
                var file = ((string)body["file"])?.TrimStart('/');
                if (string.IsNullOrEmpty(file) || !file.EndsWith(".json"))
                {
                    return Reply.Error(1, "file must name a .json file");
                }
                store.PutStaticFile(file, body["data"]);
                return Reply.Ok(null);
            });
        }
    }
}
