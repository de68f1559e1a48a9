// Stand-in for the rendering service (not the real service): the websocket that pushes
// {"controller","action","data"} messages to the clients, whose replies are
// {"error","errormsg","data"}, and the test route that sends such a push.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class WebSocketRoutes
    {
        public static void MapWebSocketRoutes(this WebApplication app, Store store)
        {
            // The client's socket; its query (username, userid, appversion) keys the session.
            app.Map("/api/v1/ws", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                var session = store.AddWebSocket(socket, context.Request.Query.ToDictionary(m => m.Key, m => m.Value.ToString()));
                try
                {
                    var buffer = new byte[8192];
                    while (true)
                    {
                        using var message = new MemoryStream();
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                            break;
                        }
                        session.Replies.Writer.TryWrite(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
                catch (WebSocketException)
                {
                }
                finally
                {
                    store.RemoveWebSocket(session);
                    session.Replies.Writer.TryComplete();
                }
            });

            // Pushes {controller, action, data} to the sessions of "username" (all sessions when it
            // is absent); answers the clients' replies, one per session (null when none came).
            app.MapPost("/stub/push", async (HttpRequest req) =>
            {
                var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) as JsonObject;
                var message = new JsonObject
                {
                    ["controller"] = body["controller"]?.DeepClone(),
                    ["action"] = body["action"]?.DeepClone(),
                    ["data"] = body["data"]?.DeepClone(),
                }.ToJsonString();
                var replies = new JsonArray();
                foreach (var session in store.GetWebSockets((string)body["username"]))
                {
                    var reply = await session.PushAsync(message, TimeSpan.FromSeconds(10));
                    replies.Add(reply == null ? null : JsonNode.Parse(reply));
                }
                return Reply.Ok(replies);
            });
        }
    }
}
