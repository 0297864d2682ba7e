/*
 * Runs the host side of a one-channel instrument. The constructor wires one HardwareController
 * into seven procedures that the base class dispatches. Startup then registers the file system,
 * RPC wrapper and parameter transfer as services, declares one IQ board, starts the hardware and
 * imports the applications into an ApplicationManager. Firmware notifications go through a
 * FirmwareHostRpcClient that is looked up on each use; when none is registered they are skipped,
 * but local state still changes. The last playing state reported for each waveform application is
 * kept, so the firmware hears only changes. Commands run through Report give the caller no
 * exception, while the data transformer and legacy mode setters let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.Hardware;
using Agilent.SS.Api;
using Agilent.SS.Api.Capability;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Application;
using Agilent.SS.Diagnostic;
using Agilent.SS.Host.Compact.Diagnostic;
using Agilent.SS.Host.Compact.Parameters;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Host.Compact
{
    /// <summary>
    /// The one-channel instrument controller: it creates and joins the host's procedures, hardware,
    /// file system, parameter transfer and applications, and carries out the firmware's commands.
    /// A command that fails is published as a message instead of being thrown to its caller.
    /// </summary>
    public class InstrumentController : InstrumentControllerBase
    {
        private readonly HardwareController m_hwController;
        private readonly OneChanGenConfigProcedure m_configProcedure;
        private readonly OneChanStopProcedure m_stopProcedure;
        /// <summary>
        /// Last playing state sent to the firmware, keyed by application id; an id not yet present
        /// counts as false, so an application is first reported when it starts playing.
        /// </summary>
        private readonly Dictionary<string, bool> m_appStates = new Dictionary<string, bool>();
        /// <summary>
        /// Stays null until Startup creates and starts it.
        /// </summary>
        private InternalTestController m_internalTestController;

        public InstrumentController()
        {
            // Created first because every procedure below takes it. The configure and stop
            // procedures are also kept in fields, because LoadedConfiguration and PreSet call them
            // directly rather than through ProcessProcedure.
            m_hwController = new HardwareController();
            m_configProcedure = new OneChanGenConfigProcedure(m_hwController, this);
            m_stopProcedure = new OneChanStopProcedure(m_hwController, this);
            AddProcedure(m_configProcedure);
            AddProcedure(new OneChanArmProcedure(m_hwController, this));
            AddProcedure(new OneChanPlayProcedure(m_hwController, this));
            AddProcedure(m_stopProcedure);
            AddProcedure(new OneChannelPowerMeasurementProcedure(m_hwController, this));
            AddProcedure(new OneChanSaveProcedure(this));
            AddProcedure(new OneChanRecallProcedure(this));

            // Built here so that Startup registers this same instance as the ParameterTransferBase
            // service.
            ParameterTransferService = new ArmadaParameterTransferService(this);
            AuxPortService = new AuxPortService();
            // Applications holds an empty array until Startup replaces it, so
            // StoreApplicationState before Startup loops over nothing instead of hitting null.
            Applications = new ApplicationBase[0];
        }

        public IEnumerable<ApplicationBase> Applications { get; private set; }
        public ArmadaParameterTransferService ParameterTransferService { get; private set; }
        public AuxPortService AuxPortService { get; private set; }
        public bool SharedResourcesAcquired { get; private set; }

        public string Id
        {
            get { return LoadedConfiguration.Name; }
        }

        public ConfigurationSettings LoadedConfiguration
        {
            get { return m_configProcedure.LoadedConfiguration; }
        }

        public bool IsSelfTestRunning
        {
            get { return m_hwController.HardwareAccess.DiagnosticAccess.IsSelfTestRunning; }
        }

        private Agilent.SS.Hardware.Compact.HardwareAccess HardwareAccess
        {
            // Direct cast, so it throws InvalidCastException if the controller's HardwareAccess is
            // of another type; only the data transformer methods use it.
            get { return (Agilent.SS.Hardware.Compact.HardwareAccess)m_hwController.HardwareAccess; }
        }

        private static FirmwareHostRpcClient Firmware
        {
            // Looked up anew on every access and may be null; callers test it before each use.
            get { return ServiceProvider.GetService<FirmwareHostRpcClient>(); }
        }

        public override void Startup()
        {
            ServiceProvider.AddService(typeof(FileSystemBase), new SigGenFileSystem());
            ServiceProvider.AddService(typeof(Agilent.SS.Api.Rpc), new RpcWrapper());
            ServiceProvider.AddService(typeof(ParameterTransferBase), ParameterTransferService);
            // The channel of this instrument is one I/Q baseband channel.
            ServiceProvider.GetService<CapabilityRegistry>().AddHostCapability(new ApplicationHostCapability(
                new HardwareCapability(new List<BoardInfo> { new BoardInfo { DeviceType = HwDeviceType.IQ } })));

            m_hwController.Startup();

            // A null result from GetExportedValues becomes an empty list. Otherwise ToList fixes
            // the set, so later enumerations of Applications see the same objects.
            ImportsProvider.InitializeImports();
            IEnumerable<ApplicationBase> applications = ImportsProvider.GetExportedValues<ApplicationBase>();
            Applications = applications == null ? new List<ApplicationBase>() : applications.ToList();
            // PreSet and GetApplicationStatusReport fetch this manager from ServiceProvider, so
            // they depend on Startup having run.
            ServiceProvider.AddService(typeof(ApplicationManager), new ApplicationManager(Applications));

            m_internalTestController = new InternalTestController();
            m_internalTestController.Startup();
        }

        public override void Shutdown()
        {
            m_hwController.Shutdown();
        }

        /// <summary>
        /// An arm without arguments arms everything, since the hardware arms only for an ArmEventArgs.
        /// </summary>
        public override void ProcessProcedure(ProcedureType procedure, params object[] args)
        {
            if (procedure == ProcedureType.Arm && args.Length == 0)
            {
                args = new object[] { new ArmEventArgs() };
            }
            base.ProcessProcedure(procedure, args);
        }

        public void SetApplicationState(string appId, bool state)
        {
            Report(() =>
            {
                // If Configure throws, StoreApplicationState is skipped and only the exception is
                // published.
                ProcessProcedure(ProcedureType.Configure, appId, state);
                StoreApplicationState();
            });
        }

        public void Save(Stream stream)
        {
            Report(() => ProcessProcedure(ProcedureType.Save, stream));
        }

        public void Recall(Stream stream)
        {
            Report(() => ProcessProcedure(ProcedureType.Recall, stream));
        }

        public void PreSet()
        {
            Report(() =>
            {
                // The output is turned off before the applications and the configuration are
                // reset. An exception in any step skips the steps after it.
                m_stopProcedure.TurnOffQuietly();
                ServiceProvider.GetService<ApplicationManager>().ResetApplications();
                m_configProcedure.Reset();
            });
        }

        /// <summary>
        /// Tells the firmware each waveform application whose playing state changed since the last call.
        /// </summary>
        internal void StoreApplicationState()
        {
            // Example: application "A" is active, IsPlaying is true and nothing is stored yet
            // (false). The call sends AppStateChange("A" bytes, 1, true) and stores true. Repeated
            // calls send nothing until the state flips back to false.
            foreach (WaveformAppBase app in Applications.OfType<WaveformAppBase>())
            {
                bool playing = app.IsActive && IsPlaying;
                bool stored;
                m_appStates.TryGetValue(app.Id, out stored);
                // Without a firmware client the new state is still stored below, so that change is
                // never sent later, even once a client appears.
                if (stored != playing && Firmware != null)
                {
                    // The id goes as UTF-8 bytes plus their count; for example "abc" gives 3 bytes
                    // and the length 3.
                    byte[] id = Encoding.UTF8.GetBytes(app.Id);
                    Firmware.AppStateChange(id, id.Length, playing);
                }
                m_appStates[app.Id] = playing;
            }
        }

        /// <summary>
        /// Puts back the playback that a power measurement held: while the instrument plays, the
        /// host's data paths run again.
        /// </summary>
        internal void RestoreApplicationState()
        {
            // Arms the hardware controller directly, bypassing the procedure list; when nothing
            // plays, this does nothing.
            if (IsPlaying)
            {
                m_hwController.ProcessProcedure(ProcedureType.Arm, new ArmEventArgs(true, false));
            }
        }

        internal void InformAppIsTurningOn(string appId)
        {
            if (Firmware != null)
            {
                byte[] id = Encoding.UTF8.GetBytes(appId);
                Firmware.AppIsLoading(id, id.Length);
            }
        }

        internal void AcquireSharedResources()
        {
            if (Firmware != null)
            {
                Firmware.SystemResourcesAcquire();
            }
            // Set even when no firmware client exists; only InformSharedResourcesReleased clears
            // it.
            SharedResourcesAcquired = true;
        }

        public void InformSharedResourcesReleased()
        {
            SharedResourcesAcquired = false;
        }

        internal void BeginPowerMeasurement()
        {
            if (Firmware != null)
            {
                // The firmware is told before the procedure runs. The procedure goes through
                // ProcessProcedure, but only Arm gets argument substitution there.
                Firmware.HwInitPowerMeasurement();
            }
            ProcessProcedure(ProcedureType.PowerMeasurement);
        }

        internal void EndPowerMeasurement()
        {
            if (Firmware != null)
            {
                // Only notifies the firmware; resuming playback is left to
                // RestoreApplicationState.
                Firmware.HwEndPowerMeasurement();
            }
        }

        /// <summary>
        /// The loaded application's status items laid out by its fixed status layout; null when no
        /// waveform application is loaded. The caller cuts the report to its sizes.
        /// </summary>
        public IEnumerable<Tuple<int, string>> GetApplicationStatusReport(bool fullUpdate, int textItemIndexMax, int textItemBufMax)
        {
            // The "as" cast gives null when the loaded application is not a WaveformAppBase, and
            // this method then returns null.
            WaveformAppBase app = ServiceProvider.GetService<ApplicationManager>().GetApplication(m_configProcedure.LoadedApplication) as WaveformAppBase;
            return app == null ? null : ArmadaStatusLayout.GetStatusReport(app.FixedStatusLayout, app.StatusItems, fullUpdate);
        }

        public void SetLegacyMode(bool legacyMode)
        {
            // Not wrapped in Report: an exception here, and in the data transformer setters below,
            // reaches the caller.
            ParameterTransferService.SetOperatingMode(legacyMode);
        }

        public void SetDataTransformerState(string appId, int stateEnum)
        {
            HardwareAccess.SetDataTransformerState(stateEnum);
        }

        public void SetDataTransformerDataFlowEnable(bool play)
        {
            HardwareAccess.SetDataTransformerDataFlowEnable(play);
        }

        public void SetDataTransformerFeldsparSetup(byte[] feldsparSetup, int feldsparSetupLen)
        {
            HardwareAccess.SetDataTransformerFeldsparSetup(feldsparSetup, feldsparSetupLen);
        }

        public void ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation()
        {
            HardwareAccess.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation();
        }

        /// <summary>
        /// Writes the real-time board's description into the first Fx board.
        /// </summary>
        public void SetBoardDescription(int hwId, byte[] partNum, byte[] serialNum, byte[] revision, byte[] name,
            int ofRevision, int optionFlags, int extra)
        {
            Report(() =>
            {
                DiagnosticAccess diagnostics = m_hwController.HardwareAccess.DiagnosticAccess;
                // The board is selected first, so the write that follows goes to Fx board 0.
                diagnostics.SelectBoard(BoardTypeEnum.Fx, 0, 0);
                // Each int becomes 4 bytes in machine byte order; for example, hwId 1 gives 01 00
                // 00 00 on a little-endian machine. ofRevision is passed before name, unlike the
                // parameter order.
                diagnostics.WriteBoardDescription(BitConverter.GetBytes(hwId), partNum, serialNum, revision,
                    BitConverter.GetBytes(ofRevision), name, BitConverter.GetBytes(optionFlags), BitConverter.GetBytes(extra));
            });
        }

        private static void Report(Action command)
        {
            // Every exception type is caught. When no MessagePublisher is registered the exception
            // is dropped, and the caller cannot tell that the command failed.
            try
            {
                command();
            }
            catch (Exception e)
            {
                MessagePublisher publisher = ServiceProvider.GetService<MessagePublisher>();
                if (publisher != null)
                {
                    publisher.PublishMessage(e);
                }
            }
        }
    }
}
