using System;
using System.Linq;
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
            var cfg = Cfg(0, "UPDATE");
            cfg.PushPath = "Push";
            int resets = Server.PushResets;
            var worker = Run(cfg);
            try
            {
                WaitFor(() => Server.PushResets > resets);
                Assert.Contains("Triggering ViewCache update returned 'Update of view cache UPDATE/CXT triggered", Log(cfg));
                Assert.Contains("Status: 'Online: True", Log(cfg));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void GetContentLogsTheProcessRunTime()
        {
            var cfg = Cfg(0, "CONTENT");
            var down = Cfg(1, "CONTENTDOWN", ClosedPort);
            cfg.Action = down.Action = VCLConfig.VCLAction.GetContent;
            var worker = Run(cfg, down);
            try
            {
                WaitFor(() => Log(down).Contains("No Content received - Service did not respond."));
                Assert.Matches(new Regex(@"Content sucessfully received\. Process run time: \d+ \[ms\]"), Log(cfg));
            }
            finally { worker.StopServer(); }
        }

        [Fact]
        public void NothingIsAskedInsideTheInactiveWindowAndAWindowOverMidnightIsIgnored()
        {
            var inactive = Cfg(0, "INACTIVE");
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
            foreach (var cfg in cfgs.Take(17)) cfg.LogPath = cfgs[0].LogPath;
            foreach (var cfg in cfgs) cfg.Context = "";
            var worker = Run(cfgs);
            try
            {
                WaitFor(() => Log(cfgs[17]).Split('\n').Length > 7);
                Assert.DoesNotContain("/L0//", Log(cfgs[0]));
                Assert.Contains("/L16//", Log(cfgs[0]));
                Assert.DoesNotContain("/L16//", Log(cfgs[17]));
            }
            finally { worker.StopServer(); }
        }
    }
}
