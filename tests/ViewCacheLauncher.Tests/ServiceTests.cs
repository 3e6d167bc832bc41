/*
 * Drives ViewCacheLauncherService as it would run from a console. The first test feeds Console
 * input whose Enter waits for the service's first status request. The second reads the service's
 * private configuration list by reflection right after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UBIK.VCL.Service;
using Xunit;
using static UBIK.VCL.Tests.StandIn;

namespace UBIK.VCL.Tests
{
    public class ServiceTests
    {
        /// <summary>Console input whose Enter comes once the condition holds.</summary>
        class EnterWhen : TextReader
        {
            readonly Func<bool> m_Condition;
            public EnterWhen(Func<bool> condition) { m_Condition = condition; }
            /// <summary>
            /// Returns an empty line even if the condition has not held within 25 seconds, so a
            /// stalled run still ends.
            /// </summary>
            public override string ReadLine() { SpinWait.SpinUntil(m_Condition, TimeSpan.FromSeconds(25)); return ""; }
        }

        [Fact]
        public void InteractiveRunTriggersTheUpdateAndEnterEndsTheLoop()
        {
            Console.SetIn(new EnterWhen(() => Server.Requests("GetViewStateInformationV480", "START", "CXT") > 0));
            // With no arguments the call runs until the ReadLine above returns, and by then
            // START's status has been asked once.
            new ViewCacheLauncherService().TestStartupAndStop(new string[0]);
            Assert.Equal(1, Server.Requests("TriggerViewStateUpdate", "START", "CXT"));

            // A second pass would ask for the status again.
            Thread.Sleep(13000);
            // The count still stands at one after 13 seconds, which shows that the Enter ended the
            // loop.
            Assert.Equal(1, Server.Requests("GetViewStateInformationV480", "START", "CXT"));
        }

        [Fact]
        public void ConfigurationsAreReadUpToTheFirstGapWithTheCallersDefaults()
        {
            // If the field is renamed, GetField returns null and the test fails with a
            // NullReferenceException rather than an assertion.
            var cfgs = (List<VCLConfig>)typeof(ViewCacheLauncherService).GetField("m_vclcfgs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new ViewCacheLauncherService());

            Assert.Equal(2, cfgs.Count);
            Assert.Equal("https", cfgs[1].Protocol);
            // Kept below the TriggerInterval, switched off when not below it.
            Assert.Equal(5, cfgs[0].OfflineCheckInterval);
            Assert.Equal(int.MaxValue, cfgs[1].OfflineCheckInterval);
        }
    }
}
