/*
 * Moves firmware application parameters between host parameter objects and the firmware over the
 * RPC client. ApplyParameters picks a SendParamsToFirmware overload by the object's runtime type,
 * and each overload turns enums into integer codes and makes one or more RPC calls.
 * GetParameterValues does the reverse through QueryParamsToFirmware overloads, which read values
 * through out arguments and write them into the given object, mapping codes back to enums.
 * IsInLegacyMode, set by SetOperatingMode, decides whether the legacy trigger, legacy AWGN and RF
 * output power sends, and the legacy trigger and AWGN queries, do anything.
 */
using System.Collections.Generic;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Host.Compact.Parameters
{
    /// <summary>
    /// The ArmadaParameterTransferServiceClass class.
    /// </summary>
	public class ArmadaParameterTransferService : HostParameterTransferService
	{
        /// <summary>
        /// Only the two data transformer senders check this for null before use; every other
        /// overload calls it directly.
        /// </summary>
        private FirmwareHostRpcClient m_rpc;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="instController">The instrument Controller</param>
        public ArmadaParameterTransferService(InstrumentController instController)
		{
            // Declares that legacy mode can be used; whether it is active is switched through
            // SetOperatingMode.
            this.IsLegacyModeSupported = true;
            this.InstrumentController = instController;

            // Looked up once here; every send and query below uses this same client.
            m_rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();

            //Must Update the valid parameter list: ValidParameterObjects
            this.ValidParameterObjects = new object[]{
                    new LegacyAwgnSettings(), 
                    new AwgnParameters(),
                    new LegacyTriggerSettings(),
                    new MarkerRoutingParameters(),
                    new IQGenParameters(),
                    new IQOutputSyncParameters(),
                    new AlcParameters(),
                    new RfParameters(),
                    new DataTransformerSetupParameters(),
                    new DataTransformerFeldsparConfigParameters()
            };

           
		}
        /// <summary>
        /// Define the operation modes for Grace
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetOperatingMode(bool mode)
        {
            // True turns on the legacy paths (legacy trigger, legacy AWGN and RF output power
            // sends, legacy trigger and AWGN queries); false makes them do nothing.
            this.IsInLegacyMode = mode;
        }
        /// <summary>
        /// Apply the parameter list.
        /// </summary>
        /// <param name="appId">The application ID</param>
        /// <param name="channel">The channel</param>
        /// <param name="paramObj">The parameter object</param>
        protected override void ApplyParameters(string appId, int channel, object paramObj)
        {
            //Alc Parameter
            if (paramObj is AlcParameters)
            {
                // Each branch casts to the type just tested, so the compiler binds the matching
                // overload; an object of none of these types is ignored without error.
                this.SendParamsToFirmware(appId, channel, paramObj as AlcParameters);
            }
            //MarkerRouting
            else if (paramObj is MarkerRoutingParameters)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as MarkerRoutingParameters);
            }
            //IQGenParameters
            else if (paramObj is IQGenParameters)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as IQGenParameters);
            }
            //IQOutputSyncParameters
            else if (paramObj is IQOutputSyncParameters)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as IQOutputSyncParameters);
            }
            //AWGN 
            else if (paramObj is AwgnParameters)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as AwgnParameters);
            }
            //Legacy AWGN 
            else if (paramObj is LegacyAwgnSettings)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as LegacyAwgnSettings);
            }
            //Legacy Trigger 
            else if (paramObj is LegacyTriggerSettings)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as LegacyTriggerSettings);
            }
            //RfParameters 
            else if (paramObj is RfParameters)
            {
                this.SendParamsToFirmware(appId, channel, paramObj as RfParameters);
            }
            //Data Transformer Setup
            else if (paramObj is DataTransformerSetupParameters)
            {
                // Data transformer sends take neither appId nor channel; the values go to the
                // firmware as they are.
                this.SendDataTransformerSetupParamsToFirmware(paramObj as DataTransformerSetupParameters);
            }
            //Data Transformer Feldsapr configuration
            else if (paramObj is DataTransformerFeldsparConfigParameters)
            {
                this.SendDataTransformerFeldsparConfigParamsToFirmware(paramObj as DataTransformerFeldsparConfigParameters);
            }
        }

        #region SendParamsToFirmware
        /// <summary>
        /// Sends input and output rates, transfer function and delay together in one call.
        /// </summary>
        private void SendDataTransformerSetupParamsToFirmware(DataTransformerSetupParameters dtAppParameters)
        {
            // Without an RPC client the setup is dropped silently.
            if (this.m_rpc == null) return;
            
            this.m_rpc.HwDataTransformerSetupInformation(
                dtAppParameters.DataTransformerInputRateHz, dtAppParameters.DataTransformerOutputRateHz,
                dtAppParameters.DataTransformerTransferFunction, dtAppParameters.DataTransformerDelaySecs);
        }
        
        /// <summary>
        /// SendDataTransformerFeldsparConfigParamsToFirmware
        /// </summary>
        /// <param name="dtFeldsparConfig"></param>
        private void SendDataTransformerFeldsparConfigParamsToFirmware(DataTransformerFeldsparConfigParameters dtFeldsparConfig)
        {
            if (this.m_rpc == null) return;

            // The config contents go out with FeldsparConfigLen taken from the object, not
            // computed here.
            this.m_rpc.HwDataTransformerFeldsparConfig(
                dtFeldsparConfig.FeldsparConfigContents, dtFeldsparConfig.FeldsparConfigLen);
        }
        private void SendParamsToFirmware(string appId, int channel, AlcParameters alcParameters)
        {
            // The firmware takes the Alc state as an integer, 1 for on and 0 for off.
            this.m_rpc.AppParameterSetAlcState(channel, alcParameters.State ? 1 : 0);
        }

        private void SendParamsToFirmware(string appId, int channel, AwgnParameters awgn)
        {
            // The reference channel name is sent as UTF-8 bytes with their count, e.g. "Ch1" goes
            // as 3 bytes and length 3.
            byte[] refchannel = System.Text.Encoding.UTF8.GetBytes(awgn.ReferenceChannelName);

            this.m_rpc.AppParameterSetAwgn(channel, awgn.ReferenceRMS, awgn.EbNoSNRDelta, awgn.IsEcNoChannel, 
                refchannel, refchannel.Length, awgn.IntegrationBandwidth);
        }

        private void SendParamsToFirmware(string appId, int channel, MarkerRoutingParameters mkrRoutings)
        {
            // Empty arrays are the fallback if reading or encoding a name throws; a null name is
            // sent empty without emptying the names after it.
            byte[] mk1 = System.Text.Encoding.UTF8.GetBytes("");
            byte[] mk2 = System.Text.Encoding.UTF8.GetBytes("");
            byte[] mk3 = System.Text.Encoding.UTF8.GetBytes("");
            byte[] mk4 = System.Text.Encoding.UTF8.GetBytes("");

            try
            {
                mk1 = System.Text.Encoding.UTF8.GetBytes(mkrRoutings.Marker1Name ?? "");
                mk2 = System.Text.Encoding.UTF8.GetBytes(mkrRoutings.Marker2Name ?? "");
                mk3 = System.Text.Encoding.UTF8.GetBytes(mkrRoutings.Marker3Name ?? "");
                mk4 = System.Text.Encoding.UTF8.GetBytes(mkrRoutings.Marker4Name ?? "");
            }
            catch { }

            // Only the application ID "FADing" gets the enable flag, sent whether true or false;
            // for any other ID a disabled routing sends nothing at all.
            if (appId == "FADing")
            {
                this.m_rpc.AppParameterDataTransformerSetMarkerRoutingEnable(channel, mkrRoutings.MarkerRoutingEnabled);
            }

            // The routing indexes and the four names, each with its byte count, go out only when
            // routing is enabled.
            if (mkrRoutings.MarkerRoutingEnabled)
            {
                this.m_rpc.AppParameterSetMarkerRouting(channel, mkrRoutings.AlcHoldIndex, mkrRoutings.BurstPulseIndex, mkrRoutings.AlternativePowerIndex,
                      mk1, mk1.Length, mk2, mk2.Length, mk3, mk3.Length, mk4, mk4.Length);
            }

        }

        private void SendParamsToFirmware(string appId, int channel, IQGenParameters bbgParameters)
        {
            // Output RMS and sample rate are sent as two separate calls, in this order.
            this.m_rpc.AppParameterSetOutputRms(channel, bbgParameters.OutputRMS);
            this.m_rpc.AppParameterSetOutputSampleRate(channel, bbgParameters.OutputSampleRate);
        }

        private void SendParamsToFirmware(string appId, int channel, IQOutputSyncParameters syncTrigSetup)
        {          
             // Codes are Off 0, Immediate 1, MarkerSynchronized 2, Synchronized 3, the same table
             // the query reads back; an unlisted mode sends 0.
             int mode = 0;
             switch (syncTrigSetup.SyncMode)
             {
                 case SyncModeEnum.Off:
                     mode = 0;
                     break;
                 case SyncModeEnum.Immediate:
                     mode = 1;
                     break;
                 case SyncModeEnum.Synchronized:
                     mode = 3;
                     break;
                 case SyncModeEnum.MarkerSynchronized:
                     mode = 2;
                     break;
                 default:
                     break;
             }

             int markerindex = syncTrigSetup.SyncMarker;

            // The marker index and delay delta are passed through unchanged.
            this.m_rpc.AppParameterSetIqOutputSync(channel, mode, markerindex, syncTrigSetup.DelayDelta);

        }

        /// <summary>
        /// Nothing is sent outside legacy mode, so trigger settings applied then never reach the
        /// firmware.
        /// </summary>
        private void SendParamsToFirmware(string appId, int channel, LegacyTriggerSettings legacyTrigger )
        {
            //59790 Return before doing anything if not in legacy mode
            if (!IsInLegacyMode)
                return;
             // The codes 1 to 4 match the read-back below, and an unlisted source sends 0.
             int source = 0;
             switch (legacyTrigger.Source)
             {
                 case TriggerSourceEnum.Continuous:
                     source = 1;
                     break;
                 case TriggerSourceEnum.Armed:
                     source = 2;
                     break;
                 case TriggerSourceEnum.Immediate:
                     source = 3;
                     break;
                 case TriggerSourceEnum.External:
                     source = 4;
                     break;
                 default:
                     break;
             }

             // Off 0, Auto 1, Repeat 2, the order the query uses for gating; an unlisted mode
             // sends 0, which reads back as Off.
             int continuous = 0;
             switch (legacyTrigger.ContinuousMode)
             {
                 case ContinuousTriggerEnum.Off:
                     continuous = 0;
                     break;
                 case ContinuousTriggerEnum.Auto:
                     continuous = 1;
                     break;
                 case ContinuousTriggerEnum.Repeat:
                     continuous = 2;
                     break;
                 default:
                     break;
             }

             // Starts at 1, so any source name other than BNC2 is sent as BNC1.
             int sourceName = 1;
             switch (legacyTrigger.SourceName)
             {
                 case ExtTrigSourceIdEnum.BNC1:
                     sourceName = 1;
                     break;
                 case ExtTrigSourceIdEnum.BNC2:
                     sourceName = 2;
                     break;
                 default:
                     break;
             }

             // Only EdgePositive sends 1; every other polarity sends 0, which the query reads back
             // as EdgeNegative.
             int polarity = legacyTrigger.Polarity == PolarityEnum.EdgePositive ? 1 : 0;


            this.m_rpc.AppParameterSetLegacyTrigger(channel,
                source, continuous, sourceName, polarity,   
                legacyTrigger.Delay);

        }

        private void SendParamsToFirmware(string appId, int channel, LegacyAwgnSettings awgn)
        {
            // State and SNR are sent only in legacy mode; otherwise the call does nothing.
            if (this.IsInLegacyMode)
            {
                this.m_rpc.AppParameterSetLegacyAwgn(channel, awgn.State, awgn.SNR);
            }
        }

        private void SendParamsToFirmware(string appId, int channel, RfParameters rfParams)
        {
            // Output power goes out only in legacy mode, yet the RF query reads power and
            // frequency in either mode.
            if (this.IsInLegacyMode)
            {
                this.m_rpc.AppParameterSetLegacyOutputPower(channel, rfParams.OutputPower);
            }
        }

        #endregion

        #region QueryParamsToFirmware
        private void QueryParamsToFirmware(string appId, int channel, ref AlcParameters alcParameters,
            IEnumerable<string> paramNames)
        {
            // Only a returned value of exactly 1 maps to true; 0, -1 or any other value reads as
            // false.
            int enabled = -1;
            this.m_rpc.AppParameterGetAlcState(channel, out enabled);
            alcParameters.State = enabled == 1 ? true : false;
        }

        private void QueryParamsToFirmware(string appId, int channel, ref AwgnParameters awgn,
            IEnumerable<string> paramNames)
        {
            // The 50-byte name buffer is passed together with its size; the filled bytes become a
            // string through RpcUtilities.ConvertBytesToString.
            const int bufsize = 50;
            byte[] name = new byte[bufsize];
            double rms = 0.0, snr = 0.0;
            bool isEcNoChannel = false;
            double intBW = 0;
            
            // rms, snr, isEcNoChannel and intBW come back through out arguments and the name into
            // the buffer, then each is copied into the object.
            this.m_rpc.AppParameterGetAwgn(channel, bufsize, out rms, out snr, out isEcNoChannel, name, out intBW);

            awgn.ReferenceRMS = rms;
            awgn.EbNoSNRDelta = snr;
            awgn.IsEcNoChannel = isEcNoChannel;
            awgn.IntegrationBandwidth = intBW;

            awgn.ReferenceChannelName = RpcUtilities.ConvertBytesToString(name); 
        }

        private void QueryParamsToFirmware(string appId, int channel, ref MarkerRoutingParameters mkrRoutings,
            IEnumerable<string> paramNames)
        {
            const int maxTextLen = 50;

            byte[] mk1 = new byte[maxTextLen];
            byte[] mk2 = new byte[maxTextLen];
            byte[] mk3 = new byte[maxTextLen];
            byte[] mk4 = new byte[maxTextLen];
            int alc = 0, burst = 0, alt = 0;

            // Each name buffer's length, 50, is passed ahead of the out values.
            // MarkerRoutingEnabled is not read back, so it keeps its current value in the object.
            this.m_rpc.AppParameterGetMarkerRouting(channel, mk1.Length, mk2.Length, mk3.Length, mk4.Length,
                out alc, out burst, out alt,
                mk1, mk2, mk3, mk4);

            mkrRoutings.AlcHoldIndex = alc;
            mkrRoutings.BurstPulseIndex = burst;
            mkrRoutings.AlternativePowerIndex = alt;
            mkrRoutings.Marker1Name = RpcUtilities.ConvertBytesToString(mk1);
            mkrRoutings.Marker2Name = RpcUtilities.ConvertBytesToString(mk2);
            mkrRoutings.Marker3Name = RpcUtilities.ConvertBytesToString(mk3);
            mkrRoutings.Marker4Name = RpcUtilities.ConvertBytesToString(mk4);

        }

        private void QueryParamsToFirmware(string appId, int channel, ref IQGenParameters bbgParameters,
            IEnumerable<string> paramNames)
        {

            double outputRMS = 0;
            double outputSampleRate = 0;
            this.m_rpc.AppParameterGetOutputRms(channel, out outputRMS);
            // The two values come from two separate calls and are stored only after both return.
            this.m_rpc.AppParameterGetOutputSampleRate(channel, out outputSampleRate);
            
            bbgParameters.OutputRMS = outputRMS;
            bbgParameters.OutputSampleRate = outputSampleRate;

        }

        private void QueryParamsToFirmware(string appId, int channel, ref IQOutputSyncParameters paramObj,
            IEnumerable<string> paramNames)
        {

            int outMode = 0;
            int flag = 0;
            double delayDelta = 0.0;
            int markerIndex = 0;

            // Only the mode, marker index and delay are stored here; the legacy trigger query
            // reads the flag from this same call.
            this.m_rpc.AppParameterGetIqOutputSync(channel, out outMode, out markerIndex, out delayDelta, out flag);

            // Codes 0 to 3 map to Off, Immediate, MarkerSynchronized, Synchronized, the codes the
            // send above uses; any other value leaves SyncMode unchanged.
            if (outMode >= 0 && outMode < 4)
            {
                var modeEnum = new SyncModeEnum[4]  
                                                  {
                                                       SyncModeEnum.Off,
                                                       SyncModeEnum.Immediate,
                                                       SyncModeEnum.MarkerSynchronized,
                                                       SyncModeEnum.Synchronized
                                                  };

                // E.g. code 3 picks Synchronized, the value the send maps to 3.
                paramObj.SyncMode = modeEnum[outMode];
            }

            // Marker index and delay are stored as returned, with no range check, unlike the mode.
            paramObj.SyncMarker = markerIndex;
            paramObj.DelayDelta = delayDelta;
        }

        private void QueryParamsToFirmware(string appId, int channel, ref LegacyTriggerSettings legacyTrigger, IEnumerable<string> paramNames)
        {
            // Outside legacy mode the object comes back unchanged.
            if (IsInLegacyMode)
            {              
                int source = 0, gating = 0, sourceName = 0, polarity = 0;
                double delay = 0.0;

                this.m_rpc.AppParameterGetLegacyTrigger(channel, 
                    out source, out gating, out sourceName, out polarity, out delay);
             
                int mode = 0, markerIndex = 0;
                double delayDelta = 0.0;
                int flag = 0;
               
                // The IQ output sync is read here for its flag bits, which set IsReceived and
                // IsSync below; its mode, marker and delay are not stored.
                this.m_rpc.AppParameterGetIqOutputSync(channel, out mode, out markerIndex, out delayDelta, out flag);

               
                // Codes 1 to 4 map to Continuous, Armed, Immediate, External, the codes the send
                // above uses. Out-of-range codes leave each field unchanged.
                if (source >= 1 && source < 5)
                {
                    var sourceEnum = new TriggerSourceEnum[4] 
                                                  {TriggerSourceEnum.Continuous, 
                                                     TriggerSourceEnum.Armed,
                                                     TriggerSourceEnum.Immediate,
                                                    TriggerSourceEnum.External };
                    // Codes start at 1, so the array is indexed with source - 1: code 3 gives
                    // index 2, Immediate.
                    legacyTrigger.Source = sourceEnum[source - 1];
                }

                // Gating codes 0 to 2 map in array order, so 2 gives Repeat; other codes leave
                // ContinuousMode unchanged.
                if (gating >= 0 && gating < 3)
                {
                    var modeEnum = new ContinuousTriggerEnum[3] 
                                                  { ContinuousTriggerEnum.Off,
                                                     ContinuousTriggerEnum.Auto, 
                                                     ContinuousTriggerEnum.Repeat };
                    legacyTrigger.ContinuousMode = modeEnum[gating];

                }

                // Only 1 and 2 are accepted; any other code keeps the current SourceName.
                if (sourceName == 1 ||
                    sourceName == 2)
                {
                    legacyTrigger.SourceName = sourceName == 1 ? 
                           ExtTrigSourceIdEnum.BNC1 : ExtTrigSourceIdEnum.BNC2;
                }

                // Polarity 0 gives EdgeNegative and 1 gives EdgePositive; other values keep the
                // current setting.
                if (polarity == 0 || polarity == 1)
                {
                    legacyTrigger.Polarity = polarity == 0 ? PolarityEnum.EdgeNegative : PolarityEnum.EdgePositive;
                }

                //mode : 0"Off, 1"Immediate, 2"Marker Sync. Send signal, 3"Sync to I/Q Model" 
                legacyTrigger.IsReceived = (flag & 8) == 0 ? false : true;
                // IsReceived tests bit value 8 and IsSync bit value 32, so flag 40 sets both and
                // flag 8 sets only IsReceived.
                legacyTrigger.IsSync = (flag & 32) == 0 ? false : true;

            }
        }

        private void QueryParamsToFirmware(string appId, int channel, ref LegacyAwgnSettings awgn, IEnumerable<string> paramNames)
        {
            if (IsInLegacyMode)
            {
                bool state = false;
                double snr = 0, signalPower = 0, totalPower = 0, noisePower = 0, noiseBW = 0;
                
                // The legacy send sets only State and SNR, but this read also returns signal,
                // total in-channel and noise power and the noise bandwidth.
                this.m_rpc.AppParameterGetLegacyAwgn(channel, out state,
                    out snr, out signalPower,
                    out totalPower, out noisePower, out noiseBW);

                awgn.State = state;
                awgn.SNR = snr;
                awgn.SignalPower = signalPower;
                awgn.TotalInChannelPower = totalPower;
                awgn.TotalNoisePower = noisePower;
                awgn.FlatNoiseBandwidth = noiseBW;
            }
        }

        private void QueryParamsToFirmware(string appId, int channel, ref RfParameters rfParams, IEnumerable<string> paramNames)
        {
            double power = -144.0;
            // This query has no legacy-mode check, unlike the RF send. Power is read before
            // carrier frequency, and each is stored right after its call.
            this.m_rpc.AppParameterGetOutputPower(channel, out power);
            rfParams.OutputPower = power;

            double freq = 1e9;
            this.m_rpc.AppParameterGetCarrierFrequency(channel, out freq);
            rfParams.CarrierFrequency = freq;
        }


        #endregion

        /// <summary>
        /// Get the any given firmware application parameters
        /// </summary>
        /// <param name="appId">The application ID</param>
        /// <param name="channel">The requested channel</param>
        /// <param name="paramObj">The parameter object to populate</param>
        /// <param name="parameterNames">A set of key parameters</param>
        protected override void GetParameterValues(string appId, int channel, ref object paramObj, IEnumerable<string> parameterNames)
        {
            //Alc Parameter
            if (paramObj is AlcParameters)
            {
                // Each branch copies the reference into a typed local so a ref overload can bind.
                // The overloads only set properties, so the caller's object still gets the values.
                // The two data transformer types have no branch and come back as they were.
                var alcParam = paramObj as AlcParameters;
                this.QueryParamsToFirmware(appId, channel, ref alcParam, parameterNames);
            }
            //MarkerRouting Parameters
            else if (paramObj is MarkerRoutingParameters)
            {
                var mrkRouting = paramObj as MarkerRoutingParameters;
                this.QueryParamsToFirmware(appId, channel, ref mrkRouting, parameterNames);
            }
            //IQGenParameters
            else if (paramObj is IQGenParameters)
            {
                var iqGen = paramObj as IQGenParameters;
                this.QueryParamsToFirmware(appId, channel, ref iqGen, parameterNames);
            }
            //IQOutputSyncParameters
            else if (paramObj is IQOutputSyncParameters)
            {
                var iqSync = paramObj as IQOutputSyncParameters;
                this.QueryParamsToFirmware(appId, channel, ref iqSync, parameterNames);
            }
            //AWGN
            else if (paramObj is AwgnParameters)
            {
                var awgn = paramObj as AwgnParameters;
                this.QueryParamsToFirmware(appId, channel, ref awgn, parameterNames);
            }
            // Legacy awgn
            else if (paramObj is LegacyAwgnSettings)
            {
                var awgn = paramObj as LegacyAwgnSettings;
                this.QueryParamsToFirmware(appId, channel, ref awgn, parameterNames);
            }
            //Legacy trigger
            else if (paramObj is LegacyTriggerSettings)
            {
                var trigger = paramObj as LegacyTriggerSettings;
                this.QueryParamsToFirmware(appId, channel, ref trigger, parameterNames);
            }
            //Rf Parameters
            else if (paramObj is RfParameters)
            {
                var rfParams = paramObj as RfParameters;
                this.QueryParamsToFirmware(appId, channel, ref rfParams, parameterNames);
            }
          
        }
        
	}
}
