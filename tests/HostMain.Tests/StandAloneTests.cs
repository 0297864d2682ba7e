/*
 * Runs the host as a separate process in standalone mode and drives it over two SCPI ports: the
 * telnet port given on the command line and a socket port one above it. The test checks the
 * greeting and identity reply, the help header list, a block query, the order of the error queue,
 * and that typing q shuts the process down.
 */
using System.Linq;
using Xunit;

namespace HostMain.Tests
{
    public class StandAloneTests
    {
        [Fact]
        public void ServesScpiOnTelnetAndSocketPortsUntilQuit()
        {
            int port = HostProcess.FreePortPair();
            using (HostProcess host = new HostProcess("/standalone", port.ToString()))
            {
                host.WaitForLine("Telnet server started.  Port = " + port);
                host.WaitForLine("Socket server started.  Port = " + (port + 1));
                using (ScpiSession telnet = new ScpiSession(port))
                {
                    Assert.StartsWith("Welcome to the SCPI instrument", telnet.ReadResponse());
                    Assert.Equal(",N5150A,007,HostMain", telnet.Query("*IDN?"));
                }
                using (ScpiSession scpi = new ScpiSession(port + 1))
                {
                    string headers = scpi.Query("SYST:HELP:HEAD?");
                    Assert.Contains(":DIAGnostic:APPLication:HOST:TEST\n", headers);
                    Assert.Contains(":DIAGnostic:APPLication:HOST:BLOCk?\n", headers);

                    // The reply is an IEEE 488.2 definite-length block: #, the digit count 4, the
                    // length 4096, then 4096 bytes cycling A to Z.
                    Assert.Equal("#44096" + string.Concat(Enumerable.Range(0, 4096).Select(i => (char)('A' + i % 26))),
                        scpi.Query(":DIAG:APPL:HOST:BLOC?"));

                    scpi.Send(":DIAG:APPL:HOST:TEST 100,0,0,0");
                    host.WaitForLine("Error in test #100: Could not open file.");

                    // Errors queue in order: first the unknown header, then TEST given only one
                    // argument. A third query finds the queue empty.
                    scpi.Send("NO:SUCH:HEADer");
                    scpi.Send(":DIAGnostic:APPLication:HOST:TEST 100");
                    Assert.Equal("-113,\"Undefined header\"", scpi.Query("SYST:ERR?"));
                    Assert.Equal("-109,\"Missing parameter\"", scpi.Query("SYST:ERR?"));
                    Assert.Equal("0,\"No error\"", scpi.Query("SYST:ERR?"));
                }
                // The process reads q from its standard input. Its output is shown if it has not
                // exited within 10000 ms.
                host.Send("q");
                Assert.True(host.WaitForExit(10000), host.Output);
                Assert.Contains("VXI-11/SICL-LAN server stopped.", host.Output);
            }
        }
    }
}
