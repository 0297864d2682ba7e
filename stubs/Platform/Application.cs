// Stand-in of the vendor platform's application framework (Agilent.SS.Application, Agilent.SS.Host and
// the host base in Agilent.SS.Framework.Common): applications and their manager, and the host,
// instrument and hardware controller bases that src/ derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Api.Capability;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Hardware;

namespace Agilent.SS.Application
{
    public class AuxPortInfo
    {
        public IList<AuxPortOperatingModeEnum> SupportedAuxOperatingModes { get; set; }
    }

    public class ApplicationInfo
    {
        public ApplicationInfo()
        {
            LegacyModels = new List<string>();
        }

        public string DisplayName { get; set; }
        public string ScpiMnemonic { get; set; }
        public string Model { get; set; }
        public IList<string> LegacyModels { get; set; }
        public bool DataTransformerAppFlag { get; set; }
        public AuxPortInfo AuxPortInfo { get; set; }
    }

    public class ApplicationLicenseInfo
    {
        public string EnableOnlyLicenseExpression { get; set; }
        public string SubscriptionBasedLicenseExpression { get; set; }
        public int LicenseCount { get; set; }
    }

    public class DirectedEventArgs : EventArgs
    {
        public DirectedEventArgs(string name)
        {
            Data = new Dictionary<string, object>();
        }

        public IDictionary<string, object> Data { get; private set; }
    }

    /// <summary>
    /// An application plug-in; the manager activates it and hands it each procedure.
    /// </summary>
    public abstract class ApplicationBase
    {
        public abstract string Id { get; }
        public ApplicationInfo ApplicationInfo { get; protected set; }
        public ApplicationLicenseInfo ApplicationLicenseInfo { get; protected set; }
        public bool IsActive { get; internal set; }
        public IList<ILogicalResource> PendingRequestedResources { get; set; }

        public ResourceMapping PendingResourceMapping
        {
            get { return new ResourceMapping(Id, PendingRequestedResources ?? new List<ILogicalResource>()); }
        }

        public virtual void ProcessProcedure(ProcedureType procedure)
        {
        }

        public virtual void PrepareForProcedure(ProcedureType procedure)
        {
        }

        public virtual void ParentProcedureEnded(ProcedureType procedure, ProcedureResultEnum result)
        {
        }

        public virtual void DirectedEventReceived(object sender, DirectedEventArgs e)
        {
        }

        public virtual byte[] Save()
        {
            return new byte[0];
        }

        public virtual void Recall(byte[] settings)
        {
        }

        public virtual void Reset()
        {
        }
    }

    public abstract class WaveformAppBase : ApplicationBase
    {
        public bool IsArb { get; protected set; }
        public StatusLayout FixedStatusLayout { get; protected set; }
        public string ActiveScpiMnemonic { get; private set; }

        public virtual IEnumerable<StatusItem> StatusItems
        {
            get { return new StatusItem[0]; }
        }

        public virtual bool IsPowerMeasurementRequired
        {
            get { return false; }
        }

        public void SetActiveScpiMnemonic(string mnemonic)
        {
            ActiveScpiMnemonic = mnemonic;
        }

        public virtual bool IsPowerMeterMeasFinished()
        {
            return true;
        }

        public virtual void UpdateOutputRMS()
        {
        }
    }

    /// <summary>
    /// The loaded applications: lookups, activation, and procedures handed to the active ones.
    /// </summary>
    public class ApplicationManager
    {
        private readonly List<ApplicationBase> m_applications;

        public ApplicationManager(IEnumerable<ApplicationBase> applications)
        {
            m_applications = applications.ToList();
        }

        public IEnumerable<ApplicationBase> Applications
        {
            get { return m_applications; }
        }

        public bool IsPowerMeasurementRequired
        {
            get { return Active.OfType<WaveformAppBase>().Any(a => a.IsPowerMeasurementRequired); }
        }

        private IEnumerable<ApplicationBase> Active
        {
            get { return m_applications.Where(a => a.IsActive).ToList(); }
        }

        public ApplicationBase GetApplication(string id)
        {
            return m_applications.FirstOrDefault(a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public ApplicationBase GetApplicationByScpiName(string scpiName)
        {
            return m_applications.FirstOrDefault(a => string.Equals(a.ApplicationInfo.ScpiMnemonic, scpiName, StringComparison.OrdinalIgnoreCase));
        }

        public ApplicationBase GetApplicationByName(string name)
        {
            return m_applications.FirstOrDefault(a => string.Equals(a.ApplicationInfo.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        public void ActivateApplication(string id, bool notify)
        {
            ApplicationBase application = GetApplication(id);
            if (application != null)
                application.IsActive = true;
        }

        public void DeactivateApplication(string id, bool notify)
        {
            ApplicationBase application = GetApplication(id);
            if (application != null)
                application.IsActive = false;
        }

        public void PrepareForProcedure(ProcedureType procedure)
        {
            foreach (ApplicationBase application in Active)
                application.PrepareForProcedure(procedure);
        }

        public void ProcessProcedure(ProcedureType procedure)
        {
            foreach (ApplicationBase application in Active)
                application.ProcessProcedure(procedure);
        }

        public void ParentProcedureEnded(ProcedureType procedure, ProcedureResultEnum result)
        {
            foreach (ApplicationBase application in Active)
                application.ParentProcedureEnded(procedure, result);
        }

        public void ResetApplications()
        {
            m_applications.ForEach(a => a.Reset());
        }

        public IEnumerable<Pair<string, byte[]>> SaveApplications()
        {
            return m_applications.Select(a => new Pair<string, byte[]>(a.Id, a.Save())).ToList();
        }

        public void RecallApplications(IEnumerable<Pair<string, byte[]>> settings)
        {
            foreach (Pair<string, byte[]> item in settings)
            {
                ApplicationBase application = GetApplication(item.First);
                if (application != null)
                    application.Recall(item.Second);
            }
        }
    }

    public static class StringResources
    {
        public const string Runtime_APP_NOT_LICENSED = "Application {0} is not licensed.";
        public const string Runtime_FAIL_TO_RECALL_SETTINGS = "Failed to recall the settings.";
        public const string Runtime_FAIL_TO_SAVE_SETTINGS = "Failed to save the settings.";
        public const string Runtime_FILE_NOT_FOUND = "File {0} not found.";
        public const string Runtime_INSTONTROLLER_NOT_FOUND = "No instrument controller.";
        public const string Runtime_INVALID_APP_ID = "Invalid application id {0}.";
        public const string Runtime_INVALID_CONFIG_ARGUMENTS = "Invalid configuration arguments.";
        public const string Runtime_INVALID_RECALL_ARGUMENT = "Invalid recall argument.";
        public const string Runtime_INVALID_SAVE_ARGUMENT = "Invalid save argument.";
        public const string Runtime_POWER_MEASUREMENT_TIMEOUT = "Power measurement timed out.";
        public const string Runtime_RECALL_DURING_SELF_TEST = "Recall is not allowed while self test runs.";
        public const string Runtime_STREAM_IS_NOT_READABLE = "The stream is not readable.";
        public const string Runtime_STREAM_IS_NOT_WRITABLE = "The stream is not writable.";
    }
}

namespace Agilent.SS.Host
{
    /// <summary>
    /// Hands the hardware steps of each procedure to the hardware access layer.
    /// </summary>
    public abstract class HardwareControllerBase
    {
        protected HardwareControllerBase(HardwareAccessBase hardwareAccess)
        {
            HardwareAccess = hardwareAccess;
        }

        public HardwareAccessBase HardwareAccess { get; private set; }

        public void Startup()
        {
            HardwareAccess.Startup();
        }

        public void Shutdown()
        {
            HardwareAccess.Shutdown();
        }

        public void ProcessProcedure(ProcedureType procedure, params object[] args)
        {
            HardwareAccess.Process(procedure, args);
        }
    }

    /// <summary>
    /// Runs the procedure registered for each procedure type.
    /// </summary>
    public abstract class InstrumentControllerBase
    {
        private readonly Dictionary<ProcedureType, ProcedureBase> m_procedures = new Dictionary<ProcedureType, ProcedureBase>();

        public bool IsPlaying { get; set; }

        protected void AddProcedure(ProcedureBase procedure)
        {
            m_procedures[procedure.ProcedureId] = procedure;
        }

        public virtual void ProcessProcedure(ProcedureType procedure, params object[] args)
        {
            ProcedureBase registered;
            if (m_procedures.TryGetValue(procedure, out registered))
                registered.ProcessProcedure(true, args);
        }

        public abstract void Startup();

        public abstract void Shutdown();
    }
}

namespace Agilent.SS.Framework.Common
{
    using Agilent.SS.Host;

    /// <summary>
    /// The host: starts the licences, the instrument controller and the connection servers, and
    /// stops them in the opposite order.
    /// </summary>
    public abstract class HostBase
    {
        private readonly ILicenseProvider m_licenseProvider;

        protected HostBase(bool isSimulation, ApplicationScpiEngine scpiEngine, ILicenseProvider licenseProvider,
            InstrumentControllerBase instrumentController)
        {
            ScpiEngine = scpiEngine;
            m_licenseProvider = licenseProvider;
            InstrumentController = instrumentController;
            ServiceProvider.AddService(typeof(CapabilityRegistry), new CapabilityRegistry());
        }

        public ApplicationScpiEngine ScpiEngine { get; private set; }
        public InstrumentControllerBase InstrumentController { get; private set; }

        public void StartServers()
        {
            m_licenseProvider.Start();
            ServiceProvider.AddService(typeof(ILicenseManager), new LicenseManager(m_licenseProvider));
            if (ScpiEngine != null && string.IsNullOrEmpty(ScpiEngine.Identification.Model))
            {
                ScpiEngine.Identification.Model = m_licenseProvider.ModelNumber;
                ScpiEngine.Identification.SerialNumber = m_licenseProvider.SerialNumber;
            }
            InstrumentController.Startup();
            StartConnectionServers();
        }

        public void Shutdown()
        {
            StopConnectionServers();
            InstrumentController.Shutdown();
            m_licenseProvider.Stop();
        }

        protected abstract void StartConnectionServers();

        protected abstract void StopConnectionServers();
    }
}
