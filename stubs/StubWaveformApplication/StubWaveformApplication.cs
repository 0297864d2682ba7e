// Stand-in of a waveform application plug-in: the host loads it like any licensed application. It
// generates a sine waveform that it downloads through its channel's DRAM when armed, sends its
// parameters, keeps a carrier frequency setting (from the "Freq" directed event) that it saves and
// recalls, and asks for a power measurement after its carrier frequency changed.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Application;
using Agilent.SS.Hardware.Component;

namespace StubWaveformApplication
{
    [Export(typeof(ApplicationBase))]
    public class StubWaveformApplication : WaveformAppBase
    {
        private const double DefaultCarrierFrequency = 1e9;
        private const int SampleCount = 1024;
        private double m_carrierFrequency = DefaultCarrierFrequency;
        private bool m_measurementNeeded;

        public StubWaveformApplication()
        {
            ApplicationInfo = new ApplicationInfo
            {
                DisplayName = "Stub NR5G Waveform",
                ScpiMnemonic = "STUB",
                Model = "N7600B",
                AuxPortInfo = new AuxPortInfo
                {
                    SupportedAuxOperatingModes = new[] { AuxPortOperatingModeEnum.Target, AuxPortOperatingModeEnum.Multiplexed },
                },
            };
            ApplicationLicenseInfo = new ApplicationLicenseInfo { EnableOnlyLicenseExpression = "N7600B-EFP", LicenseCount = 1 };

            LayoutZone zone = new LayoutZone { Index = 0, RowCount = 2, ColumnCount = 2 };
            zone.LayoutItems.Add(new StatusLayoutItem { RowIndex = 0, ColumnIndex = 0, ItemIndex = 0 });
            zone.LayoutItems.Add(new StatusLayoutItem { RowIndex = 0, ColumnIndex = 1, ItemIndex = 1 });
            zone.LayoutItems.Add(new StatusLayoutItem { RowIndex = 1, ColumnIndex = 0, ItemIndex = 2 });
            FixedStatusLayout = new StatusLayout();
            FixedStatusLayout.LayoutZones.Add(zone);
        }

        public override string Id
        {
            get { return "StubNR5G"; }
        }

        public override IEnumerable<StatusItem> StatusItems
        {
            get
            {
                return new[]
                {
                    new StatusItem(0, ApplicationInfo.DisplayName),
                    new StatusItem(1, string.Format("Carrier {0} Hz", m_carrierFrequency)),
                    new StatusItem(2, string.Format("{0} samples", SampleCount)),
                };
            }
        }

        public override bool IsPowerMeasurementRequired
        {
            get { return m_measurementNeeded; }
        }

        public override bool IsPowerMeterMeasFinished()
        {
            return !m_measurementNeeded;
        }

        public override void ProcessProcedure(ProcedureType procedure)
        {
            if (procedure == ProcedureType.PowerMeasurement)
            {
                m_measurementNeeded = false;
            }
            else if (procedure == ProcedureType.Arm)
            {
                int channel = PendingRequestedResources.First().Channel;
                ParameterTransferBase parameters = ServiceProvider.GetService<ParameterTransferBase>();
                parameters.SetParameters(Id, channel, new IQGenParameters { OutputRMS = 0.5, OutputSampleRate = 1e6 });
                parameters.SetParameters(Id, channel, new AlcParameters { State = true });
                parameters.SetParameters(Id, channel, new IQOutputSyncParameters { SyncMode = SyncModeEnum.Immediate, SyncMarker = 1 });
                parameters.SetParameters(Id, channel, new LegacyTriggerSettings { Source = TriggerSourceEnum.Armed, Polarity = PolarityEnum.EdgePositive });
                parameters.SetParameters(Id, channel, new LegacyAwgnSettings { State = true, SNR = 20 });
                parameters.SetParameters(Id, channel, new RfParameters { OutputPower = -10, CarrierFrequency = m_carrierFrequency });

                FxDram dram = ServiceProvider.GetService<ComponentProviderBase>().GetComponent<FxDram>(channel);
                dram.Downloader.SetDataSource(0, GenerateWaveform());
            }
        }

        public override void DirectedEventReceived(object sender, DirectedEventArgs e)
        {
            object frequency;
            if (e.Data.TryGetValue("Freq", out frequency))
            {
                m_carrierFrequency = (double)frequency;
                m_measurementNeeded = true;
            }
        }

        public override byte[] Save()
        {
            return BitConverter.GetBytes(m_carrierFrequency);
        }

        public override void Recall(byte[] settings)
        {
            m_carrierFrequency = BitConverter.ToDouble(settings, 0);
        }

        public override void Reset()
        {
            m_carrierFrequency = DefaultCarrierFrequency;
        }

        /// <summary>
        /// One period of a sine as big-endian 16-bit I and Q samples.
        /// </summary>
        private DataSource GenerateWaveform()
        {
            MemoryStream samples = new MemoryStream();
            for (int i = 0; i < SampleCount; i++)
            {
                double phase = 2 * Math.PI * i / SampleCount;
                foreach (double value in new[] { Math.Cos(phase), Math.Sin(phase) })
                {
                    short sample = (short)(value * short.MaxValue);
                    samples.WriteByte((byte)(sample >> 8));
                    samples.WriteByte((byte)sample);
                }
            }
            samples.Position = 0;
            return new StreamDataSource(new DataSourceDescription(Id, false, SampleCount, samples.Length), samples);
        }
    }
}
