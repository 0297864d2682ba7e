/*
 * Sets up an InstrumentController in the test process against a FirmwareLink. It licenses the
 * given application's license expression, starts the license provider and registers the services,
 * then starts the controller. The ApplicationManager holding only that one application is
 * registered after Startup. Dispose clears the license manager service and disposes the link.
 */
using System;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Api.Capability;
using Agilent.SS.Application;
using Agilent.SS.Host.Compact;

namespace HostMain.Tests
{
    /// <summary>
    /// The instrument controller started in this process beside the firmware stand-in, the
    /// services registered as the host registers them, and the given application licensed.
    /// </summary>
    internal sealed class ControllerSession : IDisposable
    {
        public ControllerSession(ApplicationBase application, params string[] args)
        {
            Link = new FirmwareLink();
            CapeTownCommandLineArgs.ProcessArgs(args);
            Link.Firmware.AddLicense("N7600B-EFP", 0);
            LicenseProviderCF provider = new LicenseProviderCF();
            provider.Start();
            ServiceProvider.AddService(typeof(ILicenseManager), new LicenseManager(provider));
            ServiceProvider.AddService(typeof(CapabilityRegistry), new CapabilityRegistry());
            ServiceProvider.AddService(typeof(MessagePublisher), new AppHarnessMessagePublisher());
            Controller = new InstrumentController();
            Controller.Startup();
            ServiceProvider.AddService(typeof(ApplicationManager), new ApplicationManager(new[] { application }));
        }

        public FirmwareLink Link { get; private set; }
        public InstrumentController Controller { get; private set; }

        public void Dispose()
        {
            ServiceProvider.AddService(typeof(ILicenseManager), null);
            Link.Dispose();
        }
    }
}
