/*
 * Checks three ways the host stores and restores instrument state. HostSaveRecaller writes an XML
 * block holding the loaded waveform application and whether it is playing, and Recall reads it
 * back. A binary image built by the State helper is passed to the controller's Recall to show that
 * bad lengths are refused without disturbing the running application. Saving through the RPC
 * dispatch splits the state into 4096-byte chunks, and a save to a file produces the same bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.SS.Api;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Application;
using Agilent.SS.Host.Compact;
using Agilent.SS.Host.Compact.Command;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SS.Host.Compact.Scpi;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    public class SaveRecallTests
    {
        [Fact]
        public void HostBlockHoldsTheLoadedApplicationAndItsPlayingState()
        {
            CapeTownCommandLineArgs.ProcessArgs(new string[0]);
            InstrumentController controller = new InstrumentController();
            HostSaveRecaller recaller = new HostSaveRecaller(controller);
            // Save yields null until SetWaveformApplication is called below, so this check must
            // come first.
            Assert.Null(recaller.Save());

            controller.LoadedConfiguration.SetWaveformApplication(0, "Stub NR5G Waveform", BBGType.Playback);
            controller.IsPlaying = true;
            byte[] saved = recaller.Save();
            // The Application element takes its Id from the loaded configuration and its State
            // from IsPlaying (True here). It sits inside a Host element whose Id and Version are
            // fixed.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><Host><Id>One Channel Baseband Generator</Id><Version>1.0</Version>"
                + "<Configuration><Application><Id>Stub NR5G Waveform</Id><State>True</State></Application></Configuration></Host>",
                Encoding.UTF8.GetString(saved));

            string appId;
            bool state;
            recaller.Recall(saved, out appId, out state);
            Assert.Equal("Stub NR5G Waveform", appId);
            Assert.True(state);
            // Recall also finds an Application element placed directly under Host, with no
            // Configuration, Id or Version around it. With no State element, the state comes back
            // false.
            recaller.Recall(Encoding.UTF8.GetBytes("<Host><Application><Id>x</Id></Application></Host>"), out appId, out state);
            Assert.Equal("x", appId);
            Assert.False(state);
        }

        /// <summary>
        /// Builds a binary recall image by running each action in order against one writer. The
        /// bytes are then copied into a fresh MemoryStream at position zero, so Recall reads from
        /// the start. BinaryWriter writes an int as 4 bytes, a double as 8 and a string with a
        /// length prefix.
        /// </summary>
        private static MemoryStream State(params Action<BinaryWriter>[] parts)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (Action<BinaryWriter> part in parts)
                part(writer);
            return new MemoryStream(stream.ToArray());
        }

        [Fact]
        public void RecallRefusesBadLengthsKeepsTheApplicationAndTakesATruncatedAppSection()
        {
            StubWaveformApplication.StubWaveformApplication app = new StubWaveformApplication.StubWaveformApplication();
            using (ControllerSession session = new ControllerSession(app))
            {
                FirmwareStandIn firmware = session.Link.Firmware;
                session.Controller.SetApplicationState("StubNR5G", true);
                Assert.True(app.IsActive && session.Controller.IsPlaying);

                // A leading -1, and a leading 1000 followed by only 40 bytes, are both refused
                // with the same invalid-argument message, which is counted twice below.
                session.Controller.Recall(State(w => w.Write(-1)));
                session.Controller.Recall(State(w => w.Write(1000), w => w.Write(new byte[40])));
                Assert.Equal(2, firmware.Messages.Count(m => m.Text == "Failed to recall the settings.  Invalid recall argument."));
                // Both refused recalls leave the application active and playing.
                Assert.True(app.IsActive && session.Controller.IsPlaying);

                // After 0 and 2, the image holds two sections, each a name, a count and data. The
                // first gives 8 bytes for the double 3e9; the second claims 8 but supplies only 3.
                // Recall still accepts it: no message is added and the status shows the 3e9
                // carrier.
                session.Controller.Recall(State(w => w.Write(0), w => w.Write(2),
                    w => w.Write("StubNR5G"), w => w.Write(8), w => w.Write(3e9),
                    w => w.Write("StubNR5G"), w => w.Write(8), w => w.Write(new byte[3])));
                Assert.Equal(2, firmware.Messages.Count);
                Assert.Contains(app.StatusItems, i => i.DisplayedText == "Carrier 3000000000 Hz");
            }
        }

        /// <summary>
        /// The returned array is sized so the whole saved state is exactly 2 × 4096 = 8192 bytes:
        /// 8171 bytes here plus the 21 bytes counted in the comment below.
        /// </summary>
        private class SizedApplication : StubWaveformApplication.StubWaveformApplication
        {
            public override byte[] Save()
            {
                // With no application loaded the state is 4 + 4 + (1 + 8) + 4 bytes besides these.
                return new byte[2 * 4096 - 21];
            }
        }

        [Fact]
        public void SaveStateEndsAStateOfWholeChunksWithAnEmptyLastChunk()
        {
            using (ControllerSession session = new ControllerSession(new SizedApplication()))
            {
                HostCommandRpcDispatch dispatch = new HostCommandRpcDispatch();
                // These two calls are asserted false before the controller is registered with
                // ArmadaCoreRpcManager; SaveState is called only after registration.
                Assert.False(dispatch.PresetState());
                Assert.False(dispatch.SystemSetRTBoardInfo(1, new byte[0], 0, new byte[0], 0, new byte[0], 0, new byte[0], 0, 0, 0, 0));
                new ArmadaCoreRpcManager(ConnectivityServer.Instance).RegisterInstrumentController(session.Controller);
                Assert.True(dispatch.SaveState());
                FirmwareStandIn firmware = session.Link.Firmware;
                // An 8192-byte state fills exactly two 4096-byte chunks. The end flag therefore
                // comes in a third call that carries no data and dataEnd=True.
                Assert.Equal(new[] { "data=(4096 bytes) dataEnd=False", "data=(4096 bytes) dataEnd=False", "data= dataEnd=True" },
                    firmware.HostCalls.Where(c => c.Contains("SaveStateData")).Select(c => c.Substring(c.IndexOf("data="))));
                Assert.Equal(2 * 4096, firmware.SavedState.Length);

                // Saving to a file through ProcessProcedure must give the same bytes the firmware
                // received over the chunked calls.
                string file = Path.Combine(session.Link.Root, "new.state");
                session.Controller.ProcessProcedure(ProcedureType.Save, file);
                Assert.Equal(firmware.SavedState, File.ReadAllBytes(file));

                // Mode argument 0 maps to Target and 2 maps to Host.
                Assert.True(dispatch.SetAuxOperatingMode(0));
                Assert.Equal(Agilent.SS.Api.AuxPortOperatingModeEnum.Target, session.Controller.AuxPortService.OperatingMode);
                Assert.True(dispatch.SetAuxOperatingMode(2));
                Assert.Equal(Agilent.SS.Api.AuxPortOperatingModeEnum.Host, session.Controller.AuxPortService.OperatingMode);
            }
        }
    }
}
