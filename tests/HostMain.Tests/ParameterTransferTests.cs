using Agilent.SS.Api.Parameters;
using Agilent.SS.Host.Compact.Parameters;
using Xunit;

namespace HostMain.Tests
{
    public class ParameterTransferTests
    {
        private static void SendAll(ArmadaParameterTransferService service)
        {
            service.SetParameters("app", 0, new LegacyTriggerSettings
            {
                Source = TriggerSourceEnum.Armed, ContinuousMode = ContinuousTriggerEnum.Repeat,
                SourceName = ExtTrigSourceIdEnum.BNC2, Polarity = PolarityEnum.EdgeNegative, Delay = 0.5,
            });
            service.SetParameters("app", 0, new LegacyAwgnSettings { State = true, SNR = 12 });
            service.SetParameters("app", 0, new RfParameters { OutputPower = -20 });
            service.SetParameters("app", 0, new IQOutputSyncParameters { SyncMode = SyncModeEnum.MarkerSynchronized, SyncMarker = 2 });
            // Delivers the four settings queued above.
            service.Send();
        }

        [Fact]
        public void LegacyParametersReachTheFirmwareOnlyInCompatibilityModeAndReadBack()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                ArmadaParameterTransferService service = new ArmadaParameterTransferService(null);
                SendAll(service);
                string calls = string.Join("\n", link.Firmware.HostCalls);
                // MarkerSynchronized goes out as syncMode=2, and the marker number passes through
                // unchanged.
                Assert.Contains("AppParameterSetIqOutputSync channel=0 syncMode=2 syncMarker=2", calls);
                Assert.DoesNotContain("Legacy", calls);

                service.SetOperatingMode(true);
                SendAll(service);
                // HostCalls still holds the first batch, so these checks search both runs.
                calls = string.Join("\n", link.Firmware.HostCalls);
                // Enums go out as numbers: Armed, Repeat and BNC2 each as 2, and EdgeNegative as
                // 0. The 0.5 delay passes through unchanged.
                Assert.Contains("AppParameterSetLegacyTrigger channel=0 source=2 continuousMode=2 extSource=2 extPolarity=0 extDelay=0.5", calls);
                Assert.Contains("AppParameterSetLegacyAwgn channel=0 state=True snr=12", calls);
                Assert.Contains("AppParameterSetLegacyOutputPower channel=0 powerDbm=-20", calls);

                object trigger = new LegacyTriggerSettings();
                // QueryParameters fills the object through the ref argument, so the object is cast
                // back before its values are read.
                service.QueryParameters("app", 0, ref trigger, null);
                LegacyTriggerSettings readTrigger = (LegacyTriggerSettings)trigger;
                Assert.Equal(TriggerSourceEnum.Armed, readTrigger.Source);
                Assert.Equal(ContinuousTriggerEnum.Repeat, readTrigger.ContinuousMode);
                Assert.Equal(ExtTrigSourceIdEnum.BNC2, readTrigger.SourceName);
                Assert.Equal(PolarityEnum.EdgeNegative, readTrigger.Polarity);
                // Only Source is set here, and the read-back below shows External, so a later set
                // replaces the stored source.
                service.SetParameters("app", 0, new LegacyTriggerSettings { Source = TriggerSourceEnum.External });
                service.Send();
                service.QueryParameters("app", 0, ref trigger, null);
                Assert.Equal(TriggerSourceEnum.External, ((LegacyTriggerSettings)trigger).Source);

                object sync = new IQOutputSyncParameters();
                service.QueryParameters("app", 0, ref sync, null);
                Assert.Equal(SyncModeEnum.MarkerSynchronized, ((IQOutputSyncParameters)sync).SyncMode);

                object rf = new RfParameters();
                service.QueryParameters("app", 0, ref rf, null);
                // The power reads back as -20 after going out through the legacy output power
                // call.
                Assert.Equal(-20, ((RfParameters)rf).OutputPower);
            }
        }
    }
}
