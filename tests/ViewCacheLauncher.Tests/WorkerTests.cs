using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using static UBIK.VCL.Tests.StandIn;

namespace UBIK.VCL.Tests
{
    public class WorkerTests
    {
        [Fact]
        public void FirstPassTriggersTheUpdateLogsTheStatusAndResetsThePushService()
        {
            var plain = Cfg(0, "PLAIN", PlainTextPort);
            var cfg = Cfg(1, "UPDATE");
            cfg.PushPath = "Push";
            int resets = Server.PushResets;
            var worker = Run(plain, cfg);
            try
            {
                WaitFor(() => Server.PushResets > resets);
                // The plain-text server's answer leaves the logged status empty.
                Assert.Contains("Status: ''", Log(plain));
                Assert.Contains("Triggering ViewCache update returned 'Update of view cache UPDATE/CXT triggered", Log(cfg));
                Assert.Contains("Status: 'Online: True", Log(cfg));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void GetContentLogsTheProcessRunTimeOncePerInterval()
        {
            var plain = Cfg(0, "PLAIN", PlainTextPort);
            var cfg = Cfg(1, "CONTENT");
            var down = Cfg(2, "CONTENTDOWN", ClosedPort);
            plain.Action = cfg.Action = down.Action = VCLConfig.VCLAction.GetContent;
            var pass = Cfg(3, "PASS");
            var worker = Run(plain, cfg, down, pass);
            try
            {
                // The second pass asks for the status of PASS again.
                WaitFor(() => Server.Requests("GetViewStateInformationV480", "PASS", "CXT") > 1);
                Assert.Contains("Content received without a process run time", Log(plain));
                Assert.Contains("No Content received - Service did not respond.", Log(down));
                Assert.Matches(new Regex(@"Content sucessfully received\. Process run time: \d+ \[ms\]"), Log(cfg));
                // The wait lets a second pass begin, yet CONTENT's content must have been asked
                // for only once.
                Assert.Equal(1, Server.Requests("GetContent", "CONTENT", "CXT"));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void NothingIsAskedInsideTheInactiveWindowAndAWindowOverMidnightIsIgnored()
        {
            var inactive = Cfg(0, "INACTIVE");
            // 00:00;24:00 spans the whole day, so INACTIVE should ask nothing. 23:59;23:58 ends
            // before it starts, so MIDNIGHT runs as if it had no window.
            inactive.Inactive = "00:00;24:00";
            var overMidnight = Cfg(1, "MIDNIGHT");
            overMidnight.Inactive = "23:59;23:58";
            var worker = Run(inactive, overMidnight);
            try
            {
                WaitFor(() => Server.Requests("TriggerViewStateUpdate", "MIDNIGHT", "CXT") > 0);
                Assert.Equal(0, Server.Requests("TriggerViewStateUpdate", "INACTIVE", "CXT"));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void LogFilesAreKeptPerConfigurationAndTrimmedToTheirNewerHalf()
        {
            // 17 configurations write their 6 start lines into one log, the 102nd write trims it;
            // an 18th writes its own. With no Context they ask nothing of the server.
            var cfgs = Enumerable.Range(0, 18).Select(i => Cfg(i, "L" + i)).ToArray();
            // All 17 share L0's log path, while cfgs[17] keeps its own under L17.
            foreach (var cfg in cfgs.Take(17)) cfg.LogPath = cfgs[0].LogPath;
            foreach (var cfg in cfgs) cfg.Context = "";
            var worker = Run(cfgs);
            try
            {
                // A log with n line breaks splits into n + 1 pieces, so more than 7 pieces needs
                // at least 7 line breaks in L17's log.
                WaitFor(() => Log(cfgs[17]).Split('\n').Length > 7);
                // The empty Context leaves two slashes after each App, which keep /L1// from
                // matching L10 to L17. L0's lines are expected in the trimmed older half, and
                // L16's in the newer half.
                Assert.DoesNotContain("/L0//", Log(cfgs[0]));
                Assert.Contains("/L16//", Log(cfgs[0]));
                Assert.DoesNotContain("/L16//", Log(cfgs[17]));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void ALogFileMissingWhenATrimIsDueIsWrittenAnew()
        {
            var cfg = Cfg(0, "MISSING");
            var worker = new ViewCacheLauncherWorker(new List<VCLConfig> { cfg });
            // A counter of 101 makes this single WriteLog call the one at which a trim is due. The
            // fresh log path means no file exists yet.
            typeof(ViewCacheLauncherWorker).GetField("m_writeCounter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(worker, 101);
            typeof(ViewCacheLauncherWorker).GetMethod("WriteLog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(worker, new object[] { "written", cfg });
            Assert.Contains("written", Log(cfg));
        }
    }
}
