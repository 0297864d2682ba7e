using System;
using Agilent.SS.Api;
using Agilent.SS.Application;
using Agilent.SS.Framework.Common;
using Agilent.SignalSolution.Platform.Common;

using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using System.ComponentModel.Composition;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Host.Compact
{
    internal class Host : HostBase
    {
        private Scpi.ScpiStreamEx m_inputStream;
        private Scpi.ScpiStreamEx m_outputStream;

        private SessionId m_session;

        /// <summary>
        /// Simulation mode comes from the command-line arguments, and a new InstrumentController is
        /// always handed to the base class.
        /// </summary>
        public Host(ApplicationScpiEngine spciEngine, ILicenseProvider liceseProvider)
            : base(CapeTownCommandLineArgs.IsSimulationMode, spciEngine, liceseProvider, new InstrumentController())
        {
        }

        protected override void StartConnectionServers()
        {
            // With no SCPI engine, no servers are started; the stop path checks the same
            // condition.
            if (this.ScpiEngine != null)
            {
                if (CapeTownCommandLineArgs.HostMode == eHostMode.StandAlone)
                {
                    Scpi.ConnectivityServer.Instance.StartServers(ScpiEngine.ScpiParser, Scpi.ConnectivityServer.ServerType.CDF);
                }
                else
                {
                    Scpi.ConnectivityServer.Instance.StartServers(ScpiEngine.ScpiParser, Scpi.ConnectivityServer.ServerType.Generic);

                    // If we run here, this means the firmware already succeeded in launching.
                    m_session = Scpi.ConnectivityServer.Instance.GenericServer.CreateConnection();
                }
            }
        }

        /// <summary>
        /// Builds the stream pair and server around the given parser and starts the connection
        /// before returning; each call replaces the stored streams.
        /// </summary>
        public GenericScpiServer CreateGenericServer(ScpiParser parser)
        {
            System.Console.WriteLine("   Creating input stream: buffer size={0}", 1000);
            // Input buffer is 1000; output buffer is 5000 with a 1000 ms response timeout.
            m_inputStream = new Agilent.SS.Host.Compact.Scpi.ScpiStreamEx(parser, "IN", 1000);

            System.Console.WriteLine("   Creating output stream: buffer size={0}, response timeout={1} ms", 5000, 1000);
            m_outputStream = new Agilent.SS.Host.Compact.Scpi.ScpiStreamEx(parser, "OUT", 5000, 1000); //OutputStream COM responsetimeout is=1000

            System.Console.WriteLine("   Creating Generic SCPI server");
            GenericScpiServer server = new GenericScpiServer(parser);

            System.Console.WriteLine("   Start parsing with Generic SCPI server");
            server.StartConnection(m_inputStream, m_outputStream);
            return server;
        }

        /// <summary>
        /// Helper method for getting the list of all available FW applications
        /// These applications may not be instantiated (i.e. they are off) so this method is the only way to get them discoverable
        /// </summary>
        public void PublishApplications()
        {
            {
                ApplicationManager apps = ServiceProvider.GetService<ApplicationManager>();
                FirmwareHostRpcClient publisher = ServiceProvider.GetService<FirmwareHostRpcClient>();
                ILicenseManager licMgr = ServiceProvider.GetService<ILicenseManager>();

                InstrumentController controller = InstrumentController as InstrumentController;
                // If any service or the controller's application list is missing, nothing is
                // published and no error is raised.
                if (apps != null && publisher != null && controller != null && controller.Applications != null)
                {
                    /**
                     * iteretare over all apps and publish only applications that are licensed
                     * 
                     * Warning! - we publish only licensed apps to the LAN rather than ALL apps
                     * to do so we'll need to rethink how license HostID is published to the cloud
                     * as it's currently hacking the fact that all apps are always licensed
                     */
                    foreach (ApplicationBase app_iter in controller.Applications)
                    {
                        // Applications that are not WaveformAppBase are skipped without being
                        // published.
                        WaveformAppBase app = app_iter as WaveformAppBase;
                        if (app != null && LicenseHelper.IsApplicationLicensed(app))
                        {
                            // publish application
                            byte[] name = System.Text.Encoding.UTF8.GetBytes(app.ApplicationInfo.DisplayName);
                            byte[] id = System.Text.Encoding.UTF8.GetBytes(app.Id);
                            // use flag as integer for compatibility with CORBA ;-(
                            int isDataTransformer = app.ApplicationInfo.DataTransformerAppFlag ? 1 : 0;

                            // Name and id go out as UTF-8 byte arrays with explicit lengths; the
                            // lengths are byte counts, not character counts, so multi-byte names
                            // give a length larger than the string's Length.
                            publisher.AppPublish(name, name.Length, id, id.Length, isDataTransformer);

                            // ask the application for Status Bar Layout 
                            if (app.FixedStatusLayout != null)
                            {
                                ArmadaStatusLayout statusBarLayout = new ArmadaStatusLayout(app.Id, app.FixedStatusLayout);

                                int[] rowCounts = statusBarLayout.RowCounts;
                                int[] columnWidths = statusBarLayout.ColumnWidths;

                                // set the Overal layout (the info about rows)
                                publisher.AppSummaryOverallLayout(id, id.Length, rowCounts, rowCounts.Length);

                                // iterate over all the rows/zones of the summary bar
                                for (int iter = 0; iter < rowCounts.Length; iter++)
                                {
                                    // set info about column widths for each row (zone)
                                    publisher.AppSummaryZoneLayout(id, id.Length, iter, columnWidths, columnWidths.Length);
                                }
                            }

                            // Defaults to false, so an application with no aux port info or no
                            // supported mode list still gets an explicit "not supported" call.
                            bool isMultiplexSupported = false;
                            if (app.ApplicationInfo != null && app.ApplicationInfo.AuxPortInfo != null && app.ApplicationInfo.AuxPortInfo.SupportedAuxOperatingModes != null)
                            {
                                foreach (AuxPortOperatingModeEnum auxEnum in app.ApplicationInfo.AuxPortInfo.SupportedAuxOperatingModes)
                                {
                                    if (auxEnum == AuxPortOperatingModeEnum.Multiplexed)
                                    {
                                        isMultiplexSupported = true;
                                        break;
                                    }
                                }
                            }
                            // Sent for every licensed waveform application, whether or not a
                            // status layout was published above.
                            publisher.AppAuxMultiplexedModeSupport(id, id.Length, isMultiplexSupported);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops every connectivity server, whichever type was started.
        /// </summary>
        protected override void StopConnectionServers()
        {
            if (this.ScpiEngine != null)
            {
                Scpi.ConnectivityServer.Instance.StopAllServers();
            }
        }
    }
}
