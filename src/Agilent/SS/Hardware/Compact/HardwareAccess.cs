/*
 * Adapts the shared hardware-access base to the compact host. The constructor takes the simulation
 * flag from the parsed command line, builds the resource manager, registers the component provider
 * and diagnostic access as services, and looks up the firmware RPC client. The base-class hooks
 * for routing, alignment, arm, play and stop forward to that client, and do nothing when it is
 * null. Data transformer calls go to the first allocated Wideband device, and only when that
 * device is a WaveformAppDevice.
 */
using System.Collections.Generic;
using System.Linq;

using Agilent.SS.Api;
using Agilent.SS.Hardware.Component;
using Agilent.SS.Hardware.Component.Compact;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SS.Diagnostic;
using Agilent.SS.Diagnostic.Compact;
using Agilent.SS.Application;

using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.Hardware;
using Agilent.SignalSolution.Platform.Hardware.Feldspar;

namespace Agilent.SS.Hardware.Compact
{
    public class HardwareAccess : Agilent.SS.Hardware.HardwareAccessBase
    {
        /// <summary>
        /// Fetched once in the constructor. If no FirmwareHostRpcClient is registered at that
        /// moment it stays null, and every RPC hook below then returns without doing anything.
        /// </summary>
        private FirmwareHostRpcClient m_rpc;
  
        public HardwareAccess()
        {
            // Reads static state, so CapeTownCommandLineArgs.ProcessArgs must run before
            // construction; otherwise the default false is used.
            IsSimulation = Host.Compact.CapeTownCommandLineArgs.IsSimulationMode;

            HardwareResourceManager = new Host.Compact.HwResourceManager();
            // The component provider shares the same resource manager instance, so both see the
            // same device allocations.
            ComponentProvider = new HardwareComponentProvider(HardwareResourceManager);
            // Registered under the base type ComponentProviderBase, so lookups by that type return
            // this provider.
            ServiceProvider.AddService(typeof(ComponentProviderBase), ComponentProvider);

            m_rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();

            // The `as` cast succeeds because HardwareResourceManager was just assigned a
            // Host.Compact.HwResourceManager.
            DiagnosticAccess = new DiagnosticHardwareAccess(HardwareResourceManager as Host.Compact.HwResourceManager);
            ServiceProvider.AddService(typeof(DiagnosticAccess), DiagnosticAccess);
        }

        protected override void UpdateCapabilities()
        {
            var fxDevices = HardwareResourceManager.GetFxDevices();

            var boardInfoList = new List<BoardInfo>();

            foreach (var device in fxDevices)
            {
                // Each Fx device is allocated before its FPGA is loaded and its board info is
                // read. With no Fx devices the capability is built from an empty list.
                device.Allocate(0, HwDeviceType.Fx, false);

                device.LoadFpga();

                var boardInfo = device.GetBoardInfo();
                // Overwrites whatever device type the board info carried, so every entry in the
                // capability is tagged Fx.
                boardInfo.DeviceType = HwDeviceType.Fx;
                boardInfoList.Add(boardInfo);
            }

            Capability = new HardwareCapability(boardInfoList);
        }

        protected override void ReleaseDevices()
        {
            HardwareResourceManager.ReleaseDevices(HwDeviceType.Wideband);
        }

        public virtual void SetDataTransformerFeldsparSetup(byte[] feldsparSetup, int feldsparSetupLen)
        {
            // Only the first allocated Wideband entry is used; any further entries are ignored,
            // and with none the call does nothing.
            var device = HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).FirstOrDefault();
            if (device != null)
            {
                var waveformDevice = device.Device as WaveformAppDevice;
                if (waveformDevice != null)
                {
                    // The device turns the raw bytes, of which only feldsparSetupLen are
                    // meaningful, into a FeldsparSetup before it is applied.
                    FeldsparSetup fS = waveformDevice.DeserializeFeldsparSetup(feldsparSetup, feldsparSetupLen);
                    waveformDevice.SetDataTransformerFeldsparSetup(fS);
                }
            }
        }

        public virtual void SetDataTransformerDataFlowEnable(bool play)
        {
            var device = HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).FirstOrDefault();
            if (device != null)
            {
                var waveformDevice = device.Device as WaveformAppDevice;
                if (waveformDevice != null)
                {
                    waveformDevice.SetDataTransformerDataFlowEnable(play);
                }
            }
        }

        public virtual void ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation()
        {
            var device = HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).FirstOrDefault();
            if (device != null)
            {
                var waveformDevice = device.Device as WaveformAppDevice;
                if (waveformDevice != null)
                {
                    waveformDevice.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation();
                }
            }
        }

        protected override void LoadFpgas()
        {
            // Only the first Fx device is handled. Its FPGA is loaded before it is taken out of
            // reset, and after that the first allocated Wideband device gets its FPGA.
            var fx = HardwareResourceManager.GetFxDevices().FirstOrDefault();
            if (fx != null)
            {
                fx.LoadFpga();
                fx.TakeOutOfReset();
            }

            var device = HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).FirstOrDefault();
            if (device != null)
            {
                device.Device.LoadFpga();
            }
        }

        /// <summary>
        /// This hook and the three alignment hooks below each forward one stage notification to
        /// firmware over RPC, with no return value checked.
        /// </summary>
        protected override void ApplyRoutingsCompleted()
        {
            if (m_rpc != null)
            {
                m_rpc.HwApplyRouting();
            }
        }

        protected override void InitAlignmentCompleted()
        {
            if (m_rpc != null)
            {
                m_rpc.HwInitAlignment();
            }
        }

        protected override void CheckBitAlignmentCompleted()
        {
            if (m_rpc != null)
            {
                m_rpc.HwCheckBitAlignment();
            }
        }

        protected override void EndAlignmentCompleted()
        {
            if (m_rpc != null)
            {
                m_rpc.HwEndAlignment();
            }
        }

        protected override void OnArm(params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            // if the user wants to arm all hardware (including the flea) 
            Host.Compact.ArmEventArgs ae = args[0] as Host.Compact.ArmEventArgs;
            if (ae == null)
            {
                return;
            }

            // ArmAll takes precedence: if both flags are set, only base.Arm(null) runs. ArmHarness
            // alone enables the data paths without calling base.Arm.
            if (ae.ArmAll)
            {
                base.Arm(null);
            }
            else if (ae.ArmHarness)
            {
                EnableDataPaths();
            }
        }

        protected override void OnArmRequested()
        {
            if (m_rpc != null)
            {
                bool value = false;
                m_rpc.HwArm(out value);
                // Firmware reports the outcome through the out flag; false becomes a
                // SignalSolutionMessage exception. With no RPC client, arming is skipped without
                // error.
                if (!value)
                {
                    throw new SignalSolutionMessage("Hardware ARM failed!", string.Format("HardwareAccess::OnArmRequested: Failed to ARM!"));
                }
            }
        }

        protected override void OnPlayRequested()
        {
            if (m_rpc != null)
            {
                m_rpc.HwPlay();
            }
        }

        protected override void OnStop(params object[] args)
        {
            // Defaults to stopping firmware too. A first argument that is not a bool makes the
            // cast throw, the exception is swallowed, and the default stays true.
            bool stopFlea = true;

            if (args != null && args.Length > 0)
            {
                try
                {
                    stopFlea = (bool)args[0];
                }
                catch { }
            }

            if (stopFlea && m_rpc != null)
            {
                m_rpc.HwStop();
            }

            // Runs whether or not firmware was told to stop.
            DisableDataPaths();
        }

        public override void Download(DataSource dataSource)
        {
            // Currently, ignore this for real-time
        }

        public void SetDataTransformerState(int stateEnum)
        {
            var device = HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).FirstOrDefault();
            if (device != null)
            {
                var waveformDevice = device.Device as WaveformAppDevice;
                if (waveformDevice != null)
                {
                    // The integer is passed through unchanged; its meaning is defined by the
                    // device.
                    waveformDevice.SetDataTransformerState(stateEnum);
                }
            }
        }
    }
}
