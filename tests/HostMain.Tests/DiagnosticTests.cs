/*
 * Checks lower-level paths through the host and controller. Host self-tests 100 to 108, run by
 * SCPI, use the firmware's files and calls. A board description written by the controller reads
 * back through DiagnosticAccess. Calls by name and free-memory figures come from the firmware, and
 * RealtimeDspClient requests go over a DspConnection.
 */
using System.IO;
using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SS.Api;
using Agilent.SS.Api.Capability;
using Agilent.SS.Diagnostic;
using Agilent.SS.Diagnostic.Compact;
using Agilent.SS.Host.Compact;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    public class DiagnosticTests
    {
        [Fact]
        public void HostTestsUseTheFirmwaresFileSystemAndCalls()
        {
            using (FirmwareSession session = new FirmwareSession(firmware => { }))
            {
                FirmwareStandIn firmware = session.Firmware;
                // The file at the root is expected as "remote text" and the one under
                // USER/BBG1/WAVEFORM as "local text".
                File.WriteAllText(Path.Combine(session.Root, "test.txt"), "remote text\n");
                Directory.CreateDirectory(Path.Combine(session.Root, "USER", "BBG1", "WAVEFORM"));
                File.WriteAllText(Path.Combine(session.Root, "USER", "BBG1", "WAVEFORM", "test.txt"), "local text\n");
                for (int test = 100; test <= 108; test++)
                    firmware.Execute("scpi :DIAG:APPL:HOST:TEST " + test + ",0,4096,3");

                HostProcess host = session.Host;
                host.WaitForLine("remote text");
                host.WaitForLine("local text");
                host.WaitForLine("Write time = ");
                host.WaitForLine("Read time = ");
                // 12288 is 3 × 4096, matching the last two arguments of each test command.
                host.WaitForLine("File length is 12288");
                // 12278 is 10 bytes before the end, so the 1024-byte read below gets only those 10
                // and ends at 12288.
                host.WaitForLine("Seeked back from end, new position is 12278");
                host.WaitForLine("Attempted to read 1024 bytes, actually got 10 bytes, new position is 12288");
                host.WaitForLine("Bytes free in non-volatile file system: ");
                // Byte i is 'A' + (i mod 4096 mod 26), so the letters restart at each 4096-byte
                // block: i = 26 and i = 4096 both give 'A'.
                Assert.Equal(Enumerable.Range(0, 3 * 4096).Select(i => (byte)('A' + i % 4096 % 26)), File.ReadAllBytes(Path.Combine(session.Root, "test.dat")));
                ApplicationTests.AssertInOrder(firmware, 0, "FileOpen name=\"test.txt\" mode=\"r\"",
                    "FileSystemMapPath name=\"/USER/BBG1/WAVEFORM/test.txt\"", "FileOpen name=\"test.dat\" mode=\"w\"",
                    "AppParameterGetMarkerRouting channel=1", "FileSystemFree checkVolatile=True",
                    "SystemInformAppHostRevision revision=\"A.01.23\"", "SystemInformRTBoardInfo hwId=1 partNum=\"N5180-12345\"");
                // The local file is reached through FileSystemMapPath, never opened by its /USER
                // path.
                Assert.DoesNotContain(firmware.HostCalls, c => c.Contains("FileOpen name=\"/USER"));
                session.Quit();
            }
        }

        [Fact]
        public void BoardDescriptionWrittenForTheFirmwareReadsBackAfterTheSelfTestSetup()
        {
            using (ControllerSession session = new ControllerSession(new StubWaveformApplication.StubWaveformApplication(), "/simulation"))
            {
                // Board 0 gets hardware id 7, byte fields 1 2 / 3 / 4 / 5 6, and 8, 9 and 10 for
                // the last three values.
                session.Controller.SetBoardDescription(7, new byte[] { 1, 2 }, new byte[] { 3 }, new byte[] { 4 }, new byte[] { 5, 6 }, 8, 9, 10);

                DiagnosticAccess diagnostics = ServiceProvider.GetService<DiagnosticAccess>();
                byte[] hwId, partNum, serialNum, revision, ofRevision, name, optionFlags, extraInfo;
                diagnostics.ReadBoardDescription(BoardTypeEnum.Fx, 0, out hwId, out partNum, out serialNum, out revision,
                    out ofRevision, out name, out optionFlags, out extraInfo);
                // The id reads back as a little-endian int, 7 followed by zeros.
                Assert.Equal(new byte[] { 7, 0, 0, 0 }, hwId.Take(4));
                Assert.Equal(new byte[] { 1, 2, 0 }, partNum.Take(3));
                // The serial number field reads back 96 bytes long although one byte was written,
                // and the part number is zero-padded after its two bytes.
                Assert.Equal(96, serialNum.Length);
                Assert.Equal(new byte[] { 5, 6 }, name.Take(2));
                Assert.Equal(new byte[] { 8, 9, 10 }, new[] { ofRevision[0], optionFlags[0], extraInfo[0] });
                // The board's TigerSharc is booted after the description is set.
                Assert.True(diagnostics.HardwareResourceManager.GetFxDevice(0).GetTigerSharc(0).IsBooted);

                diagnostics.ReadBoardDescription(BoardTypeEnum.Fx, 1, out hwId, out partNum, out serialNum, out revision,
                    out ofRevision, out name, out optionFlags, out extraInfo);
                // Board 1 was never written and reads back as 16 zero bytes.
                Assert.Equal(new byte[16], hwId);
            }
        }

        [Fact]
        public void FirmwareCallsByNameAndFreeMemoryComeFromTheFirmware()
        {
            using (ControllerSession session = new ControllerSession(new StubWaveformApplication.StubWaveformApplication()))
            {
                Rpc rpc = ServiceProvider.GetService<Rpc>();
                byte[] status = System.Text.Encoding.ASCII.GetBytes("ready");
                Assert.True(rpc.Invoke("SystemInformStatus", status, status.Length));
                // Invoke returns false for a name the firmware does not know.
                Assert.False(rpc.Invoke("NoSuchCall"));
                // The array carries the call's arguments; the test reads element 1 back as the
                // free byte count.
                object[] free = { true, 0L };
                Assert.True(rpc.Invoke("FileSystemFree", free));
                Assert.Contains(session.Link.Firmware.HostCalls, c => c.Contains("SystemInformStatus text=\"ready\""));

                SystemCapability capability = ServiceProvider.GetService<CapabilityRegistry>().GetHostCapability<SystemCapability>();
                // Both capability figures must be within 50,000,000 of the firmware's free count;
                // slot 1 has none.
                Assert.Equal((long)free[1], capability.GetAvailableVolatileMemory(0), 50000000.0);
                Assert.Equal((long)free[1], capability.GetAvailableNonVolatileMemory(), 50000000.0);
                Assert.Equal(0, capability.GetAvailableVolatileMemory(1));

                // Without the FirmwareHostRpcClient service, a call that worked above returns
                // false.
                ServiceProvider.AddService(typeof(Agilent.SS.Host.Compact.RpcServices.FirmwareHostRpcClient), null);
                Assert.False(rpc.Invoke("SystemInformStatus", status, status.Length));
            }
        }

        [Fact]
        public void RealtimeDspRequestsAreAnsweredOverTheRapidConnection()
        {
            RealtimeDspClient dsp = new RealtimeDspClient(new DspConnection());
            Assert.True(dsp.EnableSharc(true));
            Assert.True(dsp.SendBitRate(1e6, 5e5));
            Assert.False(dsp.ResetSharc());
            Assert.Equal(0u, dsp.QueryStatus(3));
        }
    }
}
