/*
 * Runs the polling loop that keeps the configured view caches up to date, making one pass over all
 * jobs at a time until StopServer sets a flag. For each job it keeps two timestamps, the last
 * trigger and the last status check, in lists indexed by the job's Index. When a timer is due and
 * the job is outside its inactive window, it obtains a temporary token. It then triggers an
 * update, checks status or fetches content, depending on the job's Action. Each step reports
 * through WriteLog into the job's own log file, and request failures are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using UBIK.Kernel;
using UBIK.Service.DTO.V480;
using UBIK.Service;

namespace UBIK.VCL
{
    public class ViewCacheLauncherWorker
    {
        List<VCLConfig> m_configs;
        int m_writeCounter;
        /// <summary>
        /// Set by StopServer from the service thread and read by the loop in StartServer, which
        /// checks it only between passes.
        /// </summary>
        bool m_StopServer;

        public ViewCacheLauncherWorker(List<VCLConfig> vclcfgs)
        {
            m_configs = vclcfgs;
            m_writeCounter = 0;
        }

        public void StopServer()
        {
            m_StopServer = true;
        }

        /// <summary>
        /// Appends one time-stamped line to the job's log file, and writes nothing when LogPath is
        /// null. The do/while repeats only after a missing directory has just been created.
        /// </summary>
        private void WriteLog(string text, VCLConfig cfg)
        {
            bool operationFailed;
            string logFilePath = cfg.LogPath;
            do
            {
                operationFailed = false;
                if (logFilePath != null)
                {
                    try
                    {
                        if (m_writeCounter++ > 100)
                        {
                            if (File.Exists(logFilePath) && new FileInfo(logFilePath).Length / 1024.0 > 0.5)
                            {
                                var logContent = File.ReadAllLines(logFilePath);
                                File.Delete(logFilePath);
                                if (logContent.Length > 2)
                                    File.WriteAllLines(logFilePath, logContent.Skip(logContent.Length / 2));
                            }
                            m_writeCounter = 0;
                        }

                        using (StreamWriter sw = new StreamWriter(logFilePath, true))
                        {
                            sw.WriteLine(DateTime.Now + ": " + text);
                        }
                    }
                    catch
                    {
                        // if an exception occured, the directory could not exist:
                        if (!File.Exists(logFilePath))
                        {
                            var fi = new FileInfo(logFilePath);
                            if (!Directory.Exists(fi.DirectoryName))
                            {
                                Directory.CreateDirectory(fi.DirectoryName);
                                // The retry is requested only after a missing directory has been
                                // created. A missing file whose directory exists, or a failure on
                                // an existing file, drops the line without retrying.
                                operationFailed = true;
                            }
                        }
                        else
                        {
                            operationFailed = false;
                        }
                    }
                }
            }
            while (operationFailed);
        }

        public void StartServer()
        {
            // Both lists start at DateTime.MinValue, so on the first pass every consistent, active
            // job is trigger-due. The lists line up with m_configs because each job's Index is its
            // list position.
            m_StopServer = false;

            var timerZero = new List<DateTime>();
            var offlineCheckZero = new List<DateTime>();
            foreach (var cfg in m_configs) offlineCheckZero.Add(DateTime.MinValue);
            foreach (var cfg in m_configs) timerZero.Add(DateTime.MinValue);

            try
            {
                foreach (var cfg in m_configs)
                    if (cfg.LogPath != null)
                        Directory.CreateDirectory(new FileInfo(cfg.LogPath).DirectoryName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            foreach (var cfg in m_configs)
            {
                WriteLog(Environment.NewLine, cfg);
                WriteLog("=========================================================================", cfg);
                WriteLog("                Viewcache Laucher Service started", cfg);
                WriteLog(String.Format("                {0}", cfg.StatusURI("_token_")), cfg);
                WriteLog("=========================================================================", cfg);
                WriteLog(Environment.NewLine, cfg);
            }

            while (!m_StopServer)
            {
                foreach (var cfg in m_configs)
                {
                    if (cfg.IsConsistent())
                    {
                        // Each check compares the seconds elapsed since the stored time with the
                        // job's interval. Example: with TriggerInterval 1800 and a last trigger at
                        // 10:00:00, the job is trigger-due on the first pass that reaches it from
                        // 10:30:00 on.
                        bool offlineCheckDue = (DateTime.Now - offlineCheckZero[cfg.Index]).TotalSeconds >= cfg.OfflineCheckInterval;
                        bool triggerDue = (DateTime.Now - timerZero[cfg.Index]).TotalSeconds >= cfg.TriggerInterval;
                        if (!CheckConfiguredInactive(cfg.Inactive) && (offlineCheckDue || triggerDue))
                        {
                            // A token is fetched for every due job on every pass. An empty token
                            // skips the job for this pass and leaves its timers unchanged, so the
                            // job is tried again on the next pass.
                            string temporaryToken = GetTemporaryToken();
                            if (!String.IsNullOrEmpty(temporaryToken))
                            {

                                switch (cfg.Action)
                                {
                                    case VCLConfig.VCLAction.ViewCacheUpdate:
                                        // When only the offline check is due, the status is read
                                        // first. A reachable cache that is offline and has no
                                        // recorded update trigger turns this pass into a trigger.
                                        // A null status leaves the offline timer unchanged, so the
                                        // check repeats on the next pass.
                                        if (!triggerDue)
                                        {
                                            var viewCacheInfo = ViewCacheLauncher.UrlActionV480(cfg.StatusURI(temporaryToken));
                                            if (viewCacheInfo == null) WriteLog("No Status received - Service did not respond.", cfg);
                                            else {
                                                offlineCheckZero[cfg.Index] = DateTime.Now;
                                                if (CacheUpdateWasNotTriggered(viewCacheInfo))
                                                {
                                                    WriteLog("ViewCache is offline. Update will be triggered.", cfg);
                                                    triggerDue = true;
                                                    timerZero[cfg.Index] = DateTime.Now;
                                                }
                                            }
                                        }

                                        if (triggerDue)
                                        {
                                            // Every trigger also resets the push service, and then
                                            // restarts the trigger timer from now.
                                            TriggerUpdate(cfg, temporaryToken);
                                            ResetPushService(cfg, temporaryToken);
                                            timerZero[cfg.Index] = DateTime.Now;
                                        }

                                        break;

                                    case VCLConfig.VCLAction.GetContent:
                                        // GetContent ignores the offline-check interval and acts
                                        // only on the trigger interval. Its timer restarts even
                                        // when no content arrived.
                                        if (triggerDue)
                                        {
                                            string content = ViewCacheLauncher.UrlAction(cfg.ContentURI(temporaryToken));
                                            if (string.IsNullOrEmpty(content)) WriteLog("No Content received - Service did not respond.", cfg);
                                            else
                                            {
                                                // Content that is not JSON with an integer
                                                // ProcessRuntime is logged, not thrown, so the loop goes on.
                                                try
                                                {
                                                    int processRuntime = JObject.Parse(content).GetValue("ProcessRuntime").Value<int>();
                                                    WriteLog(string.Format("Content sucessfully received. Process run time: {0} [ms]", processRuntime), cfg);
                                                }
                                                catch (Exception ex) { WriteLog(string.Format("Content received without a process run time: {0}", ex.Message), cfg); }
                                            }
                                            timerZero[cfg.Index] = DateTime.Now;
                                        }
                                        break;

                                    default:
                                        WriteLog("Config action is not supported", cfg);
                                        break;
                                }

                            }
                            else
                                WriteLog("Could not get debug token.", cfg);
                        }
                    }
                    // The loop pauses half a second after each job and ten seconds after each
                    // pass. A stop request therefore takes effect only once the current pass and
                    // its pause are over.
                    Thread.Sleep(500);
                }
                Thread.Sleep(10000);
            }
        }

        // Time zone sensitive comparison
        private bool CheckConfiguredInactive(string inactiveCfg)
        {
            // The setting has the form "HH:MM;HH:MM" in local time and matches only strictly
            // between the two times. Example: "01:00;05:00" is inactive at 03:00 but not at
            // exactly 01:00. A window whose end is not after its start, such as "22:00;06:00", or
            // malformed text, leaves the job always active.
            if (!string.IsNullOrEmpty(inactiveCfg))
            {
                var inactive = inactiveCfg.Split(';');
                TimeSpan from, to;
                if (inactive.Length == 2 && TryGetTimeSpan(inactive[0], out from) && TryGetTimeSpan(inactive[1], out to) && to > from)
                {
                    var now = DateTime.Now.TimeOfDay;
                    return (now > from && now < to);
                }
            }

            return false;
        }

        private bool TryGetTimeSpan(string time, out TimeSpan timespan)
        {
            timespan = new TimeSpan();
            var hhmm = time.Split(':');
            int hh;
            int mm;
            // Only the two-part form hours:minutes is accepted, so "01:00:30" fails the length
            // check.
            if (hhmm.Length == 2 && int.TryParse(hhmm[0], out hh) && int.TryParse(hhmm[1], out mm))
            {
                timespan = new TimeSpan(hh, mm, 0);
                return true;
            }

            return false;
        }

        private bool CacheUpdateWasNotTriggered(ViewStateInformation viewCacheInfo)
        {
            // True only for a status that reports offline and has no LastUpdateTriggered value. An
            // offline cache that already has that value gives false.
            return (viewCacheInfo != null && !viewCacheInfo.Online && !viewCacheInfo.LastUpdateTriggered.HasValue);
        }

        private void TriggerUpdate(VCLConfig cfg, string token)
        {
            // After a successful trigger call, the status is fetched once more only to be logged.
            // Its value does not affect the loop.
            string triggerStatus = ViewCacheLauncher.UrlAction(cfg.TriggerURI(token));
            if (triggerStatus != null)
            {
                WriteLog(string.Format("Triggering ViewCache update returned '{0}'", triggerStatus), cfg);

                ViewStateInformation viewCacheInfo = ViewCacheLauncher.UrlActionV480(cfg.StatusURI(token));
                WriteLog(String.Format("Status: '{0}'", viewCacheInfo), cfg);
            }
            else
                WriteLog("No Trigger Status received - Service did not respond.", cfg);
        }

        private string GetTemporaryToken()
        {
            return new PublicAuthenticationManager().GetTemporaryToken();
        }

        private void ResetPushService(VCLConfig cfg, string token)
        {
            if (!string.IsNullOrEmpty(cfg.PushPath))
            {
                try
                {
                    string pushUrl = string.Format("{0}://{1}:{2}/{3}", cfg.PushProtocol, cfg.PushUrl, cfg.PushPort, cfg.PushPath.Trim('/'));
                    if (!pushUrl.EndsWith("UBIKPush.svc", StringComparison.InvariantCultureIgnoreCase))
                        pushUrl += "/UBIKPush.svc";

                    var wrequest = new UbikWebRequest(pushUrl);
                    string contentType, result;
                    wrequest.Get(new UbikWebRequest.ServiceMethodParameter { Name = "Reset", Parameters = new[] { token } }, out contentType, out result);
                }
                catch (Exception) { }
            }
        }
    }
}
