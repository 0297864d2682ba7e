// Stand-in of the vendor platform's hardware libraries: boards, PCI drivers (no devices here), register
// maps (a simulated board keeps its registers in memory), FPGA images and their converter, the DSP,
// hardware components, the resource manager, the hardware access base and the diagnostics base.
// The drivers, the DSP, the FPGA images and the converter are plain stand-ins that only let src/ run.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SignalSolution.Platform.Hardware;
using Agilent.SignalSolution.Platform.Hardware.Feldspar;
using Agilent.SS.Api;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Hardware.Component;

namespace Agilent.SignalSolution.Platform.DeviceDrivers
{
    public enum HWBoardType
    {
        HermesFx,
        KT56_HermesBoard = HermesFx,
        KTS3x2_ClockMasterBoard,
        HermesT90008_IOBoard,
    }

    public enum PCBusType
    {
        Abstract,
        KT57,
    }

    public enum BoardComponentType
    {
        FxFpga,
        RealtimeDsp,
        FXFpgaRegisterAccess,
        FxModuleDescription,
    }

    public class BoardComponent
    {
        public BoardComponent(string name, BoardComponentType componentType, int index, int boardIndex, HWBoardType boardType)
        {
            ComponentType = componentType;
        }

        public BoardComponentType ComponentType { get; private set; }
    }

    /// <summary>
    /// A board; its registers (named bitfields, and byte areas of each component) live in memory.
    /// </summary>
    public class Board
    {
        private readonly Dictionary<string, ulong> m_registers = new Dictionary<string, ulong>();
        private readonly Dictionary<Tuple<BoardComponentType, int>, byte[]> m_registerData = new Dictionary<Tuple<BoardComponentType, int>, byte[]>();

        public Board(int slot, bool realHW, string name, int boardIndex, HWBoardType boardType, PCBusType busType,
            object driver, int firstChannel, int channelCount)
        {
            Slot = slot;
            RealHW = realHW;
            Name = name;
            BoardIndex = boardIndex;
            BoardType = boardType;
            Driver = driver;
            ChannelCount = channelCount;
        }

        public int Slot { get; private set; }
        public bool RealHW { get; private set; }
        public string Name { get; private set; }
        public int BoardIndex { get; private set; }
        public HWBoardType BoardType { get; private set; }
        public object Driver { get; private set; }
        public int ChannelCount { get; private set; }

        public ulong this[string register]
        {
            get
            {
                ulong value;
                lock (m_registers)
                    return m_registers.TryGetValue(register, out value) ? value : 0;
            }
            set
            {
                lock (m_registers)
                    m_registers[register] = value;
            }
        }

        public void WriteRegisterData(BoardComponentType component, int offset, byte[] data)
        {
            lock (m_registerData)
                m_registerData[Tuple.Create(component, offset)] = (byte[])data.Clone();
        }

        public byte[] ReadRegisterData(BoardComponentType component, int offset, int length)
        {
            byte[] result = new byte[length];
            byte[] data;
            lock (m_registerData)
            {
                if (m_registerData.TryGetValue(Tuple.Create(component, offset), out data))
                    Array.Copy(data, result, Math.Min(length, data.Length));
            }
            return result;
        }

        public void ConfigureComponent(BoardComponent component, byte[] image)
        {
        }
    }

    /// <summary>
    /// Plain stand-in of a connection to the realtime DSP: every request is answered with zeros,
    /// after the request's sequence number when it is a RAPID request.
    /// </summary>
    public class DspConnection : IRapidConnection
    {
        private byte[] m_lastRequest = new byte[0];

        public void Send(byte[] data, int length, int timeoutMs)
        {
            m_lastRequest = data.Take(length).ToArray();
        }

        public void Receive(ref byte[] data, int length, int timeoutMs)
        {
            data = new byte[length];
            if (m_lastRequest.Length >= 8 && length >= 4)
                Array.Copy(m_lastRequest, 4, data, 0, 4);
        }
    }

    /// <summary>
    /// Plain stand-in of the realtime DSP: it takes a boot image and answers with zeros.
    /// </summary>
    public class TigerSharc
    {
        public TigerSharc()
        {
            Port = new DspConnection();
        }

        public bool IsBooted { get; private set; }
        public DspConnection Port { get; private set; }

        public void Boot(byte[] image)
        {
            IsBooted = true;
        }
    }

    public class ImageCache
    {
        private static readonly ImageCache s_instance = new ImageCache();
        private readonly Dictionary<string, byte[]> m_images = new Dictionary<string, byte[]>();

        public static ImageCache Instance
        {
            get { return s_instance; }
        }

        public byte[] GetImage(string key)
        {
            byte[] image;
            return m_images.TryGetValue(key, out image) ? image : null;
        }

        public void AddImage(string key, byte[] image)
        {
            m_images[key] = image;
        }
    }

    public static class MercuryIIBitFileToImageConverter
    {
        public static byte[] Convert(ref byte[] bitFile, bool reverseBytesInWord)
        {
            return (byte[])bitFile.Clone();
        }
    }
}

namespace Agilent.SignalSolution.Platform.DeviceDrivers.PCIDriver
{
    public class MercuryII_Driver
    {
        public void ConfigureComponent(BoardComponent component, byte[] image, bool converted)
        {
        }
    }

    /// <summary>
    /// Plain stand-in of the PCI driver: there are no devices on this machine.
    /// </summary>
    public class Hg2Driver : IDisposable
    {
        private static readonly Hg2Driver s_instance = new Hg2Driver();

        public static Hg2Driver Instance()
        {
            return s_instance;
        }

        public bool Initialized { get; private set; }

        public IList<MercuryII_Driver> DeviceList
        {
            get { return new List<MercuryII_Driver>(); }
        }

        public void Initialize()
        {
            Initialized = true;
        }

        public MercuryII_Driver GetDriver(int index)
        {
            return DeviceList[index];
        }

        public void Dispose()
        {
            Initialized = false;
        }
    }
}

namespace Agilent.SignalSolution.Platform.Hardware
{
    public static class HwDeviceType
    {
        public const int IQ = 0x4;
        public const int Wideband = 0x8;
        public const int Fx = 0x10;
    }

    public class BoardInfo
    {
        public int DeviceType { get; set; }
    }

    public class HardwareCapability
    {
        public HardwareCapability(IList<BoardInfo> boardDescriptions)
        {
            BoardDescriptions = boardDescriptions;
        }

        public IList<BoardInfo> BoardDescriptions { get; private set; }
    }

    public enum ShiftValues
    {
        double_qs,
    }

    public class Register
    {
        public Register(BoardComponentType componentType)
        {
            ComponentType = componentType;
        }

        public BoardComponentType ComponentType { get; private set; }
    }

    /// <summary>
    /// A named register field of a board.
    /// </summary>
    public class Bitfield
    {
        private readonly Board m_board;
        private readonly string m_name;

        public Bitfield(Board board, string name, Register register)
        {
            m_board = board;
            m_name = name;
            Register = register;
        }

        public Register Register { get; private set; }

        public ulong Value
        {
            get { return m_board[m_name]; }
            set { m_board[m_name] = value; }
        }
    }

    public class BitfieldMap
    {
        private readonly Board m_board;

        public BitfieldMap(Board board)
        {
            m_board = board;
        }

        public Bitfield this[string name]
        {
            get { return new Bitfield(m_board, name, new Register(BoardComponentType.FxFpga)); }
        }
    }

    public class RegisterMapper
    {
        public Bitfield this[string name]
        {
            get { return new Bitfield(null, name, new Register(BoardComponentType.FxFpga)); }
        }

        /// <summary>
        /// Plain stand-in of the FPGA image store: an empty image.
        /// </summary>
        public byte[] GetImage(int index)
        {
            return new byte[0];
        }
    }

    public class FxRegisterMapper : RegisterMapper
    {
        private static readonly FxRegisterMapper s_instance = new FxRegisterMapper();

        public static FxRegisterMapper Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The register map of an Fx board. On a simulated board the links from the SX report trained (5).
        /// </summary>
        public BitfieldMap NewBitfieldMap(Board board, int index)
        {
            if (!board.RealHW)
            {
                for (int channel = 1; channel <= board.ChannelCount; channel++)
                    board[string.Format("FX_FROMSX{0}_STATUS", channel)] = 5;
            }
            return new BitfieldMap(board);
        }
    }
}

namespace Agilent.SignalSolution.Platform.Hardware.Feldspar
{
    public class FeldsparSetup
    {
        public FeldsparSetup(byte[] contents)
        {
            Contents = contents;
        }

        public byte[] Contents { get; private set; }
    }
}

namespace Agilent.SS.Hardware.Component
{
    /// <summary>
    /// A hardware component: allocated to a channel, it takes part in the alignment and arm steps.
    /// </summary>
    public abstract class HwComponentBase
    {
        protected HwComponentBase(Board board)
        {
            TheBoard = board;
        }

        public Board TheBoard { get; private set; }
        public bool IsAllocated { get; private set; }

        public void Allocate(int channel, int deviceType, bool shared)
        {
            IsAllocated = true;
        }

        public void Release()
        {
            IsAllocated = false;
        }

        public virtual void LoadFpga()
        {
        }

        public virtual void WriteTrainingPattern()
        {
        }

        public virtual void ResetRxStateMachineForTraining()
        {
        }

        public virtual bool CheckBitAlignment()
        {
            return true;
        }

        public virtual void SetTrainingMuxToTimeSkew()
        {
        }

        public virtual void EndAlignment()
        {
        }

        public virtual void EnableDataPath()
        {
        }

        public virtual void DisableDataPath()
        {
        }

        public virtual void Arm()
        {
        }

        public virtual void Clear()
        {
        }
    }

    public abstract class FxComponentBase : HwComponentBase
    {
        private readonly List<TigerSharc> m_tigerSharcs = new List<TigerSharc>();

        protected FxComponentBase(Board board)
            : base(board)
        {
            ChannelCount = board.ChannelCount;
            IsOddBoard = board.BoardIndex % 2 == 1;
        }

        public BitfieldMap RegisterMap { get; protected set; }
        public bool UseInternalMemoryComponent { get; protected set; }
        public MemoryComponentBase MemoryComponent { get; protected set; }
        public bool SumInterferer { get; set; }
        public bool IsOddBoard { get; private set; }
        public int ChannelCount { get; private set; }

        public virtual void ApplyRoutings()
        {
        }

        public virtual void EnableSyncReset()
        {
        }

        protected virtual byte[] GetFpgaBits()
        {
            return new byte[0];
        }

        public void TakeOutOfReset()
        {
            RegisterMap["FX_RESET_CNTRL"].Value = 1;
        }

        protected void CreateTigerSharcs()
        {
            m_tigerSharcs.Clear();
            m_tigerSharcs.Add(new TigerSharc());
        }

        public TigerSharc GetTigerSharc(int index)
        {
            if (m_tigerSharcs.Count == 0)
                CreateTigerSharcs();
            return m_tigerSharcs[index];
        }

        protected void SetShiftRegister(int channel, ShiftValues value)
        {
            RegisterMap[string.Format("FX_SHIFT_SEL{0}", channel + 1)].Value = (ulong)value;
        }

        public BoardInfo GetBoardInfo()
        {
            return new BoardInfo();
        }
    }

    /// <summary>
    /// A device that plays an application's waveform, with its data transformer controls. The
    /// device reports each change on the console.
    /// </summary>
    public abstract class WaveformAppDevice : HwComponentBase
    {
        protected WaveformAppDevice(Board board)
            : base(board)
        {
        }

        public void SetDataTransformerState(int state)
        {
            Console.WriteLine("Wideband device: data transformer state {0}", state);
        }

        public void SetDataTransformerDataFlowEnable(bool enable)
        {
            Console.WriteLine("Wideband device: data flow {0}", enable ? "on" : "off");
        }

        public FeldsparSetup DeserializeFeldsparSetup(byte[] setup, int length)
        {
            return new FeldsparSetup(setup.Take(length).ToArray());
        }

        public void SetDataTransformerFeldsparSetup(FeldsparSetup setup)
        {
            Console.WriteLine("Wideband device: Feldspar setup {0}", BitConverter.ToString(setup.Contents));
        }

        public void ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation()
        {
            Console.WriteLine("Wideband device: phase accumulation cleared");
        }
    }

    public abstract class FxDram : WaveformAppDevice
    {
        protected FxDram(Board board)
            : base(board)
        {
        }

        public MemoryComponentBase Downloader { get; protected set; }

        public override void WriteTrainingPattern()
        {
            WriteAlignmentPatterns();
        }

        protected virtual void WriteAlignmentPatterns()
        {
        }
    }

    /// <summary>
    /// Waveform memory of some channels: arming downloads the data source given to each channel.
    /// </summary>
    public abstract class MemoryComponentBase
    {
        private readonly DataSource[] m_dataSources;

        protected MemoryComponentBase(int numOfChannels)
        {
            ChannelCount = numOfChannels;
            m_dataSources = new DataSource[numOfChannels];
        }

        public int ChannelCount { get; private set; }
        public bool AbortRequested { get; set; }
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        public void SetDataSource(int channelIndex, DataSource dataSource)
        {
            m_dataSources[channelIndex] = dataSource;
        }

        public void Arm()
        {
            for (int channel = 0; channel < ChannelCount; channel++)
            {
                if (m_dataSources[channel] != null)
                    DownloadToChannel(channel, m_dataSources[channel]);
            }
            ArmAllChannels();
        }

        protected abstract void DownloadToChannel(int channelIndex, DataSource dataSource);

        protected abstract void ArmAllChannels();

        protected virtual void ClearChannel(int channelIndex)
        {
        }

        protected void RaiseDownloadProgressEvent(DownloadProgressEventArgs e)
        {
            if (DownloadProgress != null)
                DownloadProgress(this, e);
        }
    }

    /// <summary>
    /// Gives applications the components of their channel; allocating a channel creates its DRAM as
    /// the channel's wideband device.
    /// </summary>
    public abstract class ComponentProviderBase
    {
        protected ComponentProviderBase(Agilent.SS.Hardware.HwResourceManagerBase resourceManager)
        {
            ResourceManager = resourceManager;
        }

        public Agilent.SS.Hardware.HwResourceManagerBase ResourceManager { get; private set; }

        protected abstract FxDram CreateDram(Board board);

        public void AllocateChannel(int channel)
        {
            FxComponentBase fx = ResourceManager.GetFxDevice(0);
            FxDram dram = CreateDram(fx != null ? fx.TheBoard : null);
            dram.Allocate(channel, HwDeviceType.Wideband, false);
            ResourceManager.AddAllocatedDevice(HwDeviceType.Wideband, channel, dram);
        }

        public T GetComponent<T>(int channel) where T : class
        {
            return ResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband)
                .Where(e => e.Channel == channel).Select(e => e.Device as T).FirstOrDefault(d => d != null);
        }
    }
}

namespace Agilent.SS.Hardware
{
    public class DeviceEntry
    {
        public int DeviceType { get; set; }
        public int Channel { get; set; }
        public HwComponentBase Device { get; set; }
    }

    /// <summary>
    /// Finds the boards (simulated ones, or the driver's devices and the abstract boards), creates an
    /// Fx component for each Fx board, and keeps the devices allocated to channels.
    /// </summary>
    public abstract class HwResourceManagerBase
    {
        private readonly List<FxComponentBase> m_fxDevices = new List<FxComponentBase>();
        private readonly List<DeviceEntry> m_allocated = new List<DeviceEntry>();

        protected HwResourceManagerBase(bool isSimulation)
        {
            IsSimulation = isSimulation;
            PCIBoards = new Board[0];
        }

        public bool IsSimulation { get; private set; }
        protected Board[] PCIBoards { get; set; }

        public void Startup()
        {
            Board[] boards;
            if (IsSimulation)
            {
                boards = GetSimulatedBoards();
            }
            else
            {
                StartupDrivers();
                boards = PCIBoards.Concat(GetAbstractBoards()).ToArray();
            }
            foreach (Board board in boards.Where(b => b.BoardType == HWBoardType.HermesFx))
                m_fxDevices.Add(CreateFxComponent(board));
        }

        public void Shutdown()
        {
            if (!IsSimulation)
                CloseDrivers();
        }

        protected abstract void StartupDrivers();

        protected abstract void CloseDrivers();

        protected abstract Board[] GetAbstractBoards();

        protected abstract Board[] GetSimulatedBoards();

        protected abstract FxComponentBase CreateFxComponent(Board board);

        public List<FxComponentBase> GetFxDevices()
        {
            return new List<FxComponentBase>(m_fxDevices);
        }

        public FxComponentBase GetFxDevice(int index)
        {
            return index >= 0 && index < m_fxDevices.Count ? m_fxDevices[index] : null;
        }

        public void AddAllocatedDevice(int deviceType, int channel, HwComponentBase device)
        {
            m_allocated.Add(new DeviceEntry { DeviceType = deviceType, Channel = channel, Device = device });
        }

        public IEnumerable<DeviceEntry> GetAllocatedDeviceEntries(int deviceType)
        {
            return m_allocated.Where(e => e.DeviceType == deviceType).ToList();
        }

        public void ReleaseDevices(int deviceType)
        {
            foreach (DeviceEntry entry in GetAllocatedDeviceEntries(deviceType))
            {
                entry.Device.Release();
                m_allocated.Remove(entry);
            }
        }

        public void ReleaseAllDevices()
        {
            m_allocated.ForEach(e => e.Device.Release());
            m_allocated.Clear();
            m_fxDevices.ForEach(d => d.Release());
        }
    }

    /// <summary>
    /// The hardware steps of each procedure. Configure allocates the mapped channels, loads the
    /// FPGAs, aligns the links of the allocated devices and applies the Fx routings; arm arms the
    /// devices and enables their data paths before the firmware arms.
    /// </summary>
    public abstract class HardwareAccessBase
    {
        public bool IsSimulation { get; protected set; }
        public HwResourceManagerBase HardwareResourceManager { get; protected set; }
        public ComponentProviderBase ComponentProvider { get; protected set; }
        public Agilent.SS.Diagnostic.DiagnosticAccess DiagnosticAccess { get; protected set; }
        public HardwareCapability Capability { get; protected set; }

        private IEnumerable<HwComponentBase> AllocatedDevices
        {
            get
            {
                return HardwareResourceManager.GetFxDevices().Where(d => d.IsAllocated).Cast<HwComponentBase>()
                    .Concat(HardwareResourceManager.GetAllocatedDeviceEntries(HwDeviceType.Wideband).Select(e => e.Device))
                    .ToList();
            }
        }

        public void Startup()
        {
            HardwareResourceManager.Startup();
            UpdateCapabilities();
            DiagnosticAccess.Startup();
        }

        public void Shutdown()
        {
            HardwareResourceManager.Shutdown();
        }

        public void Process(ProcedureType procedure, object[] args)
        {
            switch (procedure)
            {
                case ProcedureType.Configure:
                    Configure((ConfigurationSettings)args[0]);
                    break;
                case ProcedureType.Arm:
                    OnArm(args);
                    break;
                case ProcedureType.Play:
                    OnPlayRequested();
                    break;
                case ProcedureType.Stop:
                    OnStop(args);
                    break;
            }
        }

        private void Configure(ConfigurationSettings configuration)
        {
            ReleaseDevices();
            foreach (ILogicalResource resource in configuration.ResourceMappings.SelectMany(m => m.Resources))
                ComponentProvider.AllocateChannel(resource.Channel);
            LoadFpgas();

            IEnumerable<HwComponentBase> devices = AllocatedDevices;
            foreach (HwComponentBase device in devices)
                device.WriteTrainingPattern();
            InitAlignmentCompleted();
            foreach (HwComponentBase device in devices)
            {
                device.ResetRxStateMachineForTraining();
                device.CheckBitAlignment();
            }
            CheckBitAlignmentCompleted();
            foreach (HwComponentBase device in devices)
                device.EndAlignment();
            EndAlignmentCompleted();
            foreach (FxComponentBase fx in devices.OfType<FxComponentBase>())
                fx.ApplyRoutings();
            ApplyRoutingsCompleted();
        }

        public void Arm(params object[] args)
        {
            foreach (HwComponentBase device in AllocatedDevices)
                device.Arm();
            EnableDataPaths();
            OnArmRequested();
        }

        protected void EnableDataPaths()
        {
            foreach (HwComponentBase device in AllocatedDevices)
                device.EnableDataPath();
        }

        protected void DisableDataPaths()
        {
            foreach (HwComponentBase device in AllocatedDevices)
                device.DisableDataPath();
        }

        protected virtual void UpdateCapabilities()
        {
        }

        protected virtual void ReleaseDevices()
        {
        }

        protected virtual void LoadFpgas()
        {
        }

        protected virtual void InitAlignmentCompleted()
        {
        }

        protected virtual void CheckBitAlignmentCompleted()
        {
        }

        protected virtual void EndAlignmentCompleted()
        {
        }

        protected virtual void ApplyRoutingsCompleted()
        {
        }

        protected virtual void OnArm(params object[] args)
        {
            Arm(args);
        }

        protected virtual void OnArmRequested()
        {
        }

        protected virtual void OnPlayRequested()
        {
        }

        protected virtual void OnStop(params object[] args)
        {
        }

        public virtual void Download(DataSource dataSource)
        {
        }
    }
}

namespace Agilent.SS.Diagnostic
{
    using Agilent.SS.Hardware;

    public enum BoardTypeEnum
    {
        Fx,
    }

    public class BoardDescription
    {
        public BoardDescription(BoardTypeEnum boardType, int boardIndex)
        {
            BoardType = boardType;
            BoardIndex = boardIndex;
        }

        public BoardTypeEnum BoardType { get; private set; }
        public int BoardIndex { get; private set; }
        public byte[] HwId { get; private set; }

        public void SetBoardDescription(byte[] hwId, byte[] partNumber, byte[] serialNumber, byte[] revision,
            byte ofRevision, byte[] name, byte[] optionFlags, byte[] extraInfo)
        {
            HwId = hwId;
        }
    }

    /// <summary>
    /// Diagnostics of the boards: a board and one of its components are selected, then their
    /// registers are read and written, FPGA images loaded and the DSP booted. The FPGA and DSP
    /// files are plain stand-ins: each loads as an empty image.
    /// </summary>
    public abstract class DiagnosticAccess
    {
        private int m_boardIndex;
        private int m_boardChannel;
        private BoardComponentType m_component;

        protected DiagnosticAccess(HwResourceManagerBase hwResManager)
        {
            HardwareResourceManager = hwResManager;
            BoardDescriptions = new List<BoardDescription>();
        }

        public HwResourceManagerBase HardwareResourceManager { get; private set; }
        public IList<BoardDescription> BoardDescriptions { get; protected set; }
        public bool IsSelfTestRunning { get; protected set; }
        public BoardTypeEnum BoardType { get; private set; }

        private Board SelectedBoard
        {
            get
            {
                FxComponentBase fx = HardwareResourceManager.GetFxDevice(m_boardIndex);
                return fx != null ? fx.TheBoard : null;
            }
        }

        public void SelectBoard(BoardTypeEnum boardType, int boardIndex, int boardChannel)
        {
            BoardType = boardType;
            m_boardIndex = boardIndex;
            m_boardChannel = boardChannel;
        }

        public void SelectComponent(BoardComponentType component)
        {
            m_component = component;
        }

        protected void LoadFpgaFile(string fileName)
        {
            LoadComponentFpga(new byte[0], BoardType, m_boardIndex, m_boardChannel, m_component);
        }

        protected void LoadDspFile(string fileName)
        {
            BootDsp(new byte[0], BoardType, m_boardIndex, m_boardChannel, 0, m_component);
        }

        protected void WriteRegister(int offset, byte[] data, int length)
        {
            Board board = SelectedBoard;
            if (board != null)
                board.WriteRegisterData(m_component, offset, data.Take(length).ToArray());
        }

        protected byte[] ReadRegisterData(int offset, int length)
        {
            Board board = SelectedBoard;
            return board != null ? board.ReadRegisterData(m_component, offset, length) : new byte[length];
        }

        protected virtual void LoadComponentFpga(byte[] image, BoardTypeEnum boardType, int boardIndex, int boardChannel, BoardComponentType boardComponent)
        {
            Board board = SelectedBoard;
            if (board != null)
                board.ConfigureComponent(new BoardComponent(boardComponent.ToString(), boardComponent, 0, boardIndex, board.BoardType), image);
        }

        protected virtual void BootDsp(byte[] image, BoardTypeEnum boardType, int boardIndex, int boardChannel, int dspIndex, BoardComponentType boardCompType)
        {
        }

        protected virtual void SendToDsp(byte[] data, ref byte[] result)
        {
        }

        protected virtual void OnSelfTestBegin()
        {
        }

        protected virtual void OnSelfTestEnd()
        {
        }

        public virtual void Startup()
        {
        }

        public virtual void WriteBoardDescription(byte[] hwId, byte[] partNum, byte[] serialNum, byte[] revision,
            byte[] ofRevision, byte[] name, byte[] optionFlags, byte[] extraInfo)
        {
        }

        public virtual void ReadBoardDescription(BoardTypeEnum boardType, int boardIndex,
            out byte[] hwId, out byte[] partNum, out byte[] serialNum, out byte[] revision,
            out byte[] ofRevision, out byte[] name, out byte[] optionFlags, out byte[] extraInfo)
        {
            hwId = partNum = serialNum = revision = ofRevision = name = optionFlags = extraInfo = new byte[0];
        }
    }
}
