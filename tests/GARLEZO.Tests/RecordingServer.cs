using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GARLEZO.Tests
{
    /// <summary>
    /// An HTTP server on a free 127.0.0.1 port that records each request and answers it with what
    /// the test's handler returns.
    /// </summary>
    public sealed class RecordingServer : IDisposable
    {
        public sealed class Request
        {
            public string Method;
            public Uri Url;
            public WebHeaderCollection Headers = new WebHeaderCollection();
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();

        public string Host { get; }

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public RecordingServer(Func<Request, HttpListenerResponse, string> handler)
        {
            Host = "http://127.0.0.1:" + StandInService.FreePort() + "/";
            listener.Prefixes.Add(Host);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var request = new Request { Method = context.Request.HttpMethod, Url = context.Request.Url };
                    request.Headers.Add(context.Request.Headers);
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        request.Body = reader.ReadToEnd();
                    }
                    Requests.Enqueue(request);
                    var body = Encoding.UTF8.GetBytes(handler(request, context.Response) ?? "");
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
