using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// Runs stubs/RenderService on a free 127.0.0.1 port for the tests of a class, and points the
    /// clients' default host at it.
    /// </summary>
    public sealed class StandInService : IDisposable
    {
        public const string Password = "abc12345";

        private readonly Process process;

        public string Host { get; }

        public StandInService()
        {
            var dir = Path.GetDirectoryName(typeof(StandInService).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "GARLEZO.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            var dll = Path.Combine(dir, "stubs", "RenderService", "bin", "Debug", "net10.0", "RenderService.dll");
            Host = "http://127.0.0.1:" + FreePort() + "/";
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Host.TrimEnd('/')}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var until = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", new Uri(Host).Port))
                    {
                        break;
                    }
                }
                catch (SocketException) when (DateTime.Now < until && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
            Environment.SetEnvironmentVariable(Basic.Services.WebApis.ApiBasic.HostSettingName, Host);
        }

        /// <summary>
        /// Sends setup data to one of the stand-in's /stub/ routes.
        /// </summary>
        public string Post(string path, string json)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(Host + path.TrimStart('/'), json);
            }
        }

        /// <summary>
        /// The "data" of a /stub/ route's reply.
        /// </summary>
        public JToken Stub(string path, object body)
        {
            return JObject.Parse(Post(path, JsonConvert.SerializeObject(body)))["data"];
        }

        /// <summary>
        /// A new user with the given fields, signed in; returns its id.
        /// </summary>
        public async Task<long> SignIn(string username, object info = null)
        {
            var id = (long)Stub("stub/user", new { username, password = Password, info });
            Assert.Equal(0, (await new LoginItem { SendData = new LoginModel { Username = username, Password = Password } }.StartAsync()).Code);
            return id;
        }

        /// <summary>
        /// Tasks of the owner put into the stand-in; returns their ids.
        /// </summary>
        public List<long> AddTasks(long owner, params object[] tasks)
        {
            return Stub("stub/tasks", new { owner, tasks }).ToObject<List<long>>();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
