// Stand-in of the vendor platform's common library (Agilent.SignalSolution.Platform.Common and the
// Agilent.SS.Framework helpers): the service registry, platform messages, licence options and the
// settings and SCPI reflection helpers that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.SS.Api;

namespace Agilent.SignalSolution.Platform.Common
{
    /// <summary>
    /// Process-wide registry of services, keyed by the type they were added under.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static void AddService(Type type, object service)
        {
            lock (s_services)
            {
                s_services[type] = service;
            }
        }

        public static object GetService(Type type)
        {
            lock (s_services)
            {
                object service;
                return s_services.TryGetValue(type, out service) ? service : null;
            }
        }

        public static T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }
    }

    public enum MessageType
    {
        Error,
    }

    /// <summary>
    /// A platform message raised as an exception; Number is its SCPI error number.
    /// </summary>
    public class SignalSolutionMessage : Exception
    {
        public SignalSolutionMessage(string message, string details)
            : this(message, details, MessageType.Error)
        {
        }

        public SignalSolutionMessage(string message, string details, MessageType type)
            : base(message)
        {
            Number = -200;
        }

        public int Number { get; set; }
    }

    public enum EndianessEnum
    {
        bigEndian,
        littleEndian,
    }

    public static class EventTypes
    {
        public const string Platform = "Platform";
    }

    public static class PlatformSystemEvents
    {
        public const string SystemBooted = "SystemBooted";
        public const string FirmwareBootComplete = "FirmwareBootComplete";
        public const string InstrControllerStateChange = "InstrControllerStateChange";
    }

    /// <summary>
    /// Keeps the names of the events registered under each event type.
    /// </summary>
    public static class EventManager
    {
        private static readonly List<string> s_events = new List<string>();

        public static void AddEvent(string eventType, string eventName)
        {
            lock (s_events)
            {
                s_events.Add(eventType + "." + eventName);
            }
        }
    }

    public enum OptionType
    {
        Flexible,
        Subscription,
    }

    /// <summary>
    /// An installed licence option; a subscription carries its end date as yyyymmdd.
    /// </summary>
    public class Option
    {
        public Option(OptionType optionType, string name, string version, string description,
            object hostId, object expiry, string signature)
        {
            OptionType = optionType;
            Name = name;
        }

        public OptionType OptionType { get; set; }
        public string Name { get; private set; }
        public int Subscription { get; set; }
    }

    public delegate void OptionChangedEventHandler(object sender, Option option);

    public interface ILicenseProvider
    {
        IList<Option> InstalledLicenses();
        bool IsReady();
        event OptionChangedEventHandler LicenseAdded;
        event OptionChangedEventHandler LicenseExpired;
        event OptionChangedEventHandler TimeRollbackDetected;
        event OptionChangedEventHandler LicenseRemoved;
        string LicensePath { get; }
        string ModelNumber { get; }
        string SerialNumber { get; }
        void Start();
        void Stop();
    }
}

namespace Agilent.SignalSolution.Platform.Common.Properties
{
    public static class WaveformCustomErrors
    {
        public const string NumOfSamplesError = "The waveform data must hold whole samples; {0} bytes do not.";
    }
}

namespace Agilent.SS.Framework
{
    [AttributeUsage(AttributeTargets.All)]
    public class ScpiNodeNameAttribute : Attribute
    {
        public ScpiNodeNameAttribute(string name)
        {
        }
    }

    [Serializable]
    public class Settings
    {
    }

    public abstract class SettingProviderBase
    {
        public MessagePublisherBase MessagePublisher { get; set; }

        public void Startup()
        {
            OnStartup();
        }

        protected virtual void OnStartup()
        {
        }
    }

    /// <summary>
    /// Hands out the settings object that SCPI commands act on.
    /// </summary>
    public class AppInterceptor
    {
        public SettingProviderBase SettingsProvider { get; set; }
        public object RootTarget { get; set; }

        public object GetProxy(object target)
        {
            return target;
        }
    }

    public static class Function
    {
        /// <summary>
        /// Calls the public method of that name and argument count; out arguments come back in the
        /// array. An unknown name throws.
        /// </summary>
        public static object Invoke(object target, string methodName, object[] parameters)
        {
            MethodInfo method = target.GetType().GetMethods().FirstOrDefault(
                m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
            if (method == null)
                throw new MissingMethodException(target.GetType().Name, methodName);
            return method.Invoke(target, parameters);
        }
    }
}

namespace Agilent.SS.Framework.Scpi
{
    using System.Globalization;
    using Agilent.Cdf.Api;
    using Agilent.SignalSolution.Platform.Common;

    public class ScpiBuilder
    {
    }

    /// <summary>
    /// Adds commands and queries under a base node to the application's SCPI parser.
    /// </summary>
    public class ScpiReflector
    {
        public ScpiBuilder ScpiBuilder { get; set; }
        public string BaseNodeName { get; set; }
        public event EventHandler ScpiTreeChanging;

        public void BuildScpiTree(object target, string description)
        {
            if (ScpiTreeChanging != null)
                ScpiTreeChanging(this, EventArgs.Empty);
        }

        public void SetScpiCommand<T1, T2, T3, T4>(string header, Action<T1, T2, T3, T4> command)
        {
            InstrumentApplicationBase.ApplicationScpiEngine.ScpiParser.AddCommand(header, args =>
            {
                CheckCount(args, 4);
                command(Convert<T1>(args[0]), Convert<T2>(args[1]), Convert<T3>(args[2]), Convert<T4>(args[3]));
                return null;
            });
        }

        public void SetScpiQuery<T>(string header, Func<T> query)
        {
            InstrumentApplicationBase.ApplicationScpiEngine.ScpiParser.AddCommand(header + "?", args =>
            {
                CheckCount(args, 0);
                object value = query();
                byte[] block = value as byte[];
                return block != null ? Cdf.Api.UI.Scpi.ScpiParser.FormatBlock(block)
                    : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            });
        }

        private static void CheckCount(string[] args, int count)
        {
            if (args.Length < count)
                throw new SignalSolutionMessage("Missing parameter", "") { Number = (int)ScpiStatusNumber.MissingParameter };
            if (args.Length > count)
                throw new SignalSolutionMessage("Parameter not allowed", "") { Number = (int)ScpiStatusNumber.ParameterNotAllowed };
        }

        private static T Convert<T>(string arg)
        {
            try
            {
                return (T)System.Convert.ChangeType(arg, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new SignalSolutionMessage("Data type error", "") { Number = (int)ScpiStatusNumber.DataTypeError };
            }
        }
    }
}
