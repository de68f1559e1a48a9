// Stand-in for the rendering service (not the real service): a small web API on one port that
// keeps its data in memory and answers the clients' requests from it, in the service's reply
// shape {"error": code, "errormsg": text, "data": ...}. Routes under /stub/ are for tests and
// setup only: they put data in, as the service's own back office would.
using System.Text.Json;
using System.Text.Json.Nodes;
using RenderService;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
app.UseWebSockets();
var store = new Store();

// The version list of a client or plugin type, newest first: type, [apptype], [count], [level].
app.MapGet("/api/v1/version/client/get", (HttpRequest req) =>
{
    if (!int.TryParse(req.Query["type"], out var type))
    {
        return Reply.Error(1, "缺少参数 type");
    }
    int? appType = int.TryParse(req.Query["apptype"], out var at) ? at : null;
    int count = int.TryParse(req.Query["count"], out var c) ? c : 1;
    string level = req.Query["level"];
    var list = store.GetVersions(type, appType, level, count);
    return list == null ? Reply.Error(2, "未知的客户端类型") : Reply.Ok(list);
});

// Adds versions: a JSON array of {type, apptype, level, version, log, must, file, size, testmode, updatetime, software}.
app.MapPost("/stub/versions", async (HttpRequest req) =>
{
    var array = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) as JsonArray;
    store.AddVersions(array);
    return Reply.Ok(array.Count);
});

// The uninstaller's exit survey.
app.MapPost("/api/v1/aaa/uninstall/info", async (HttpRequest req) =>
{
    store.AddUninstallInfo(JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()));
    return Reply.Ok(null);
});

app.MapWebSocketRoutes(store);
app.MapAccountRoutes(store);
app.MapProfileRoutes(store);
app.MapMailRoutes(store);
app.MapSubuserRoutes(store);
app.MapStaticRoutes(store);
app.MapMoneyRoutes(store);
app.MapTaskRoutes(store);
app.MapPluginRoutes(store);
app.MapClientRoutes(store);
app.MapPictureRoutes(store);
app.MapAchievementRoutes(store);
app.MapVideoRoutes(store);
app.MapServiceRoutes(store);
app.Run();
