using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void ProviderReadsModelSerialAndSubscriptionsFromTheFirmware()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                // InstalledLicenses must return the options in the order they are added here.
                link.Firmware.AddLicense("N7600B-EFP", 20991231);
                link.Firmware.AddLicense("N7600A-OLD", 20161231);
                link.Firmware.AddLicense("N7600A-SUB", 20180315);
                link.Firmware.AddLicense("N7600A-NEW", 20991231);
                LicenseProviderCF provider = new LicenseProviderCF();
                provider.Start();

                Assert.Equal("SG0000A", provider.ModelNumber);
                Assert.Equal("MY00000001", provider.SerialNumber);
                Assert.Equal(new[] { "N7600B-EFP", "N7600A-OLD", "N7600A-SUB", "N7600A-NEW" }, provider.InstalledLicenses().Select(o => o.Name));
                Assert.Equal(new[] { "Flexible", "Flexible", "Subscription", "Subscription" },
                    provider.InstalledLicenses().Select(o => o.OptionType.ToString()));
                Assert.Equal(20180315, provider.InstalledLicenses()[2].Subscription);

                LicenseManager licenses = new LicenseManager(provider);
                Assert.True(licenses.IsOptionValid("N7600A-OLD"));
                // Only one of the two Subscription options fails, the one with the older stored
                // value, while the Flexible option with an old value still passes.
                Assert.False(licenses.IsOptionValid("N7600A-SUB"));
                Assert.True(licenses.IsOptionValid("N7600A-NEW"));

                provider.Stop();
                // After Stop the list is null, not empty.
                Assert.Null(provider.InstalledLicenses());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true, "N7699A-D")]
        [InlineData(true, "N7600B-EFP")]
        [InlineData(true, "N7600B-3AB")]
        [InlineData(true, "N7600B-TRL")]
        [InlineData(false, "N7600B-3ABC", "N7600C-3AB", "N7699A-D2")]
        public void ApplicationIsLicensedByOverrideEnableOnlyOrModelOption(bool licensed, params string[] options)
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                foreach (string option in options)
                    link.Firmware.AddLicense(option, 0);
                LicenseProviderCF provider = new LicenseProviderCF();
                provider.Start();
                ServiceProvider.AddService(typeof(ILicenseManager), new LicenseManager(provider));

                Assert.Equal(licensed, LicenseHelper.IsApplicationLicensed(new StubWaveformApplication.StubWaveformApplication()));
                ServiceProvider.AddService(typeof(ILicenseManager), null);
            }
        }
    }
}
