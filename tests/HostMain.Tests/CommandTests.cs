/*
 * Drives firmware commands through FirmwareSession and checks what reaches the host and the
 * application. The first test checks that save, recall and preset keep the application's on state
 * and carrier frequency, read back through the summary text and the saved state data. The second
 * checks that device commands produce host output lines, and that compat and release change which
 * host calls a later turn-on makes.
 */
using System.Linq;
using System.Text;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    public class CommandTests
    {
        [Fact]
        public void SaveRecallPresetAndSummaryKeepTheApplicationState()
        {
            using (FirmwareSession session = new FirmwareSession(firmware => firmware.AddLicense("N7600B-EFP", 0)))
            {
                FirmwareStandIn firmware = session.Firmware;
                session.Execute("app STUB on", "HwPlay");
                firmware.Execute("freq 2e9");
                string summary = firmware.Execute("summary");
                // The summary lists the three status items the application reports.
                Assert.Contains("items=3", summary);
                // Item 1 is the carrier frequency 2e9 formatted as "Carrier 2000000000 Hz" and
                // padded. The appended newline lets the pattern, which ends in one, also match on
                // the summary's last line.
                Assert.Contains("1:    Carrier 2000000000 Hz            \n", summary + "\n");
                Assert.Contains("items=4", firmware.Execute("summary full"));

                session.Execute("save", "SaveStateData");
                // Saved state data is UTF-8 text and holds the application by display name with
                // its on state.
                Assert.Contains("<Application><Id>Stub NR5G Waveform</Id><State>True</State></Application>",
                    Encoding.UTF8.GetString(firmware.SavedState));

                // The frequency is changed after the save, so the recall below must bring back
                // 2e9, not 3e9.
                firmware.Execute("freq 3e9");
                session.Execute("preset", "AppStateChange id=\"StubNR5G\" state=False");
                // Preset turns the application off, leaving no status items.
                Assert.Contains("items=0", firmware.Execute("summary"));

                session.Execute("recall", "AppStateChange id=\"StubNR5G\" state=True");
                Assert.Contains("Carrier 2000000000 Hz", firmware.Execute("summary"));
                Assert.Empty(firmware.Messages);
                session.Quit();
            }
        }

        [Fact]
        public void ModeAndDeviceCommandsReachTheHost()
        {
            using (FirmwareSession session = new FirmwareSession(firmware => firmware.AddLicense("N7600B-EFP", 0), "/simulation"))
            {
                FirmwareStandIn firmware = session.Firmware;
                session.Execute("app STUB on", "HwPlay");
                firmware.Execute("boardinfo 1 PN SER REV NAME 2 3 4");
                firmware.Execute("aux 1");
                firmware.Execute("dtstate StubNR5G 3");
                firmware.Execute("flow on");
                firmware.Execute("feldspar 0102ff");
                firmware.Execute("clearphase");
                // Each device command shows up as a line on the host's output. The Feldspar bytes
                // 0102ff come back as dash-separated hex 01-02-FF.
                session.Host.WaitForLine("Wideband device: data transformer state 3");
                session.Host.WaitForLine("Wideband device: data flow on");
                session.Host.WaitForLine("Wideband device: Feldspar setup 01-02-FF");
                session.Host.WaitForLine("Wideband device: phase accumulation cleared");

                int start = firmware.HostCalls.Count;
                firmware.Execute("compat 1");
                session.Execute("app STUB on", "HwPlay");
                // With compat 1, turning on again acquires no resources and sends the legacy AWGN
                // settings the application sets (state on, SNR 20).
                Assert.DoesNotContain(firmware.HostCalls.Skip(start), c => c.Contains("SystemResourcesAcquire"));
                Assert.Contains(firmware.HostCalls.Skip(start), c => c.Contains("AppParameterSetLegacyAwgn channel=0 state=True snr=20"));

                start = firmware.HostCalls.Count;
                firmware.Execute("compat 0");
                firmware.Execute("release");
                session.Execute("app STUB on", "HwPlay");
                // After compat 0 and release, the next turn-on acquires and aligns again and sends
                // no legacy call.
                ApplicationTests.AssertInOrder(firmware, start, "SystemResourcesAcquire", "HwInitAlignment", "HwArm");
                Assert.DoesNotContain(firmware.HostCalls.Skip(start), c => c.Contains("Legacy"));
                Assert.Empty(firmware.Messages);
                session.Quit();
            }
        }
    }
}
