using GARLEZO.Basic.Services.WebApis;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.WebSockets
{
    /// <summary>
    /// Base of the controllers that handle the service's pushes. BeginClient keeps a websocket to
    /// the service open; each message {"controller","action","data"} goes to the action of every
    /// controller of that name in the loaded assemblies, with data deserialized into the action's
    /// parameter, and the action's reply goes back as {"error","errormsg","data"}.
    /// </summary>
    public abstract class ControllerBasic
    {
        /// <summary>
        /// Path of the websocket on the service's host.
        /// </summary>
        private const string SocketPath = "api/v1/ws";

        /// <summary>
        /// Wait before connecting again after a drop or a failed connect.
        /// </summary>
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Error code of a reply whose controller or action does not exist.
        /// </summary>
        private const int NotExists = 2;

        /// <summary>
        /// Error code of a reply whose action failed.
        /// </summary>
        private const int ActionFailed = -1;

        private static readonly object sync = new object();

        /// <summary>
        /// Stops the running client when BeginClient starts another.
        /// </summary>
        private static CancellationTokenSource running;

        /// <summary>
        /// Controller types by route name, from the assemblies scanned so far.
        /// </summary>
        private static readonly Dictionary<string, List<Type>> controllers = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        /// <summary>
        /// Last session switch Windows reported (lock, logoff, unlock...).
        /// </summary>
        public static SessionSwitchReason SessionSwitchReason { get; private set; }

        static ControllerBasic()
        {
            SystemEvents.SessionSwitch += (s, e) => SessionSwitchReason = e.Reason;
        }

        /// <summary>
        /// Opens the websocket for the logged-in user, the query sent with it, and keeps it open
        /// until an action returns a WebSocketControllerException; a client begun before is ended.
        /// </summary>
        public static void BeginClient(Dictionary<string, string> query)
        {
            CancellationToken token;
            lock (sync)
            {
                running?.Cancel();
                running = new CancellationTokenSource();
                token = running.Token;
            }
            Task.Run(() => RunClient(query, token));
        }

        private static async Task RunClient(Dictionary<string, string> query, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var uri = BuildUri(query);
                try
                {
                    using (var socket = new ClientWebSocket())
                    {
                        if (!string.IsNullOrEmpty(ApiBasic.Cookies))
                        {
                            socket.Options.SetRequestHeader("Cookie", ApiBasic.Cookies.TrimEnd(';'));
                        }
                        await socket.ConnectAsync(uri, token);
                        Logger.Info.LogFastV("websocket connected:", uri);
                        if (await ReceiveLoop(socket, token))
                        {
                            return;
                        }
                    }
                    Logger.Info.LogFastV("websocket closed by the service:", uri);
                }
                catch (Exception e)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    Logger.Error.LogFastV("websocket dropped:", uri, e.Message);
                }
                try
                {
                    await Task.Delay(ReconnectDelay, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// ws(s)://host/path?query from the default API host.
        /// </summary>
        private static Uri BuildUri(Dictionary<string, string> query)
        {
            var host = Regex.Replace(ApiBasic.BuilderDefaultHost(), "^http", "ws", RegexOptions.IgnoreCase);
            var text = string.Join("&", query.Select(m => Uri.EscapeDataString(m.Key) + "=" + Uri.EscapeDataString(m.Value ?? "")));
            return new Uri(host + SocketPath + (text.Length == 0 ? "" : "?" + text));
        }

        /// <summary>
        /// Answers the messages until the socket closes: false when the service closed it, true
        /// when an action ended the client (the socket is closed here then).
        /// </summary>
        private static async Task<bool> ReceiveLoop(ClientWebSocket socket, CancellationToken token)
        {
            var buffer = new byte[8192];
            while (true)
            {
                WebSocketReceiveResult result;
                using (var message = new MemoryStream())
                {
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return false;
                    }
                    var reply = Dispatch(Encoding.UTF8.GetString(message.ToArray()), out var stop);
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(reply)), WebSocketMessageType.Text, true, token);
                    if (stop != null)
                    {
                        Logger.Info.LogFastV("websocket ended by the service:", stop.Error);
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, stop.Error.ToString(), CancellationToken.None);
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the actions a message names and gives the reply text; stop is set when an action
        /// returned or threw a WebSocketControllerException.
        /// </summary>
        private static string Dispatch(string text, out WebSocketControllerException stop)
        {
            stop = null;
            ApiResultBasic<object> reply;
            try
            {
                var message = JObject.Parse(text);
                var controllerName = (string)message["controller"];
                var actionName = (string)message["action"];
                var data = message["data"];
                var actions = FindActions(controllerName, actionName);
                if (actions.Count == 0)
                {
                    Logger.Error.LogFastV("websocket action not found:", controllerName, actionName);
                    return Reply(new ApiResultBasic<object> { Code = NotExists, Msg = "no action " + controllerName + "/" + actionName });
                }
                reply = null;
                foreach (var action in actions)
                {
                    var parameters = action.Value.GetParameters();
                    var args = parameters.Length == 0 ? new object[0] : new object[] { data?.ToObject(parameters[0].ParameterType) };
                    object result;
                    try
                    {
                        result = action.Value.Invoke(Activator.CreateInstance(action.Key), args);
                    }
                    catch (TargetInvocationException e) when (e.InnerException is WebSocketControllerException)
                    {
                        result = e.InnerException;
                    }
                    if (result is WebSocketControllerException end)
                    {
                        stop = end;
                        reply = new ApiResultBasic<object> { Code = ActionFailed, Msg = end.Message };
                        break;
                    }
                    // The first failing action gives the reply; else the last one.
                    if (reply == null || reply.IsSuccess())
                    {
                        reply = result as ApiResultBasic<object> ?? new ApiResultBasic<object> { Data = result };
                    }
                }
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Logger.Error.LogFastV("websocket message failed:", text, error.ToString());
                reply = new ApiResultBasic<object> { Code = ActionFailed, Msg = error.Message };
            }
            return Reply(reply);
        }

        private static string Reply(ApiResultBasic<object> reply)
        {
            return JsonConvert.SerializeObject(reply);
        }

        /// <summary>
        /// The controller types and methods that answer a controller and action name.
        /// </summary>
        private static List<KeyValuePair<Type, MethodInfo>> FindActions(string controllerName, string actionName)
        {
            var found = new List<KeyValuePair<Type, MethodInfo>>();
            if (controllerName == null || actionName == null)
            {
                return found;
            }
            List<Type> types;
            lock (sync)
            {
                ScanAssemblies();
                if (!controllers.TryGetValue(controllerName, out types))
                {
                    return found;
                }
                types = types.ToList();
            }
            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.IsSpecialName || method.DeclaringType == typeof(object) || method.DeclaringType == typeof(ControllerBasic))
                    {
                        continue;
                    }
                    var name = method.GetCustomAttribute<ActionAttribute>()?.ActionName ?? method.Name;
                    if (string.Equals(name, actionName, StringComparison.OrdinalIgnoreCase))
                    {
                        found.Add(new KeyValuePair<Type, MethodInfo>(type, method));
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Adds the controllers of the assemblies loaded since the last scan. Only assemblies that
        /// reference this one can hold controllers; types that cannot be loaded are skipped.
        /// </summary>
        private static void ScanAssemblies()
        {
            var basic = typeof(ControllerBasic).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!scanned.Add(assembly) || assembly.IsDynamic)
                {
                    continue;
                }
                if (assembly != basic && !assembly.GetReferencedAssemblies().Any(m => m.Name == basic.GetName().Name))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(m => m != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !type.IsSubclassOf(typeof(ControllerBasic)))
                    {
                        continue;
                    }
                    var name = type.GetCustomAttribute<ControllerAttribute>(false)?.ControllerName;
                    if (name == null)
                    {
                        name = type.Name.EndsWith("Controller") ? type.Name.Substring(0, type.Name.Length - "Controller".Length) : type.Name;
                    }
                    if (!controllers.TryGetValue(name, out var list))
                    {
                        controllers[name] = list = new List<Type>();
                    }
                    list.Add(type);
                }
            }
        }

        /// <summary>
        /// Reply of an action that succeeded.
        /// </summary>
        protected object Success()
        {
            return new ApiResultBasic<object>();
        }

        /// <summary>
        /// Reply of an action that failed, with its text.
        /// </summary>
        protected object Error(string msg)
        {
            return new ApiResultBasic<object> { Code = ActionFailed, Msg = msg };
        }
    }
}
