/*
 * Runs the waveform application through the host. The first test drives a whole session with
 * firmware commands and checks the order of the host calls the firmware logged. The second checks
 * that an unlicensed application is refused. The last two skip the firmware command path: they
 * call the InstrumentController directly through ControllerSession. One checks a board register
 * around a power measurement, the other the time limit on a measurement that never finishes.
 * AssertInOrder is shared with CommandTests and DiagnosticTests.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Application;
using Agilent.SS.Diagnostic;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Each text appears in the host's calls after the one before it.
        /// </summary>
        internal static void AssertInOrder(FirmwareStandIn firmware, int start, params string[] calls)
        {
            // Skipping the first start entries lets a test check only the calls made after a point
            // it recorded from HostCalls.Count.
            string[] log = firmware.HostCalls.Skip(start).ToArray();
            int index = 0;
            foreach (string call in calls)
            {
                // index is not reset between texts, so each search goes on from the last match. A
                // text matches any log entry that contains it as a substring.
                while (index < log.Length && !log[index].Contains(call))
                    index++;
                // On failure the message lists the whole searched log, so the missing text can be
                // seen in context.
                Assert.True(index < log.Length, "No " + call + " in order in:\n" + string.Join("\n", log));
            }
        }

        [Fact]
        public void LicensedApplicationTurnsOnArmsDownloadsPlaysAndStops()
        {
            using (FirmwareSession session = new FirmwareSession(firmware => firmware.AddLicense("N7600B-EFP", 0), "/simulation"))
            {
                FirmwareStandIn firmware = session.Firmware;
                session.Execute("app StubNR5G on", "AppStateChange id=\"StubNR5G\" state=True");
                // Expected order: the application loads and acquires resources, the hardware is
                // aligned and routed, and parameters are sent. Only then is the waveform file
                // written, set as payload, armed and played.
                AssertInOrder(firmware, 0, "AppIsLoading id=\"StubNR5G\"", "SystemResourcesAcquire", "HwInitAlignment",
                    "HwCheckBitAlignment", "HwEndAlignment", "HwApplyRouting", "AppParameterSetOutputRms channel=0 rms=0.5",
                    "FileOpen name=\"WFM1:AUTOGEN_WAVEFORM\" mode=\"w\"", "FileWrite handle=1 data=(4096 bytes)",
                    "HwSetPayload name=\"WFM1:AUTOGEN_WAVEFORM\" -> payloadUsed=True", "HwArm -> armSuccess=True", "HwPlay");
                byte[] waveform = File.ReadAllBytes(Path.Combine(session.Root, "WFM1", "AUTOGEN_WAVEFORM"));
                Assert.Equal(4096, waveform.Length);
                // Sample 0 has phase 0: cos gives 1 × 32767 = 0x7FFF, written high byte first, and
                // sin gives 0, 0.
                Assert.Equal(new byte[] { 0x7F, 0xFF, 0, 0 }, waveform.Take(4));

                int start = firmware.HostCalls.Count;
                // The application is named by its SCPI mnemonic here, by its Id above and by its
                // display name below; all three reach the same application.
                session.Execute("app STUB off", "AppStateChange id=\"StubNR5G\" state=False");
                AssertInOrder(firmware, start, "HwStop", "AppStateChange");

                start = firmware.HostCalls.Count;
                // The frequency is set while the application is off. The expected calls show that
                // turning it on then runs a power measurement before HwArm, matching the
                // measurement flag the "Freq" event sets in the application.
                firmware.Execute("freq 2e9");
                firmware.Execute("app Stub NR5G Waveform on");
                // The turn-on goes through firmware.Execute rather than session.Execute, so the
                // test waits for the state-change call from start before checking the order.
                Assert.True(firmware.WaitForHostCall("AppStateChange id=\"StubNR5G\" state=True", 10000, start));
                AssertInOrder(firmware, start, "HwInitPowerMeasurement", "HwEndPowerMeasurement", "HwArm", "HwPlay");
                // No message means no error was reported at any step.
                Assert.Empty(firmware.Messages);
                session.Quit();
            }
        }

        [Fact]
        public void UnlicensedApplicationIsNeitherPublishedNorTurnedOn()
        {
            using (FirmwareSession session = new FirmwareSession(firmware => { }))
            {
                // An application without a license is never published to the firmware.
                Assert.DoesNotContain(session.Firmware.HostCalls, c => c.Contains("AppPublish"));
                session.Execute("app StubNR5G on", "ReportMessage");
                Assert.Equal("Application StubNR5G is not licensed.", session.Firmware.Messages.Single().Text);
                // Refusal happens before loading, so no AppIsLoading call is made.
                Assert.DoesNotContain(session.Firmware.HostCalls, c => c.Contains("AppIsLoading"));
                session.Quit();
            }
        }
        [Fact]
        public void PowerMeasurementWhilePlayingPutsTheDataPathsBack()
        {
            using (ControllerSession session = new ControllerSession(new StubWaveformApplication.StubWaveformApplication(), "/simulation"))
            {
                session.Controller.SetApplicationState("StubNR5G", true);
                var board = ServiceProvider.GetService<DiagnosticAccess>().HardwareResourceManager.GetFxDevice(0).TheBoard;
                // The register reads 3 while playing and again after the power measurement, so the
                // measurement leaves it as it found it.
                Assert.Equal(3UL, board["FX_RESET_CNTRL"]);
                session.Controller.ProcessProcedure(ProcedureType.PowerMeasurement);
                Assert.Equal(3UL, board["FX_RESET_CNTRL"]);
            }
        }

        /// <summary>
        /// Always reporting the measurement unfinished makes the controller wait until its own
        /// limit.
        /// </summary>
        private class NeverMeasuringApplication : StubWaveformApplication.StubWaveformApplication
        {
            public override bool IsPowerMeterMeasFinished()
            {
                return false;
            }
        }

        [Fact]
        public void PowerMeasurementThatNeverFinishesGivesUpAfterThreeSeconds()
        {
            NeverMeasuringApplication app = new NeverMeasuringApplication();
            using (ControllerSession session = new ControllerSession(app))
            {
                DirectedEventArgs frequency = new DirectedEventArgs("Freq");
                frequency.Data.Add("Freq", 2e9);
                // A "Freq" event sets the application's measurement flag, so turning it on needs a
                // power measurement.
                app.DirectedEventReceived(app, frequency);

                Stopwatch watch = Stopwatch.StartNew();
                session.Controller.SetApplicationState("StubNR5G", true);
                // The lower bound checks the controller waited about three seconds; the upper
                // bound leaves slack for a slow machine.
                Assert.InRange(watch.Elapsed.TotalSeconds, 3, 10);
                FirmwareStandIn firmware = session.Link.Firmware;
                Assert.Equal("Power measurement timed out.", firmware.Messages.Single().Text);
                // After the timeout the measurement is still ended, exactly one message is
                // reported and play is never reached.
                AssertInOrder(firmware, 0, "HwInitPowerMeasurement", "HwEndPowerMeasurement");
                Assert.DoesNotContain(firmware.HostCalls, c => c.Contains("HwPlay"));
            }
        }
    }
}
