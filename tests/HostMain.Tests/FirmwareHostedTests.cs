using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SS.Host.Compact.Scpi;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    public class FirmwareHostedTests
    {
        [Fact]
        public void BootsWithTheFirmwareServesItAndEndsOnQuit()
        {
            using (FirmwareSession session = new FirmwareSession(firmware =>
            {
                // A call with a bad cookie ends only its own connection.
                using (TcpClient bad = new TcpClient(FirmwareLink.LocalAddress, 5976))
                {
                    // Eight zero bytes make a call whose cookie is wrong. The session's Connect
                    // below must still succeed, which shows that the host dropped only this
                    // connection.
                    bad.GetStream().Write(new byte[8], 0, 8);
                }
                // Licenses added here exist before the host queries them while connecting.
                firmware.AddLicense("N7600B-EFP", 0);
                firmware.AddLicense("N7600S-SUB", 20991231);
            }))
            {
                FirmwareStandIn firmware = session.Firmware;
                Assert.Equal(new[] { "Core", "SCPI", "Command", "CommandDirectHw" }, firmware.Services.Select(s => s.Name));
                int revision;
                // A second client under the FirmwareHost name is refused, yet the revision the
                // host serves still comes back through the out parameter.
                Assert.False(firmware.ConnectClient("FirmwareHost", 20101026, firmware.FirmwareHostPort, out revision));
                Assert.Equal(FirmwareStandIn.FirmwareHostRevision, revision);

                string calls = string.Join("\n", firmware.HostCalls);
                Assert.Contains("GetModelAndSerialNumber", calls);
                // Exactly one subscription-date query is made for the subscription license, so a
                // repeated query at startup fails this line.
                Assert.Single(firmware.HostCalls, c => c.Contains("GetLicenseSubscriptionDate name=\"N7600S-SUB\""));
                Assert.Contains("AppPublish name=\"Stub NR5G Waveform\" id=\"StubNR5G\" type=0", calls);
                Assert.Contains("AppSummaryOverallLayout id=\"StubNR5G\" zoneRows=[2]", calls);
                Assert.Contains("AppSummaryZoneLayout id=\"StubNR5G\" zoneIndex=0 columnWidths=[36,36]", calls);
                Assert.Contains("AppAuxMultiplexedModeSupport id=\"StubNR5G\" multiplexed=True", calls);

                Assert.Equal(",SG0000A,MY00000001,HostMain", firmware.Execute("scpi *IDN?"));
                // This is a definite-length block: '#', then 4 length digits, then "4096", so 4096
                // data bytes follow.
                Assert.StartsWith("#44096ABCDEFGHIJKLMNOPQRSTUVWXYZABCDEF", firmware.Execute("scpi :DIAG:APPL:HOST:BLOC?"));
                firmware.Execute("scpi NO:SUCH:HEADer");
                Assert.Equal("-113,\"Undefined header\"", firmware.Execute("scpi SYST:ERR?"));

                // Waits for the host's ReportMessage call so that the message list is filled
                // before it is read.
                session.Execute("app NOPE on", "ReportMessage");
                ReportedMessage message = firmware.Messages.Single();
                Assert.Equal(-221, message.Number);
                Assert.Contains("NOPE", message.Text);
                // The bad app command was reported only as a message and left nothing in the SCPI
                // error queue.
                Assert.Equal("0,\"No error\"", firmware.Execute("scpi SYST:ERR?"));

                session.Quit();
            }
        }

        [Fact]
        public void ScpiResponseIsReadAtTheCallersOffsetAndAReadWithoutOneTimesOut()
        {
            ConnectivityServer server = ConnectivityServer.Instance;
            server.StartServers(new ScpiParser(), ConnectivityServer.ServerType.Generic);
            try
            {
                byte[] buf = Encoding.ASCII.GetBytes("xyz" + new string(' ', 61));
                Stopwatch watch = Stopwatch.StartNew();
                // Nothing has been written yet, so the read has to give up on its own. It runs on
                // a task so the wait can be bounded to 5 s.
                Task<int> empty = Task.Run(() => server.StreamRead(buf, 0, 64));
                Assert.True(empty.Wait(5000));
                Assert.Equal(0, empty.Result);
                // With nothing pending, the read waits at least half a second and then returns 0.
                Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 5);

                byte[] query = Encoding.ASCII.GetBytes("SYST:ERR?\n");
                server.StreamWrite(query, 0, query.Length);
                bool waiting, available;
                Assert.True(server.CheckParserStatus(5000, out waiting, out available) && available);
                // Reading at offset 3 with a count of 61 keeps "xyz" in place and puts the reply
                // right after it, so 3 + count marks the reply's end.
                int count = server.StreamRead(buf, 3, 61);
                Assert.Equal("xyz0,\"No error\"\n", Encoding.ASCII.GetString(buf, 0, 3 + count));
            }
            finally
            {
                server.StopAllServers();
            }
        }
    }
}
