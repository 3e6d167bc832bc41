/*
 * Windows service host that reads one or more view-cache job configurations from appSettings when
 * it is constructed. It runs those jobs on a ViewCacheLauncherWorker thread. OnStart passes the
 * list built by the constructor to the worker, and OnStop only raises the worker's stop flag.
 * Settings are grouped by a two-digit suffix, so each job reads keys such as Path, Url and Port
 * with the same suffix.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using UBIK.Kernel;

namespace UBIK.VCL.Service
{
    public class ViewCacheLauncherService : ServiceBase
    {
        public ViewCacheLauncherService(string[] args = null)
        {
            InitializeComponent();

            var defaultCfg = ReadVCLConfig();

            // The unsuffixed keys form job 0, and further jobs are read with suffixes 01, 02 and
            // so on. Reading stops at the first index whose Path is missing or empty. Example:
            // Path, Path01 and Path03 give two jobs, because the missing Path02 ends the loop.
            // Without an unsuffixed Path, no job is read at all. Each job's Index therefore equals
            // its position in the list, and the worker's timer lists rely on that.
            m_vclcfgs.Clear();
            if (defaultCfg != null)
            {
                m_vclcfgs.Add(defaultCfg);
                int count=1;
                while (defaultCfg != null)
                {
                    defaultCfg = ReadVCLConfig(count);
                    if (defaultCfg != null)
                        m_vclcfgs.Add(defaultCfg);
                    count++;
                }
            }
        }

        int m_triggerinterval = 1800;
        int m_offlineCheckInterval = int.MaxValue; //this means the offlineCheck is deactivated as long the parameter is not set in app.config
        List<VCLConfig> m_vclcfgs = new List<VCLConfig>();

        ViewCacheLauncherWorker m_vclThreadWorker;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Console entry point. It runs the service start, blocks until a line is read from
        /// standard input, and then stops.
        /// </summary>
        internal void TestStartupAndStop(string[] args)
        {
            this.OnStart(args);
            Console.ReadLine();
            this.OnStop();
        }

        private static string GetSetting(string id, string defaultvalue = null, int? index = null)
        {
            try
            {
                // Index suffixes are two digits: index 3 reads "Path03". A missing key, like an
                // exception, returns the default.
                return ConfigurationManager.AppSettings[id + (index.HasValue ? index.Value.ToString("00") : "")] ?? defaultvalue;
            }
            catch
            {
                return defaultvalue;
            }
        }

        private static int GetIntSetting(string id, int defaultvalue = 0, int? index = null)
        {
            // A missing key, or text that int.TryParse rejects such as "abc", falls back to
            // defaultvalue.
            var input = GetSetting(id, null, index);
            int value = defaultvalue;
            if (input != null && int.TryParse(input, out value))
                return value;
            return defaultvalue;
        }

        private VCLConfig ReadVCLConfig(int? index = null)
        {
            VCLConfig cfg = null;
            string configPath = GetSetting("Path", "", index);
            if (!String.IsNullOrEmpty(configPath))
            {
                VCLConfig.VCLAction parsedAction;
                // An empty or unknown Action text fails to parse, and the job then falls back to
                // ViewCacheUpdate.
                var actionIsParsed = Enum.TryParse(GetSetting("Action", "", index), out parsedAction);

                cfg = new VCLConfig
                {
                    Index = index.HasValue ? index.Value : 0,
                    Protocol = GetSetting("Protocol", "https", index),
                    Url = GetSetting("Url", "", index),
                    Port = GetIntSetting("Port", 443, index),
                    Path = configPath,
                    Content = GetSetting("Content", "", index),
                    App = GetSetting("App", "", index),
                    Action = (actionIsParsed) ? parsedAction : VCLConfig.VCLAction.ViewCacheUpdate,
                    Context = GetSetting("Context", "", index),
                    TriggerInterval = GetIntSetting("TriggerInterval", m_triggerinterval, index),
                    OfflineCheckInterval = GetIntSetting("OfflineCheckInterval", m_offlineCheckInterval, index),
                    Inactive = GetSetting("Inactive", "", index),

                    LogPath = GetSetting("LogPath", null, index),

                    PushProtocol = GetSetting("PushProtocol", "", index),
                    PushUrl = GetSetting("PushUrl", "", index),
                    PushPort = GetIntSetting("PushPort", 0, index), //if no push port is provided then url and port are taken for the push url
                    PushPath = GetSetting("PushPath", "", index),


                };

                // An offline-check interval that is not shorter than the trigger interval is
                // replaced by int.MaxValue. Example: TriggerInterval 1800 with
                // OfflineCheckInterval 3600 becomes int.MaxValue, while an OfflineCheckInterval of
                // 600 is kept.
                if (cfg.OfflineCheckInterval >= cfg.TriggerInterval)
                    cfg.OfflineCheckInterval = int.MaxValue;
            }

            return cfg;
        }

        protected override void OnStart(string[] args)
        {
            // StartServer loops until StopServer is called. It therefore runs on its own thread,
            // so that OnStart can return to the service control manager.
            m_vclThreadWorker = new ViewCacheLauncherWorker(m_vclcfgs);
            var thread = new Thread(new ThreadStart(m_vclThreadWorker.StartServer));
            thread.Start();
        }

        protected override void OnStop()
        {
            m_vclThreadWorker.StopServer();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "UBIK.VCL.Service";
        }
    }
}
