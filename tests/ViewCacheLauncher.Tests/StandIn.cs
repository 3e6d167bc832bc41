using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ContentServerStandIn;
using UBIK.VCL;
using Xunit;

namespace UBIK.VCL.Tests
{
    /// <summary>The stand-in content server, started in-process on the port that App.config names, and helpers to run the worker against it.</summary>
    public static class StandIn
    {
        /// <summary>
        /// int.Parse throws when the Port setting is missing or not a number, and that failure
        /// makes every use of StandIn fail.
        /// </summary>
        public static readonly int Port = int.Parse(ConfigurationManager.AppSettings["Port"]);
        public static readonly int ClosedPort = FreePort();
        public static readonly int PlainTextPort = StartPlainTextServer();
        public static readonly ContentServer Server = StartServer();
        static readonly string LogDir = Path.Combine(Path.GetTempPath(), "vcl-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Port 0 lets the system pick a free port, which is then released, so nothing listens on
        /// ClosedPort.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A server that answers every call with plain text, as an error page would.</summary>
        static int StartPlainTextServer()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var ctx = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes("Service unavailable");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return port;
        }

        static ContentServer StartServer()
        {
            var server = new ContentServer(Port);
            server.Start();
            return server;
        }

        public static VCLConfig Cfg(int index, string app, int port = 0)
        {
            return new VCLConfig
            {
                Index = index, Protocol = "http", Url = "localhost", Port = port == 0 ? Port : port, Path = "Content",
                App = app, Context = "CXT", Content = "Page", TriggerInterval = 1800, OfflineCheckInterval = 1,
                LogPath = Path.Combine(LogDir, app, "vcl.log"),
            };
        }

        public static string Log(VCLConfig cfg)
        {
            // This gives an empty string until the worker creates the file, so WaitFor conditions
            // keep polling instead of throwing.
            return File.Exists(cfg.LogPath) ? File.ReadAllText(cfg.LogPath) : "";
        }

        public static ViewCacheLauncherWorker Run(params VCLConfig[] cfgs)
        {
            var worker = new ViewCacheLauncherWorker(cfgs.ToList());
            // The background flag keeps a worker that is left running from holding the test
            // process open, and callers end it with StopServer.
            new Thread(worker.StartServer) { IsBackground = true }.Start();
            return worker;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls for up to 25 seconds and fails with "timed out" if the condition never holds.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(25)), "timed out");
        }
    }
}
