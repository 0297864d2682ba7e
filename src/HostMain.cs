/*
 * Runs a headless instrument host process. Main parses the command line and does common setup. If
 * environment configuration succeeds, it builds the message reporter, the host and its platform
 * events, starts servers, publishes applications, runs until told to stop, and shuts down. In
 * firmware-hosted mode an RPC manager links the process to firmware, and one auto-reset wait
 * handle, set from the RPC availability callback, gates both the first connection wait and the
 * final shutdown wait. In stand-alone mode the console loop decides when to stop, and
 * LicenseProviderCF supplies model, serial and license options, read over RPC when that client
 * service is registered or fixed defaults otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;

using Agilent.SS.Framework.FileLoggerService;
using System.IO;
using Agilent.SS.Host;
using Agilent.SS.Host.Compact;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SS.Host.Compact.Scpi;

namespace Agilent.SS.Host.Compact
{
    class HostMain : HeadlessInstrumentApplication
    {
        /// <summary>
        /// Passed to CommonPreRunSetup as the application name.
        /// </summary>
        private const string m_appName = "HostMain";
        /// <summary>
        /// Auto-reset, so each WaitOne consumes one availability change: the first is the firmware
        /// connecting, the next is the shutdown. Stays null outside firmware-hosted mode.
        /// </summary>
        EventWaitHandle m_rpcStateChangeEvent;
        /// <summary>
        /// Written by the RPC callback just before the event is set, then read by the thread that
        /// was waiting.
        /// </summary>
        bool m_rpcAvailable;

        // Firmware API host processor RPC binding.
        private ArmadaCoreRpcManager m_rpcManager;

        private Host m_host;

        private AppHarnessMessagePublisher m_msgReporter;

        public HostMain()
        {
        }

        /// <summary>
        /// Returns true at once unless firmware-hosted. In that mode it blocks until the RPC
        /// callback fires, and succeeds only if that callback reported RPC as available.
        /// </summary>
        private bool ConfigureHostEnvironment()
        {
            bool isConfigurationSuccess = false;

            if (CapeTownCommandLineArgs.HostMode == eHostMode.FwHosted)
            {
                // Set up the RPC channel with firmware
                m_rpcManager = new ArmadaCoreRpcManager(ConnectivityServer.Instance);
                // Created before the callback is subscribed, since SignalRpcAvailablilityChanged
                // ignores changes while this is still null.
                m_rpcStateChangeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                ArmadaCoreRpcManager.OnRpcAvailableChange += SignalRpcAvailablilityChanged;
                m_rpcManager.Start();

                // Wait for firmware server to connect to application harness (us).
                Console.WriteLine("*** Application harness: Waiting for firmware to connect ***");
                // Blocks the main thread with no timeout; only the availability callback releases
                // it.
                m_rpcStateChangeEvent.WaitOne();

                // Make sure RPC service came up OK
                isConfigurationSuccess = m_rpcAvailable;

                if (!isConfigurationSuccess)
                {
                    Console.WriteLine("*** Application harness: RPC service start FAILED ***");
                }
            }
            else
            {
                isConfigurationSuccess = true;
            }

            return isConfigurationSuccess;
        }

        private void InitializeEvents()
        {
            EventManager.AddEvent(EventTypes.Platform, PlatformSystemEvents.SystemBooted);
            EventManager.AddEvent(EventTypes.Platform, PlatformSystemEvents.FirmwareBootComplete);
            EventManager.AddEvent(EventTypes.Platform, PlatformSystemEvents.InstrControllerStateChange);
        }

        /// <summary>
        /// Joins the message and stack trace of the exception and of its direct inner exception,
        /// each on its own line; deeper inner exceptions are left out.
        /// </summary>
        private String ExceptionToText(Exception e)
        {
            StringBuilder strBuilder = new StringBuilder( e.Message ).Append( Environment.NewLine );
            strBuilder.Append( e.StackTrace).Append( Environment.NewLine );
            
            if (e.InnerException != null)
            {
                strBuilder.Append(e.InnerException.Message ).Append( Environment.NewLine );
                strBuilder.Append( e.InnerException.StackTrace );
            }

            return (strBuilder.ToString());
        }

        /// <summary>
        /// Registers a fresh publisher as the MessagePublisher service before StartServers, so
        /// servers that look it up find it. Any exception is printed and swallowed, so Main still
        /// goes on to PublishApplications and Run.
        /// </summary>
        private void Startup( bool fromStandby )
        {

            try
            {

                AppHarnessMessagePublisher ahmp = new AppHarnessMessagePublisher();
                ServiceProvider.AddService( typeof(Agilent.SS.Api.MessagePublisher), ahmp );
      
                
                m_host.StartServers();

            
            }
            catch (Exception e)
            {
                System.Console.WriteLine(ExceptionToText(e));
            }


        }


        /// <summary>
        /// Runs on whichever thread raises OnRpcAvailableChange. The flag is stored before Set so
        /// the waiting thread sees the new value when it wakes.
        /// </summary>
        private void SignalRpcAvailablilityChanged(bool rpcAvailable)
        {
            if (m_rpcStateChangeEvent != null)
            {
                // Signal the main thread that RPC has up or down
                m_rpcAvailable = rpcAvailable;
                m_rpcStateChangeEvent.Set();
            }
        }



        private void CreateHost()
        {
            
            // The license provider is handed to the host here; its Start is not called in this
            // class.
            m_host = new Agilent.SS.Host.Compact.Host( ApplicationScpiEngine, new LicenseProviderCF() );
            if (m_rpcManager != null)
            {
                // Reached only when the manager exists, that is in firmware-hosted mode; the as
                // cast yields null if the controller is another type.
                m_rpcManager.RegisterInstrumentController(
                m_host.InstrumentController as Agilent.SS.Host.Compact.InstrumentController );
            }
        }

        private void CreateMessageReporter()
        {
            m_msgReporter = new AppHarnessMessagePublisher();
        }

        /// <summary>
        /// Sets up the system host services based on the mode specified in command line
        /// </summary>
        private void Run() 
        {
            // The else branch uses the RPC manager and wait handle, which ConfigureHostEnvironment
            // creates only in firmware-hosted mode.
            if (CapeTownCommandLineArgs.HostMode == eHostMode.StandAlone)
            {
                ScpiConsole();                
            }
            else
            {
                // After all initialization, tell firmware server to continue with power-up
                m_rpcManager.SignalBootComplete();

                // Wait for firmware to shut us down over RPC connection.
                m_rpcStateChangeEvent.WaitOne();
            }
        }

        private void PublishApplications()
        {
            m_host.PublishApplications();
        }

        private void Shutdown()
        {
            m_host.Shutdown();
           
        }

        /// <summary>
        /// Blocks until a line consisting of exactly "q" is read or the input ends.
        /// </summary>
        private void ScpiConsole()
        {
            Console.WriteLine("We are up and running!\n");
            Console.WriteLine("Press 'q' to quit.");
            string line;

            do
            {
                line = Console.ReadLine();
            } while (line != "q" && line != null);

            Console.WriteLine("Quitting....");
        }
        /// <summary>
        /// Main driver program that manages actions performed by the host
        /// </summary>
        /// <param name="args">Command line arguments</param>
        static void Main(string[] args)
        {
            // Routes Debug output to the console.
            TextWriterTraceListener tr = new TextWriterTraceListener(System.Console.Out);
            System.Diagnostics.Debug.Listeners.Add(tr);
            // Must run before anything reads CapeTownCommandLineArgs.HostMode.
            CapeTownCommandLineArgs.ProcessArgs(args);

            HeadlessInstrumentApplication.CommonPreRunSetup(
                                    m_appName, "www.instrument-host.example",
                                    String.Format("(C) Agilent Technologies 2003-2010\r\nSoftware Revision {0}", "A.00.00"),
                                    new InstrumentIdentification("", string.Empty, string.Empty), null);

            HostMain firmwareHost = new HostMain();


            // When configuration fails every step below is skipped, but the SCPI engine is still
            // disposed at the end.
            if (firmwareHost.ConfigureHostEnvironment())
            {

                // create the message reporter so it registers on the UI Service
                firmwareHost.CreateMessageReporter();

                // Startup, PublishApplications and Shutdown all call into m_host, so it has to be
                // built before them.
                firmwareHost.CreateHost();

                // Register Platform event publish/subscribe
                firmwareHost.InitializeEvents();

                // Proceed with host services startup
                firmwareHost.Startup( false);

                //Publish all platform screen content... stuff.
                firmwareHost.PublishApplications();

                // Run fun loop... or scpi console
                firmwareHost.Run();

                // Shutdown the host services
                firmwareHost.Shutdown();

        
            }

            // Runs whether or not configuration succeeded.
            InstrumentApplicationBase.ApplicationScpiEngine.Dispose();
        }
        

    }

    /// <summary>
    /// Holds the model number, serial number and license list filled by Start and cleared by Stop;
    /// before Start or after Stop, InstalledLicenses returns null and IsReady returns false.
    /// </summary>
    public class LicenseProviderCF : ILicenseProvider
    {
        private bool m_isReady;
        private string m_modelNumber;
        private string m_serialNumber;
        private IList<Option> m_licenses;

        public IList<Option> InstalledLicenses()
        {
            return m_licenses;
        }

        public bool IsReady()
        {
            return m_isReady;
        }

        public event OptionChangedEventHandler LicenseAdded;

        public event OptionChangedEventHandler LicenseExpired;

        public event OptionChangedEventHandler TimeRollbackDetected;

        public event OptionChangedEventHandler LicenseRemoved;

        public string LicensePath
        {
            get
            {
                // Evaluated on each read, so it follows any later change of the working directory.
                return System.IO.Directory.GetCurrentDirectory();
            }
        }

        public String ModelNumber
        {
            get { return m_modelNumber; }
        }

        public String SerialNumber
        {
            get { return m_serialNumber; }
        }

        public void Start()
        {
            // Does nothing once ready, so repeated calls keep the first result.
            if (!m_isReady)
            {
                // Licenses
                m_licenses = new List<Option>();
                FirmwareHostRpcClient firmwareRpcClient = ServiceProvider.GetService( typeof( FirmwareHostRpcClient ) ) as FirmwareHostRpcClient;
              
                // Without a registered firmware RPC client, a fixed model, serial and single
                // placeholder license are used instead.
                if (firmwareRpcClient != null)
                {
                    // Firmware
                    byte[] modelNumber = new byte[10];
                    byte[] serialNumber = new byte[20];

                    // Firmware fills the fixed-size buffers; ConvertBytesToString keeps the bytes
                    // before the first zero and yields an empty string when there is no zero byte.
                    firmwareRpcClient.GetModelAndSerialNumber(modelNumber.Length, serialNumber.Length, modelNumber, serialNumber);
                    m_modelNumber = RpcUtilities.ConvertBytesToString(modelNumber);
                    m_serialNumber = RpcUtilities.ConvertBytesToString(serialNumber);


                    // Restarts the firmware license cursor; each IterateNextLicense call then
                    // yields the next license until valid comes back false, which ends the loop.
                    firmwareRpcClient.ResetLicenseIteration();
                    // One 30-byte buffer is reused for every license.
                    byte[] buf = new byte[30];
                    bool finished = false;
                    while (!finished)
                    {
                        bool valid;
                        firmwareRpcClient.IterateNextLicense(buf.Length, out valid, buf);

                        if (valid)
                        {
                            string licenseString = RpcUtilities.ConvertBytesToString(buf);
                            // Each license starts as Flexible with fixed version, description and
                            // signature text; only its name comes from firmware.
                            Option newLicense = new Option(OptionType.Flexible, licenseString,
                                "lic_ver", "lic_description", null, null, "some Sig");

                            // Example: a name with 'B' at index 5 stays Flexible with no date
                            // query, as does one shorter than six characters; any other name gets
                            // its subscription date from firmware.
                            if ((licenseString.Length >= 6) &&
                                (licenseString[5] != 'B'))  // Default (perpetual) license type
                            {
                                int subDate;
                                firmwareRpcClient.GetLicenseSubscriptionDate(buf, licenseString.Length, out subDate);

                                // A date at or above the threshold turns the option into a
                                // subscription carrying that date; a lower value leaves it
                                // Flexible.
                                if (subDate >= 20170101)    // We probably shouldn't hardcode this...
                                {
                                    newLicense.OptionType = OptionType.Subscription; // Override to Beta Subscription
                                    newLicense.Subscription = subDate;
                                }
                            }

                            m_licenses.Add(newLicense);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                }
                else
                {
                    m_modelNumber = "N5150A";
                    m_serialNumber = "007";
                    this.m_licenses.Add(new Option(OptionType.Flexible, "lic_name", "lic_ver", "lic_description", null, null, "some Sig"));
                }


                // Set in both branches, so Stop can later clear the state.
                m_isReady = true;
                
            }

        }
        /// <summary>
        /// Acts only when ready; afterwards InstalledLicenses returns null until Start is called
        /// again.
        /// </summary>
        public void Stop()
        {
            if (m_isReady)
            {
                m_licenses = null;
                m_modelNumber = "";
                m_serialNumber = "";
                m_isReady = false;
            }
        }



    }


}
