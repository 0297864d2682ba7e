// Stand-in of the vendor platform's application programming interface (Agilent.SS.Api and its
// sub-namespaces): messages, the file system base, data sources, capabilities, status layouts,
// licence checks, parameter transfer and the procedures that src/ derives from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.Hardware;
using Agilent.SS.Application;
using Agilent.SS.Host;

namespace Agilent.SS.Api
{
    public class MessageId
    {
        public int Number { get; set; }
    }

    public class MessageContext
    {
        public MessageContext(MessageType severity, int number, string message)
        {
            Severity = severity;
            Id = new MessageId { Number = number };
            Message = message;
        }

        public MessageType Severity { get; private set; }
        public MessageId Id { get; private set; }
        public string Message { get; private set; }
    }

    public abstract class MessagePublisherBase
    {
        public abstract void PublishMessage(MessageContext msg);

        /// <summary>
        /// Publishes a failure: a platform message keeps its number, anything else is an execution error.
        /// </summary>
        public void PublishMessage(Exception e)
        {
            SignalSolutionMessage message = e as SignalSolutionMessage;
            PublishMessage(new MessageContext(MessageType.Error, message != null ? message.Number : -200, e.Message));
        }
    }

    public abstract class MessagePublisher : MessagePublisherBase
    {
    }

    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }
        public T2 Second { get; private set; }
    }

    /// <summary>
    /// What a data source holds; NumberOfSamples counts 4-byte I/Q samples.
    /// </summary>
    public class DataSourceDescription
    {
        public DataSourceDescription(string id, bool isUserFile, long numberOfSamples, long sizeInBytes)
        {
            Id = id;
            IsUserFile = isUserFile;
            NumberOfSamples = numberOfSamples;
            SizeInBytes = sizeInBytes;
            Endianess = EndianessEnum.bigEndian;
        }

        public string Id { get; private set; }
        public bool IsUserFile { get; private set; }
        public long NumberOfSamples { get; private set; }
        public long SizeInBytes { get; private set; }
        public EndianessEnum Endianess { get; set; }
    }

    public abstract class DataSource
    {
        public DataSourceDescription Description { get; protected set; }

        public abstract byte[] GetByte(int count);
    }

    public class StreamDataSource : DataSource
    {
        private readonly Stream m_stream;

        public StreamDataSource(DataSourceDescription description, Stream stream)
        {
            Description = description;
            m_stream = stream;
        }

        public override byte[] GetByte(int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            int n;
            while (read < count && (n = m_stream.Read(data, read, count - read)) > 0)
                read += n;
            return data;
        }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs()
        {
        }

        public DownloadProgressEventArgs(bool aborted)
        {
        }

        public int Progress { get; set; }
        public DataSource DownloadItem { get; set; }
    }

    /// <summary>
    /// The instrument's file system as applications see it.
    /// </summary>
    public abstract class FileSystemBase
    {
        public virtual string ApplicationPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Applications"); }
        }

        public Stream Open(string fileName, FileAccess access)
        {
            FileMode mode = access == FileAccess.Read ? FileMode.Open
                : access == FileAccess.Write ? FileMode.Create : FileMode.OpenOrCreate;
            return OpenFile(fileName, mode, access);
        }

        public DataSourceDescription GetDescriptor(string fileName)
        {
            return OpenDescriptor(fileName);
        }

        public bool Exists(string fileName)
        {
            return FileExists(fileName);
        }

        protected abstract DataSourceDescription OpenDescriptor(string fileName);

        protected abstract Stream OpenFile(string fileName, FileMode mode, FileAccess access);

        protected abstract bool FileExists(string fileName);

        public abstract bool SetPayload(string fileName, out bool payloadUsed);
    }

    public class IqChannel
    {
        public IqChannel(int index, long sampleRateMax)
        {
        }
    }

    public class SystemCapability
    {
        public long IqSampleRateMax { get; protected set; }
        public HardwareCapability HardwareCapability { get; protected set; }
        public IList<IqChannel> BasebandChannels { get; protected set; }

        public virtual long GetAvailableNonVolatileMemory()
        {
            return 0;
        }

        public virtual long GetAvailableVolatileMemory(int chanIndex)
        {
            return 0;
        }
    }

    /// <summary>
    /// Calls a firmware function by name for applications.
    /// </summary>
    public abstract class Rpc
    {
        public abstract bool Invoke(string methodName, params object[] parameter);
    }

    public class StatusItem
    {
        public StatusItem(int index, string displayedText)
        {
            Index = index;
            DisplayedText = displayedText;
        }

        public int Index { get; private set; }
        public string DisplayedText { get; set; }
    }

    public class StatusLayoutItem
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public int ItemIndex { get; set; }
    }

    public class LayoutZone
    {
        public LayoutZone()
        {
            LayoutItems = new List<StatusLayoutItem>();
            ColumnMargins = new List<Tuple<int, int>>();
        }

        public int Index { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public IList<StatusLayoutItem> LayoutItems { get; private set; }
        public IList<Tuple<int, int>> ColumnMargins { get; private set; }
    }

    public class StatusLayout
    {
        public StatusLayout()
        {
            LayoutZones = new List<LayoutZone>();
        }

        public IList<LayoutZone> LayoutZones { get; private set; }
    }

    public enum AuxPortOperatingModeEnum
    {
        Target,
        Host,
        Multiplexed,
    }

    public class AuxPortService
    {
        public AuxPortOperatingModeEnum OperatingMode { get; set; }
    }

    public interface ILicenseManager
    {
        bool IsOptionValid(string option);
        bool IsValid(string enableOnlyExpression, string subscriptionExpression);
    }

    /// <summary>
    /// Answers from the licence provider's installed options. An option name starting with '^' is a
    /// regular expression; expressions are option names joined by '|'. A subscription option counts
    /// only up to its end date.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private readonly ILicenseProvider m_provider;

        public LicenseManager(ILicenseProvider provider)
        {
            m_provider = provider;
        }

        public bool IsOptionValid(string option)
        {
            string pattern = option.StartsWith("^") ? option : "^" + Regex.Escape(option) + "$";
            return ValidOptions().Any(o => Regex.IsMatch(o.Name, pattern, RegexOptions.IgnoreCase));
        }

        public bool IsValid(string enableOnlyExpression, string subscriptionExpression)
        {
            return new[] { enableOnlyExpression, subscriptionExpression }
                .Where(e => !string.IsNullOrEmpty(e))
                .SelectMany(e => e.Split('|'))
                .Any(name => IsOptionValid(name.Trim()));
        }

        private IEnumerable<Option> ValidOptions()
        {
            int today = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
            return (m_provider.InstalledLicenses() ?? new List<Option>())
                .Where(o => o.OptionType != OptionType.Subscription || o.Subscription >= today);
        }
    }

    public enum ProcedureType
    {
        Configure,
        Arm,
        Play,
        Stop,
        PowerMeasurement,
        Save,
        Recall,
    }

    public enum ProcedureResultEnum
    {
        OK,
        Error,
    }

    /// <summary>
    /// A step of the instrument controller: TaskBegin, DoTask and TaskEnd run in that order.
    /// </summary>
    public abstract class ProcedureBase
    {
        protected ProcedureBase(ProcedureType procedureId, HardwareControllerBase hwController, InstrumentControllerBase instController)
        {
            ProcedureId = procedureId;
            HardwareController = hwController;
            InstController = instController;
        }

        public ProcedureType ProcedureId { get; private set; }
        public HardwareControllerBase HardwareController { get; private set; }
        public InstrumentControllerBase InstController { get; private set; }
        public ProcedureResultEnum Result { get; protected set; }

        public ApplicationManager AppManager
        {
            get { return ServiceProvider.GetService<ApplicationManager>(); }
        }

        /// <summary>
        /// This stand-in raises no events, so raiseEvents changes nothing.
        /// </summary>
        public void ProcessProcedure(bool raiseEvents, params object[] taskArgs)
        {
            TaskBegin(taskArgs);
            DoTask(taskArgs);
            TaskEnd();
        }

        protected virtual void TaskBegin(params object[] taskArgs)
        {
        }

        protected virtual void DoTask(params object[] taskArgs)
        {
        }

        protected virtual void TaskEnd()
        {
        }
    }

    public class ConfigurationProcedure : ProcedureBase
    {
        public ConfigurationProcedure(HardwareControllerBase hwController, InstrumentControllerBase instController)
            : base(ProcedureType.Configure, hwController, instController)
        {
        }
    }

    public class ArmProcedure : ProcedureBase
    {
        public ArmProcedure(HardwareControllerBase hwController, InstrumentControllerBase instController)
            : base(ProcedureType.Arm, hwController, instController)
        {
        }
    }

    /// <summary>
    /// Plays the hardware, then the applications.
    /// </summary>
    public class PlayProcedure : ProcedureBase
    {
        public PlayProcedure(HardwareControllerBase hwController, InstrumentControllerBase instController)
            : base(ProcedureType.Play, hwController, instController)
        {
        }

        protected override void DoTask(params object[] taskArgs)
        {
            HardwareController.ProcessProcedure(ProcedureType.Play, taskArgs);
            AppManager.ProcessProcedure(ProcedureType.Play);
            InstController.IsPlaying = true;
        }
    }

    /// <summary>
    /// Stops the hardware, then the applications.
    /// </summary>
    public class StopHelper : ProcedureBase
    {
        public StopHelper(HardwareControllerBase hwController, InstrumentControllerBase instController)
            : base(ProcedureType.Stop, hwController, instController)
        {
        }

        protected override void DoTask(params object[] taskArgs)
        {
            HardwareController.ProcessProcedure(ProcedureType.Stop, taskArgs);
            AppManager.ProcessProcedure(ProcedureType.Stop);
            InstController.IsPlaying = false;
        }
    }

    /// <summary>
    /// Holds the host's playback during a power measurement: the data paths stop, the firmware plays on.
    /// </summary>
    public class PowerMeasurementHelper : ProcedureBase
    {
        public PowerMeasurementHelper(HardwareControllerBase hwController, InstrumentControllerBase instController)
            : base(ProcedureType.PowerMeasurement, hwController, instController)
        {
        }

        protected override void DoTask(params object[] taskArgs)
        {
            HardwareController.ProcessProcedure(ProcedureType.Stop, false);
        }
    }

    public class SaveProcedure : ProcedureBase
    {
        public SaveProcedure(InstrumentControllerBase instController)
            : base(ProcedureType.Save, null, instController)
        {
        }
    }

    public class RecallProcedure : ProcedureBase
    {
        public RecallProcedure(InstrumentControllerBase instController)
            : base(ProcedureType.Recall, null, instController)
        {
        }
    }
}

namespace Agilent.SS.Api.Capability
{
    public class MemoryCapability
    {
        public long MaxSize { get; set; }
    }

    /// <summary>
    /// The host's capabilities, looked up by type.
    /// </summary>
    public class CapabilityRegistry
    {
        private readonly List<object> m_capabilities = new List<object>();

        public void AddHostCapability(object capability)
        {
            m_capabilities.Add(capability);
        }

        public T GetHostCapability<T>() where T : class
        {
            return m_capabilities.OfType<T>().FirstOrDefault();
        }
    }
}

namespace Agilent.SS.Api.UI
{
    using Agilent.Cdf.Api;

    public static class MessageCreator
    {
        public static Exception CreateError(ScpiStatusNumber number, string message)
        {
            return new SignalSolutionMessage(message, "") { Number = (int)number };
        }
    }
}

namespace Agilent.SS.Api.Utilities
{
    /// <summary>
    /// Builds and reads the plain XML nodes of saved settings.
    /// </summary>
    public static class StringNodeHelper
    {
        public static string CreateDeclarationNode()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        }

        public static string CreateNodeTag(string name)
        {
            return "<" + name + ">";
        }

        public static string CreateEndNodeTag(string name)
        {
            return "</" + name + ">";
        }

        public static string CreateNode(string name, string value)
        {
            return CreateNodeTag(name) + value + CreateEndNodeTag(name);
        }

        /// <summary>
        /// The text between the first &lt;name&gt; at or after start and its end tag; newStart is the
        /// index after the end tag. Empty when the node is missing.
        /// </summary>
        public static string ReadNodeValue(string name, string xml, int start, ref int newStart)
        {
            int begin = xml.IndexOf(CreateNodeTag(name), start, StringComparison.Ordinal);
            if (begin < 0)
                return string.Empty;
            begin += name.Length + 2;
            int end = xml.IndexOf(CreateEndNodeTag(name), begin, StringComparison.Ordinal);
            if (end < 0)
                return string.Empty;
            newStart = end + name.Length + 3;
            return xml.Substring(begin, end - begin);
        }
    }
}

namespace Agilent.SS.Api.Configuration
{
    public enum SystemConfigType
    {
        OneChanBbGen,
    }

    public enum BBGType
    {
        ARB,
        Playback,
    }

    public interface ILogicalResource
    {
        int Channel { get; }
    }

    public class LogicalResource : ILogicalResource
    {
        public LogicalResource(int channel)
        {
            Channel = channel;
        }

        public int Channel { get; private set; }
    }

    public class ResourceMapping
    {
        public ResourceMapping(string applicationId, IEnumerable<ILogicalResource> resources)
        {
            Resources = resources.ToList();
        }

        public IList<ILogicalResource> Resources { get; private set; }
    }

    public class BbgConfiguration
    {
        public string ApplicationName { get; set; }
        public bool State { get; set; }
    }

    /// <summary>
    /// Which application each baseband channel runs, and the resources mapped to applications.
    /// </summary>
    public class ConfigurationSettings
    {
        private readonly List<ResourceMapping> m_mappings = new List<ResourceMapping>();

        public ConfigurationSettings(string name, int channelCount)
        {
            Name = name;
            BbgConfigurations = Enumerable.Range(0, channelCount)
                .Select(i => new BbgConfiguration { ApplicationName = string.Empty }).ToArray();
        }

        public string Name { get; private set; }
        public BbgConfiguration[] BbgConfigurations { get; private set; }

        public IEnumerable<ResourceMapping> ResourceMappings
        {
            get { return m_mappings; }
        }

        public string GetWaveformApplication(int channel)
        {
            return BbgConfigurations[channel].ApplicationName;
        }

        public void SetWaveformApplication(int channel, string applicationName, BBGType type)
        {
            BbgConfigurations[channel].ApplicationName = applicationName;
        }

        /// <summary>
        /// One resource for each channel that runs the named application.
        /// </summary>
        public IList<ILogicalResource> GetResources(string applicationName)
        {
            return Enumerable.Range(0, BbgConfigurations.Length)
                .Where(i => BbgConfigurations[i].ApplicationName == applicationName)
                .Select(i => (ILogicalResource)new LogicalResource(i)).ToList();
        }

        public void ClearResourceMappings()
        {
            m_mappings.Clear();
        }

        public void AddResourceMappings(ResourceMapping mapping)
        {
            m_mappings.Add(mapping);
        }
    }

    public static class ConfigurationBuilder
    {
        public static ConfigurationSettings CreateConfiguration(SystemConfigType type, string name, int basebandCount, int rfCount)
        {
            return new ConfigurationSettings(name, basebandCount);
        }
    }
}

namespace Agilent.SS.Api.Parameters
{
    public enum SyncModeEnum { Off, Immediate, Synchronized, MarkerSynchronized }

    public enum TriggerSourceEnum { Continuous, Armed, Immediate, External }

    public enum ContinuousTriggerEnum { Off, Auto, Repeat }

    public enum ExtTrigSourceIdEnum { BNC1, BNC2 }

    public enum PolarityEnum { EdgePositive, EdgeNegative }

    public class AlcParameters
    {
        public bool State { get; set; }
    }

    public class AwgnParameters
    {
        public AwgnParameters()
        {
            ReferenceChannelName = string.Empty;
        }

        public string ReferenceChannelName { get; set; }
        public double ReferenceRMS { get; set; }
        public double EbNoSNRDelta { get; set; }
        public bool IsEcNoChannel { get; set; }
        public double IntegrationBandwidth { get; set; }
    }

    public class LegacyAwgnSettings
    {
        public bool State { get; set; }
        public double SNR { get; set; }
        public double SignalPower { get; set; }
        public double TotalInChannelPower { get; set; }
        public double TotalNoisePower { get; set; }
        public double FlatNoiseBandwidth { get; set; }
    }

    public class LegacyTriggerSettings
    {
        public TriggerSourceEnum Source { get; set; }
        public ContinuousTriggerEnum ContinuousMode { get; set; }
        public ExtTrigSourceIdEnum SourceName { get; set; }
        public PolarityEnum Polarity { get; set; }
        public double Delay { get; set; }
        public bool IsReceived { get; set; }
        public bool IsSync { get; set; }
    }

    public class MarkerRoutingParameters
    {
        public bool MarkerRoutingEnabled { get; set; }
        public int AlcHoldIndex { get; set; }
        public int BurstPulseIndex { get; set; }
        public int AlternativePowerIndex { get; set; }
        public string Marker1Name { get; set; }
        public string Marker2Name { get; set; }
        public string Marker3Name { get; set; }
        public string Marker4Name { get; set; }
    }

    public class IQGenParameters
    {
        public double OutputRMS { get; set; }
        public double OutputSampleRate { get; set; }
    }

    public class IQOutputSyncParameters
    {
        public SyncModeEnum SyncMode { get; set; }
        public int SyncMarker { get; set; }
        public double DelayDelta { get; set; }
    }

    public class RfParameters
    {
        public double OutputPower { get; set; }
        public double CarrierFrequency { get; set; }
    }

    public class DataTransformerSetupParameters
    {
        public double DataTransformerInputRateHz { get; set; }
        public double DataTransformerOutputRateHz { get; set; }
        public double DataTransformerTransferFunction { get; set; }
        public double DataTransformerDelaySecs { get; set; }
    }

    public class DataTransformerFeldsparConfigParameters
    {
        public byte[] FeldsparConfigContents { get; set; }
        public int FeldsparConfigLen { get; set; }
    }

    /// <summary>
    /// Carries application parameters to the instrument: SetParameters queues them, Send applies
    /// the queued ones, QueryParameters reads them back.
    /// </summary>
    public abstract class ParameterTransferBase
    {
        private readonly List<Tuple<string, int, object>> m_pending = new List<Tuple<string, int, object>>();

        public void SetParameters(string appId, int channel, object paramObj)
        {
            lock (m_pending)
            {
                m_pending.Add(Tuple.Create(appId, channel, paramObj));
            }
        }

        public void Send()
        {
            List<Tuple<string, int, object>> pending;
            lock (m_pending)
            {
                pending = new List<Tuple<string, int, object>>(m_pending);
                m_pending.Clear();
            }
            foreach (var item in pending.Where(p => Accepts(p.Item3)))
                ApplyParameters(item.Item1, item.Item2, item.Item3);
        }

        protected virtual bool Accepts(object paramObj)
        {
            return true;
        }

        public void QueryParameters(string appId, int channel, ref object paramObj, IEnumerable<string> parameterNames)
        {
            GetParameterValues(appId, channel, ref paramObj, parameterNames);
        }

        protected abstract void ApplyParameters(string appId, int channel, object paramObj);

        protected abstract void GetParameterValues(string appId, int channel, ref object paramObj, IEnumerable<string> parameterNames);
    }

    /// <summary>
    /// Parameter transfer of a host: only parameter types listed in ValidParameterObjects are sent.
    /// </summary>
    public abstract class HostParameterTransferService : ParameterTransferBase
    {
        public bool IsLegacyModeSupported { get; protected set; }
        public bool IsInLegacyMode { get; protected set; }
        public InstrumentControllerBase InstrumentController { get; protected set; }
        public object[] ValidParameterObjects { get; protected set; }

        protected override bool Accepts(object paramObj)
        {
            return ValidParameterObjects != null && ValidParameterObjects.Any(v => v.GetType() == paramObj.GetType());
        }
    }
}
