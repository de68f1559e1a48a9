// Stand-in for the rendering service (not the real service): the clients' websocket sessions,
// kept in memory, each keyed by the query its client sent (username, userid, appversion).
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;

namespace RenderService
{
    public partial class Store
    {
        private readonly List<WebSocketSession> webSockets = new List<WebSocketSession>();

        public WebSocketSession AddWebSocket(WebSocket socket, Dictionary<string, string> query)
        {
            var session = new WebSocketSession(socket, query);
            lock (sync)
            {
                webSockets.Add(session);
            }
            return session;
        }

        public void RemoveWebSocket(WebSocketSession session)
        {
            lock (sync)
            {
                webSockets.Remove(session);
            }
        }

        /// <summary>
        /// The open sessions of a user, or of everybody when username is null.
        /// </summary>
        public List<WebSocketSession> GetWebSockets(string username)
        {
            lock (sync)
            {
                return webSockets.Where(m => username == null || m.Query.GetValueOrDefault("username") == username).ToList();
            }
        }
    }

    /// <summary>
    /// One connected client: the replies it sends are queued until a push takes them.
    /// </summary>
    public class WebSocketSession
    {
        private readonly SemaphoreSlim pushing = new SemaphoreSlim(1, 1);

        public WebSocket Socket { get; }

        public Dictionary<string, string> Query { get; }

        public Channel<string> Replies { get; } = Channel.CreateUnbounded<string>();

        public WebSocketSession(WebSocket socket, Dictionary<string, string> query)
        {
            Socket = socket;
            Query = query;
        }

        /// <summary>
        /// Sends a message and waits for the client's reply: null when none comes in time or the
        /// socket is gone.
        /// </summary>
        public async Task<string> PushAsync(string message, TimeSpan timeout)
        {
            await pushing.WaitAsync();
            try
            {
                await Socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                using var cancel = new CancellationTokenSource(timeout);
                return await Replies.Reader.ReadAsync(cancel.Token);
            }
            catch (Exception e) when (e is OperationCanceledException || e is WebSocketException || e is ChannelClosedException)
            {
                return null;
            }
            finally
            {
                pushing.Release();
            }
        }
    }
}
