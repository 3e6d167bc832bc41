// Stand-in for the content server that the service talks to (it can't be had here): an
// HttpListener that serves only the calls the service makes, keeping a view state per App/Context.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UBIK.Service.DTO.V480;

namespace ContentServerStandIn
{
    public class ContentServer
    {
        public const int DefaultPort = 8480;

        readonly HttpListener m_Listener = new HttpListener();
        readonly Dictionary<string, ViewStateInformation> m_ViewStates = new Dictionary<string, ViewStateInformation>();
        readonly Dictionary<string, int> m_Requests = new Dictionary<string, int>();

        public int PushResets { get; private set; }

        public ContentServer(int port)
        {
            m_Listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            new ContentServer(port).Start();
            Console.WriteLine("Content server stand-in listening on port {0}", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(() =>
            {
                while (m_Listener.IsListening)
                {
                    try { Serve(m_Listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Sets the view state of App/Context, as the server's own rebuilds would.</summary>
        public void SetViewState(string app, string context, bool online, DateTime? lastUpdateTriggered)
        {
            lock (m_ViewStates)
            {
                var state = GetViewState(app, context);
                state.Online = online;
                state.LastUpdateTriggered = lastUpdateTriggered;
            }
        }

        /// <summary>How often the method (GetViewStateInformationV480, TriggerViewStateUpdate, GetContent) was asked for App/Context.</summary>
        public int Requests(string method, string app, string context)
        {
            int count;
            lock (m_ViewStates)
                return m_Requests.TryGetValue(method + "/" + app + "/" + context, out count) ? count : 0;
        }

        ViewStateInformation GetViewState(string app, string context)
        {
            ViewStateInformation state;
            if (!m_ViewStates.TryGetValue(app + "/" + context, out state))
                m_ViewStates[app + "/" + context] = state = new ViewStateInformation();
            return state;
        }

        void Serve(HttpListenerContext ctx)
        {
            var segments = ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            int content = segments.FindIndex(s => s.Equals("UBIKContent.svc", StringComparison.OrdinalIgnoreCase));
            int push = segments.FindIndex(s => s.Equals("UBIKPush.svc", StringComparison.OrdinalIgnoreCase));
            string answer = null;
            int status = 200;

            lock (m_ViewStates)
            {
                if (content >= 0 && segments.Count >= content + 4)
                    answer = ServeContent(segments.Skip(content + 1).ToList());
                else if (push >= 0 && segments.Count == push + 3 && segments[push + 1] == "Reset")
                    answer = string.Format("Push service reset ({0} resets)", ++PushResets);
                else if (segments.Contains("USAM", StringComparer.OrdinalIgnoreCase))
                {
                    var missing = new[] { "deviceName", "loginName", "password" }.Where(h => string.IsNullOrEmpty(ctx.Request.Headers[h])).ToList();
                    if (missing.Count == 0) answer = Guid.NewGuid().ToString("N");
                    else { status = 401; answer = "Missing " + string.Join(", ", missing); }
                }
            }

            if (answer == null) { status = 404; answer = "Not found"; }
            Console.WriteLine("{0} {1} -> {2} {3}", ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, status, answer);
            var body = Encoding.UTF8.GetBytes(answer);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = answer.StartsWith("{") ? "application/json" : "text/plain";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // Segments of each call after the service (method/App/Context/...), as laid out by VCLConfig's StatusURI, TriggerURI and ContentURI.
        static readonly Dictionary<string, int> CallLengths = new Dictionary<string, int>
        {
            { "GetViewStateInformationV480", 5 }, { "TriggerViewStateUpdate", 4 }, { "GetContent", 6 },
        };

        string ServeContent(List<string> call)
        {
            string method = call[0], app = call[1], context = call[2];
            int length, count;
            if (!CallLengths.TryGetValue(method, out length) || call.Count != length) return null;
            string key = method + "/" + app + "/" + context;
            m_Requests.TryGetValue(key, out count);
            m_Requests[key] = ++count;

            var state = GetViewState(app, context);
            if (method == "TriggerViewStateUpdate")
            {
                state.LastUpdateTriggered = DateTime.Now;
                state.Online = true;
                return string.Format("Update of view cache {0}/{1} triggered at {2:s}; rebuilt {3} times, online", app, context, state.LastUpdateTriggered, count);
            }
            if (method == "GetContent")
            {
                var watch = Stopwatch.StartNew();
                var name = JsonConvert.ToString(call[3]);
                return string.Format("{{\"Name\":{0},\"ProcessRuntime\":{1}}}", name, watch.ElapsedMilliseconds);
            }
            return JsonConvert.SerializeObject(state);
        }
    }
}
