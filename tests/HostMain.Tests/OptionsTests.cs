/*
 * Checks CapeTownCommandLineArgs parsing: option names in any case, clamping of values, defaults,
 * and that each ProcessArgs call resets what an earlier call set. The assembly attribute below
 * turns off parallel runs for the whole test assembly, because these tests share static options
 * and the global ServiceProvider.
 */
using Agilent.SS.Host.Compact;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HostMain.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void ParsesOptionsInAnyCase()
        {
            CapeTownCommandLineArgs.ProcessArgs(new[] { "/SIMULATION", "/bb", "9", "/DebugApps", "/standalone", "5055" });
            Assert.True(CapeTownCommandLineArgs.IsSimulationMode);
            // A baseband card count of 9 is limited to 6.
            Assert.Equal(6, CapeTownCommandLineArgs.BBCards);
            Assert.True(CapeTownCommandLineArgs.UseAppDebugPath);
            Assert.Equal(eHostMode.StandAlone, CapeTownCommandLineArgs.HostMode);
            Assert.Equal(5055, CapeTownCommandLineArgs.TelnetPort);

            CapeTownCommandLineArgs.ProcessArgs(new[] { "/standalone", "0", "/bb", "-2" });
            // A telnet port of 0 falls back to 5024, and -2 cards become 0.
            Assert.Equal(5024, CapeTownCommandLineArgs.TelnetPort);
            Assert.Equal(0, CapeTownCommandLineArgs.BBCards);
            // /DebugApps is absent from this call, so the earlier setting is cleared.
            Assert.False(CapeTownCommandLineArgs.UseAppDebugPath);

            CapeTownCommandLineArgs.ProcessArgs(new string[0]);
            Assert.Equal(eHostMode.FwHosted, CapeTownCommandLineArgs.HostMode);
            Assert.False(CapeTownCommandLineArgs.IsSimulationMode);
        }
    }
}
