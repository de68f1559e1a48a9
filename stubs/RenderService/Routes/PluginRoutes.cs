// Stand-in for the rendering service (not the real service): the download of plugin packages. A
// plugin version's "file" (see /stub/versions) names /plugins/{name}; the file is served as a
// /stub/ route has put it, and is 404 until then.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class PluginRoutes
    {
        public static void MapPluginRoutes(this WebApplication app, Store store)
        {
            app.MapGet("/plugins/{name}", (string name) =>
            {
                var content = store.GetPluginFile(name);
                return content == null ? Results.NotFound() : Results.File(content, "application/zip", name);
            });

            // Test route: a plugin file, {file: "kx_picture_plugin.zip", base64: "..."}.
            app.MapPost("/stub/plugins", (JsonObject body) =>
            {
                var file = (string)body["file"];
                if (string.IsNullOrEmpty(file) || file.Contains('/'))
                {
                    return Reply.Error(1, "file must name a file");
                }
                store.PutPluginFile(file, Convert.FromBase64String((string)body["base64"] ?? ""));
                return Reply.Ok(null);
            });
        }
    }
}
