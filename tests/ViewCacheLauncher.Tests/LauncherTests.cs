using UBIK.VCL;
using Xunit;
using static UBIK.VCL.Tests.StandIn;

namespace UBIK.VCL.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void FetchUSAMTokenSendsTheCredentialsAsHeaders()
        {
            string url = string.Format("http://localhost:{0}/USAM", Port);
            Assert.NotEmpty(ViewCacheLauncher.FetchUSAMToken(url, "login", "secret", "device"));
            Assert.Null(ViewCacheLauncher.FetchUSAMToken(url, "login", "", "device"));
        }

        [Fact]
        public void IsOnlineMatchesTheOnlineCacheState()
        {
            Assert.True(ViewCacheLauncher.IsOnline("Cache State <<ONLINE>> for APP/CXT"));
            Assert.False(ViewCacheLauncher.IsOnline("Cache State <<OFFLINE>> for APP/CXT"));
            Assert.False(ViewCacheLauncher.IsOnline(null));
        }
    }
}
