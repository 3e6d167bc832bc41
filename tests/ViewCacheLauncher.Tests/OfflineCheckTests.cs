using System;
using Xunit;
using static UBIK.VCL.Tests.StandIn;

namespace UBIK.VCL.Tests
{
    public class OfflineCheckTests
    {
        [Fact]
        public void LaterPassTriggersAnOfflineCacheUnlessItsUpdateIsPending()
        {
            var offline = Cfg(0, "OFFLINE");
            var pending = Cfg(1, "PENDING");
            var down = Cfg(2, "DOWN", ClosedPort);
            var worker = Run(offline, pending, down);
            try
            {
                WaitFor(() => Log(down).Contains("No Trigger Status received - Service did not respond."));
                Server.SetViewState("OFFLINE", "CXT", false, null);
                Server.SetViewState("PENDING", "CXT", false, DateTime.Now);

                WaitFor(() => Log(down).Contains("No Status received - Service did not respond."));
                Assert.Contains("ViewCache is offline. Update will be triggered.", Log(offline));
                // OFFLINE gets one trigger in the first pass and one in the check; PENDING has its
                // status asked in both passes but keeps its single first-pass trigger.
                Assert.Equal(2, Server.Requests("TriggerViewStateUpdate", "OFFLINE", "CXT"));
                Assert.Equal(2, Server.Requests("GetViewStateInformationV480", "PENDING", "CXT"));
                Assert.Equal(1, Server.Requests("TriggerViewStateUpdate", "PENDING", "CXT"));
            }
            finally { worker.StopServer(); }
        }
    }
}
