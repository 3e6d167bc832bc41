/*
 * Describes one job: where the view-cache service lives, which app and context it addresses, how
 * often to act and where to log. It builds the GET URIs for status, trigger and content requests
 * from these values. Push-service settings fall back to the main ones when left unset.
 */
using System;
using UBIK.Kernel;

namespace UBIK.VCL
{
    public class VCLConfig
    {
        static readonly string m_MagicToken = "MAGIC_TOKEN_PLACEHOLDER";

        public enum VCLAction
        {
            ViewCacheUpdate,
            GetContent,
        }

        public int Index { get; set; }
        public string LogPath { get; set; }

        const string VERSION = "480";
        public string StatusURI(string token) { return string.Format("{0}://{1}:{2}/{3}/UBIKContent.svc/GetViewStateInformationV480/{4}/{5}/{6}/{7}", Protocol, Url, Port, Path.Trim('/'), App, Context, !string.IsNullOrEmpty(token) ? token : m_MagicToken,VERSION); }
        public string TriggerURI(string token) { return string.Format("{0}://{1}:{2}/{3}/UBIKContent.svc/TriggerViewStateUpdate/{4}/{5}/{6}", Protocol, Url, Port, Path.Trim('/'), App, Context, !string.IsNullOrEmpty(token) ? token : m_MagicToken); }
        public int TriggerInterval { get; set; }
        public int OfflineCheckInterval { get; set; }
        public string Inactive { get; set; }

        public string Protocol { get; set; }
        public string Url { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public string App { get; set; }
        public string Context { get; set; }

        string m_PushProtocol;
        public string PushProtocol { get { return (!string.IsNullOrEmpty(m_PushProtocol)) ? m_PushProtocol : Protocol; } set { m_PushProtocol = value; } }
        public string PushUrl { get { return (!string.IsNullOrEmpty(m_PushUrl)) ? m_PushUrl : Url; } set {  m_PushUrl = value;} }

        public string PushPath { get; set; }
        /// <summary>
        /// A PushPort of zero or less falls back to Port. Zero is the value ReadVCLConfig stores
        /// when no PushPort key is set.
        /// </summary>
        public int PushPort { get { return (m_PushPort.HasValue && m_PushPort.Value > 0) ? m_PushPort.Value : Port; } set { m_PushPort = value; } }

        string m_PushUrl;
        int? m_PushPort;

        public VCLConfig()
        {
            Protocol = "https";
            Url = "203.0.113.10";
            Port = 888;
            Path = null;
            App = "APP";
            Context = "CXT";
        }

        public VCLAction Action { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Unlike StatusURI and TriggerURI, this URI puts the token into the path exactly as given,
        /// with no replacement when it is empty.
        /// </summary>
        public string ContentURI(string token, string lockObject = "0") {  return string.Format("{0}://{1}:{2}/{3}/UBIKContent.svc/GetContent/{4}/{5}/{6}/{7}/{8}", Protocol, Url, Port, Path.Trim('/'), App, Context, Content, lockObject, token); }

        public bool IsConsistent() { return (!string.IsNullOrEmpty(Protocol) && !string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(Port.ToString()) && !string.IsNullOrEmpty(App) && !string.IsNullOrEmpty(Context)); }
    }
}
