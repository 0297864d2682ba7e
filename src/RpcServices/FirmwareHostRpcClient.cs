/*
 * Wraps a numbered set of remote calls in typed C# methods, each of which frames its arguments for
 * the RpcClient base class and unpacks the reply. Every method follows one sequence: beginCall
 * with its own call number, put for each input in a fixed order, processResponse, get for each
 * output in a fixed order, then endCall. The steps are chained with && on one success flag, so the
 * first failing step skips every later put, processResponse and get. endCall still runs, and out
 * parameters fall back to the default value of their one-element array. Text and blocks travel as
 * caller-owned arrays with their element count sent or supplied beside them, and scalars are
 * wrapped in one-element arrays so the array-based put and get can carry them. The bool each
 * method returns reports only whether this exchange succeeded; results from the other side come
 * back through out parameters.
 */
namespace Agilent.SS.Host.Compact.RpcServices
{
    using Agilent.SS.Host.Compact.Rpc;

    /// <summary><c>FirmwareHostRpcClient</c> is the client side rpc interface for FirmwareHost.</summary>
    internal class FirmwareHostRpcClient : RpcClient
    {
        /// <summary>
        /// Passes the fixed constant and the transport unchanged to RpcClient; every call below
        /// goes over this transport, and the class keeps no state of its own beyond what the base
        /// holds.
        /// </summary>
        public FirmwareHostRpcClient(IRpcTransport transport)
            : base(20190503, transport)
        {
        }

        // services

        public bool GetModelAndSerialNumber(int modelBufLen, int serialBufLen, byte[] modelBuf, byte[] serialBuf)
        {
            // Call number 1. The first beginCall argument is different in each method, running
            // from 1 to 67 in declaration order, and the second is 0 in every method here, so
            // changing a number changes which request goes out.
            bool success = beginCall(1,0);

            // Both capacities are sent before processResponse, model first and then serial, so the
            // other side has them before any data comes back; the order of puts is part of the
            // message layout and must match the reading side.
            int[] scaResult__resultCode__1 = new int[] { modelBufLen };
            // Because of &&, put only runs if beginCall succeeded; the same guard applies to every
            // later step, so once success turns false nothing more is written or read.
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { serialBufLen };
            success = success && put(scaResult__resultCode__2, 1);

            // processResponse sits between the last put and the first get, so only inputs may go
            // before it and only outputs after it.
            success = success && processResponse();

            // The lengths read here are the same values sent above, so a caller passing
            // modelBufLen 32 and serialBufLen 16 should supply a modelBuf sized for 32 bytes and a
            // serialBuf for 16; if an earlier step failed, both buffers are left as the caller
            // passed them.
            success = success && get(modelBuf, modelBufLen);
            success = success && get(serialBuf, serialBufLen);

            // endCall is outside the && chain and runs even when success is already false.
            endCall();
            return success;
        }

        /// <summary>
        /// resets license iteration
        /// </summary>
        public bool ResetLicenseIteration()
        {
            // No inputs or outputs: the returned flag is the whole result, true only when
            // beginCall and processResponse both succeed.
            bool success = beginCall(2,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// iterate to the next license name
        /// </summary>
        public bool IterateNextLicense(int nameBufLen, out bool returningData, byte[] nameBuf)
        {
            // Sends only the name buffer capacity and reads back a flag followed by that many name
            // bytes.
            bool success = beginCall(3,0);

            int[] scaResult__resultCode__1 = new int[] { nameBufLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            // The flag is read before the name bytes, matching the reply layout; if any earlier
            // step failed, get is skipped and returningData is false from the array default. A
            // caller looping until returningData is false will therefore also stop on a failed
            // call, and needs the return value to tell the two cases apart.
            bool[] scaArgOut_returningData = new bool[1];
            success = success && get(scaArgOut_returningData,1);
            // An out parameter must be assigned on every path, which is why this copy runs whether
            // or not get was reached.
            returningData = scaArgOut_returningData[0];
            success = success && get(nameBuf, nameBufLen);

            endCall();
            return success;
        }

        /// <summary>
        /// get license date
        /// </summary>
        public bool GetLicenseSubscriptionDate(byte[] licenseName, int licenseNameLen, out int subscriptionDate)
        {
            // The license name goes out as a count followed by that many bytes, the same
            // length-then-data pattern used for every byte array sent in this class.
            bool success = beginCall(4,0);

            int[] scaResult__resultCode__1 = new int[] { licenseNameLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(licenseName, licenseNameLen);
            success = success && processResponse();

            // On a failed exchange get is skipped and subscriptionDate is 0 from the array
            // default, not a value from the other side.
            int[] scaArgOut_subscriptionDate = new int[1];
            success = success && get(scaArgOut_subscriptionDate,1);
            subscriptionDate = scaArgOut_subscriptionDate[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Sends an empty request; success depends only on beginCall and processResponse.
        /// </summary>
        public bool SystemResourcesAcquire()
        {
            bool success = beginCall(5,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// Sends, in this order, hwId, four length-prefixed byte strings (part number, serial
        /// number, the vufRev string, name), then ofRev, optionFlags and extra, with no values read
        /// back.
        /// </summary>
        public bool SystemInformRTBoardInfo(int hwId, byte[] partNumStr, int partNumStrLen, byte[] serialNumStr, int serialNumStrLen, byte[] vufRevStr, int vufRevStrLen, byte[] nameStr, int nameStrLen, int ofRev, int optionFlags, int extra)
        {
            // For example, a partNumStrLen of 8 puts the int 8 and then 8 bytes from partNumStr
            // before the serial number length; each string's count is sent immediately before its
            // bytes.
            bool success = beginCall(6,0);

            int[] scaResult__edf_hwID = new int[] { hwId };
            success = success && put(scaResult__edf_hwID, 1);

            int[] scaResult__resultCode__1 = new int[] { partNumStrLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(partNumStr, partNumStrLen);
            int[] scaResult__resultCode__2 = new int[] { serialNumStrLen };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(serialNumStr, serialNumStrLen);
            int[] scaResult__resultCode__3 = new int[] { vufRevStrLen };
            success = success && put(scaResult__resultCode__3, 1);

            success = success && put(vufRevStr, vufRevStrLen);
            int[] scaResult__resultCode__4 = new int[] { nameStrLen };
            success = success && put(scaResult__resultCode__4, 1);

            success = success && put(nameStr, nameStrLen);
            int[] scaResult__resultCode__5 = new int[] { ofRev };
            success = success && put(scaResult__resultCode__5, 1);

            int[] scaResult__resultCode__6 = new int[] { optionFlags };
            success = success && put(scaResult__resultCode__6, 1);

            int[] scaResult__resultCode__7 = new int[] { extra };
            success = success && put(scaResult__resultCode__7, 1);

            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// maxRevLen is both the count sent and the number of bytes put from appHostRev, so the
        /// whole span up to maxRevLen goes out, not only the part holding text.
        /// </summary>
        public bool SystemInformAppHostRevision(byte[] appHostRev, int maxRevLen)
        {
            // Sends one length-prefixed byte string and reads nothing back.
            bool success = beginCall(7,0);

            int[] scaResult__resultCode__1 = new int[] { maxRevLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appHostRev, maxRevLen);
            success = success && processResponse();

            endCall();
            return success;
        }

        public bool SystemInformStatus(byte[] statusText, int statusTextLen)
        {
            // Same pattern as the revision call: statusTextLen, then statusTextLen bytes of
            // statusText.
            bool success = beginCall(8,0);

            int[] scaResult__resultCode__1 = new int[] { statusTextLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(statusText, statusTextLen);
            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// app info
        /// </summary>
        public bool AppPublish(byte[] appName, int appNameLen, byte[] appId, int appIdLen, int appType)
        {
            // appName and appId each go out as count plus bytes, and appType follows as a plain
            // int; no out values.
            bool success = beginCall(9,0);

            int[] scaResult__resultCode__1 = new int[] { appNameLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appName, appNameLen);
            int[] scaResult__resultCode__2 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(appId, appIdLen);
            int[] scaResult__resultCode__3 = new int[] { appType };
            success = success && put(scaResult__resultCode__3, 1);

            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// The app is identified by its id bytes, and the flag follows as a one-element bool array.
        /// </summary>
        public bool AppAuxMultiplexedModeSupport(byte[] appId, int appIdLen, bool auxCanOperateInMultiplexedMode)
        {
            // A bool is sent through its own put overload, wrapped like the ints so the same
            // array-based calls carry it.
            bool success = beginCall(10,0);

            int[] scaResult__resultCode__1 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appId, appIdLen);
            bool[] scaResult__guiRefresh__auxCanOperateInMultiplexedMode = new bool[] { auxCanOperateInMultiplexedMode };
            success = success && put(scaResult__guiRefresh__auxCanOperateInMultiplexedMode, 1);

            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// zoneRows is an int array, not bytes: zoneCount is sent first, then zoneCount ints, so a
        /// layout of three zones sends 3 and then three row values.
        /// </summary>
        public bool AppSummaryOverallLayout(byte[] appId, int appIdLen, int[] zoneRows, int zoneCount)
        {
            // appIdLen and the id bytes come first, the same prefix used by the other App calls
            // keyed by id.
            bool success = beginCall(11,0);

            int[] scaResult__resultCode__1 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appId, appIdLen);
            int[] scaResult__resultCode__2 = new int[] { zoneCount };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(zoneRows, zoneCount);
            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// zoneIndex is sent before the column count, so the widths that follow apply to that
        /// single zone; zoneColumnsCount ints are taken from zoneColumnWidths.
        /// </summary>
        public bool AppSummaryZoneLayout(byte[] appId, int appIdLen, int zoneIndex, int[] zoneColumnWidths, int zoneColumnsCount)
        {
            // Order is id count, id bytes, zoneIndex, column count, widths; the reading side
            // depends on exactly this sequence.
            bool success = beginCall(12,0);

            int[] scaResult__resultCode__1 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appId, appIdLen);
            int[] scaResult__resultCode__2 = new int[] { zoneIndex };
            success = success && put(scaResult__resultCode__2, 1);

            int[] scaResult__resultCode__3 = new int[] { zoneColumnsCount };
            success = success && put(scaResult__resultCode__3, 1);

            success = success && put(zoneColumnWidths, zoneColumnsCount);
            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// app status
        /// </summary>
        public bool AppIsLoading(byte[] appId, int appIdLen)
        {
            // Sends only the app id and reads nothing back.
            bool success = beginCall(13,0);

            int[] scaResult__resultCode__1 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appId, appIdLen);
            success = success && processResponse();

            endCall();
            return success;
        }

        public bool AppStateChange(byte[] appId, int appIdLen, bool state)
        {
            // Sends the app id and then the state as a single bool after the id bytes.
            bool success = beginCall(14,0);

            int[] scaResult__resultCode__1 = new int[] { appIdLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(appId, appIdLen);
            bool[] scaResult__resultCode__state = new bool[] { state };
            success = success && put(scaResult__resultCode__state, 1);

            success = success && processResponse();

            endCall();
            return success;
        }

        /// <summary>
        /// Output sample rate
        /// </summary>
        public bool AppParameterSetOutputSampleRate(int channel, double outputSampleRateHz)
        {
            // The setter and getter pairs that follow share one shape: channel goes first as an
            // int, then the values; setters read nothing, getters read their values after
            // processResponse.
            bool success = beginCall(15,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            double[] scaResult__edf_outputSampleRateHz = new double[] { outputSampleRateHz };
            success = success && put(scaResult__edf_outputSampleRateHz, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetOutputSampleRate(int channel, out double outputSampleRateHz)
        {
            // The getter sends only the channel; the rate read back is 0.0 if any step before get
            // failed.
            bool success = beginCall(16,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            double[] scaArgOut_outputSampleRateHz = new double[1];
            success = success && get(scaArgOut_outputSampleRateHz,1);
            outputSampleRateHz = scaArgOut_outputSampleRateHz[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Output RMS
        /// </summary>
        public bool AppParameterSetOutputRms(int channel, double outputRms)
        {
            // channel, then the RMS value as one double.
            bool success = beginCall(17,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            double[] scaResult__edf_outputRms = new double[] { outputRms };
            success = success && put(scaResult__edf_outputRms, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetOutputRms(int channel, out double outputRms)
        {
            // Reads one double for the channel; it is 0.0 from the array default when the exchange
            // fails early.
            bool success = beginCall(18,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            double[] scaArgOut_outputRms = new double[1];
            success = success && get(scaArgOut_outputRms,1);
            outputRms = scaArgOut_outputRms[0];

            endCall();
            return success;
        }

        /// <summary>
        /// ALC state
        /// </summary>
        public bool AppParameterSetAlcState(int channel, int alcState)
        {
            // alcState is sent as a plain int with no range check here, so any value reaches the
            // other side as given.
            bool success = beginCall(19,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__edf_alcState = new int[] { alcState };
            success = success && put(scaResult__edf_alcState, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetAlcState(int channel, out int alcState)
        {
            // Reads one int back; a failed exchange leaves alcState at 0.
            bool success = beginCall(20,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            int[] scaArgOut_alcState = new int[1];
            success = success && get(scaArgOut_alcState,1);
            alcState = scaArgOut_alcState[0];

            endCall();
            return success;
        }

        /// <summary>
        /// AWGN
        /// </summary>
        public bool AppParameterSetAwgn(int channel, double referenceRms, double ebNoSnrDelta, bool isEcNoChannel, byte[] referenceChannelName, int referenceChannelNameLen, double integrationBandwidth)
        {
            // Sends channel, referenceRms, ebNoSnrDelta, the isEcNoChannel flag, the reference
            // channel name as count plus bytes, and integrationBandwidth, in that order.
            bool success = beginCall(21,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            double[] scaResult__edf_referenceRms = new double[] { referenceRms };
            success = success && put(scaResult__edf_referenceRms, 1);

            double[] scaResult__edf_ebNoSnrDelta = new double[] { ebNoSnrDelta };
            success = success && put(scaResult__edf_ebNoSnrDelta, 1);

            bool[] scaResult__edf_isEcNoChannel = new bool[] { isEcNoChannel };
            success = success && put(scaResult__edf_isEcNoChannel, 1);

            int[] scaResult__resultCode__2 = new int[] { referenceChannelNameLen };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(referenceChannelName, referenceChannelNameLen);
            double[] scaResult__edf_integrationBandwidth = new double[] { integrationBandwidth };
            success = success && put(scaResult__edf_integrationBandwidth, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetAwgn(int channel, int referenceChannelNameLen, out double referenceRms, out double ebNoSnrDelta, out bool isEcNoChannel, byte[] referenceChannelName, out double integrationBandwidth)
        {
            // Both the channel and the name capacity are sent before processResponse, so the
            // reply's name bytes are read with the caller's referenceChannelNameLen.
            bool success = beginCall(22,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { referenceChannelNameLen };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();

            // Outputs are read in the reply order: referenceRms, ebNoSnrDelta, isEcNoChannel, the
            // name bytes, then integrationBandwidth; reading them in any other order would
            // misplace every later value.
            double[] scaArgOut_referenceRms = new double[1];
            success = success && get(scaArgOut_referenceRms,1);
            referenceRms = scaArgOut_referenceRms[0];
            double[] scaArgOut_ebNoSnrDelta = new double[1];
            success = success && get(scaArgOut_ebNoSnrDelta,1);
            ebNoSnrDelta = scaArgOut_ebNoSnrDelta[0];
            bool[] scaArgOut_isEcNoChannel = new bool[1];
            success = success && get(scaArgOut_isEcNoChannel,1);
            isEcNoChannel = scaArgOut_isEcNoChannel[0];
            // The name is read into the caller's buffer between the flag and the bandwidth, so
            // referenceChannelName should hold at least referenceChannelNameLen bytes.
            success = success && get(referenceChannelName, referenceChannelNameLen);
            double[] scaArgOut_integrationBandwidth = new double[1];
            success = success && get(scaArgOut_integrationBandwidth,1);
            integrationBandwidth = scaArgOut_integrationBandwidth[0];

            endCall();
            return success;
        }

        public bool AppParameterSetMarkerRouting(int channel, int markerAlcHoldIndex, int markerBurstPulseIndex, int markerAltPowerIndex, byte[] marker1Text, int marker1TextLen, byte[] marker2Text, int marker2TextLen, byte[] marker3Text, int marker3TextLen, byte[] marker4Text, int marker4TextLen)
        {
            // Three marker indices go out as ints after the channel, followed by four texts, each
            // as its count and then its bytes.
            bool success = beginCall(23,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__edf_markerAlcHoldIndex = new int[] { markerAlcHoldIndex };
            success = success && put(scaResult__edf_markerAlcHoldIndex, 1);

            int[] scaResult__edf_markerBurstPulseIndex = new int[] { markerBurstPulseIndex };
            success = success && put(scaResult__edf_markerBurstPulseIndex, 1);

            int[] scaResult__edf_markerAltPowerIndex = new int[] { markerAltPowerIndex };
            success = success && put(scaResult__edf_markerAltPowerIndex, 1);

            // For example, marker1TextLen 5 sends the int 5 and then 5 bytes from marker1Text
            // before marker2's count.
            int[] scaResult__resultCode__2 = new int[] { marker1TextLen };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(marker1Text, marker1TextLen);
            int[] scaResult__resultCode__3 = new int[] { marker2TextLen };
            success = success && put(scaResult__resultCode__3, 1);

            success = success && put(marker2Text, marker2TextLen);
            int[] scaResult__resultCode__4 = new int[] { marker3TextLen };
            success = success && put(scaResult__resultCode__4, 1);

            success = success && put(marker3Text, marker3TextLen);
            int[] scaResult__resultCode__5 = new int[] { marker4TextLen };
            success = success && put(scaResult__resultCode__5, 1);

            success = success && put(marker4Text, marker4TextLen);
            success = success && processResponse();

            endCall();
            return success;
        }

        public bool AppParameterGetMarkerRouting(int channel, int marker1TextLen, int marker2TextLen, int marker3TextLen, int marker4TextLen, out int markerAlcHoldIndex, out int markerBurstPulseIndex, out int markerAltPowerIndex, byte[] marker1Text, byte[] marker2Text, byte[] marker3Text, byte[] marker4Text)
        {
            // The four text capacities are sent up front, before processResponse, and the same
            // four values size the reads below.
            bool success = beginCall(24,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { marker1TextLen };
            success = success && put(scaResult__resultCode__2, 1);

            int[] scaResult__resultCode__3 = new int[] { marker2TextLen };
            success = success && put(scaResult__resultCode__3, 1);

            int[] scaResult__resultCode__4 = new int[] { marker3TextLen };
            success = success && put(scaResult__resultCode__4, 1);

            int[] scaResult__resultCode__5 = new int[] { marker4TextLen };
            success = success && put(scaResult__resultCode__5, 1);

            success = success && processResponse();

            // The three indices come back before any text; each falls to 0 if an earlier step
            // failed.
            int[] scaArgOut_markerAlcHoldIndex = new int[1];
            success = success && get(scaArgOut_markerAlcHoldIndex,1);
            markerAlcHoldIndex = scaArgOut_markerAlcHoldIndex[0];
            int[] scaArgOut_markerBurstPulseIndex = new int[1];
            success = success && get(scaArgOut_markerBurstPulseIndex,1);
            markerBurstPulseIndex = scaArgOut_markerBurstPulseIndex[0];
            int[] scaArgOut_markerAltPowerIndex = new int[1];
            success = success && get(scaArgOut_markerAltPowerIndex,1);
            markerAltPowerIndex = scaArgOut_markerAltPowerIndex[0];
            // The four text buffers are filled in marker order using the capacities passed in,
            // each one only if every previous step succeeded.
            success = success && get(marker1Text, marker1TextLen);
            success = success && get(marker2Text, marker2TextLen);
            success = success && get(marker3Text, marker3TextLen);
            success = success && get(marker4Text, marker4TextLen);

            endCall();
            return success;
        }

        /// <summary>
        /// Optimized I/Q Path
        /// </summary>
        public bool AppParameterSetIqOptimizedPath(int channel, int whichPath)
        {
            // Sends the channel and the path selector as two ints.
            bool success = beginCall(25,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { whichPath };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetIqOptimizedPath(int channel, out int whichPath)
        {
            // Reads the selected path back as one int, 0 on early failure.
            bool success = beginCall(26,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            int[] scaArgOut_whichPath = new int[1];
            success = success && get(scaArgOut_whichPath,1);
            whichPath = scaArgOut_whichPath[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Modulator Atten
        /// </summary>
        public bool AppParameterSetIqModAtten(int channel, bool modAttenAuto, double manualModAttenDb)
        {
            // The auto flag goes before the manual attenuation value; both are sent even when the
            // flag is true.
            bool success = beginCall(27,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            bool[] scaResult__edf_modAttenAuto = new bool[] { modAttenAuto };
            success = success && put(scaResult__edf_modAttenAuto, 1);

            double[] scaResult__edf_manualModAttenDb = new double[] { manualModAttenDb };
            success = success && put(scaResult__edf_manualModAttenDb, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetIqModAtten(int channel, out bool modAttenAuto, out double modAttenDb)
        {
            // Reads the auto flag and then the attenuation as a double; on failure they default to
            // false and 0.0.
            bool success = beginCall(28,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            bool[] scaArgOut_modAttenAuto = new bool[1];
            success = success && get(scaArgOut_modAttenAuto,1);
            modAttenAuto = scaArgOut_modAttenAuto[0];
            double[] scaArgOut_modAttenDb = new double[1];
            success = success && get(scaArgOut_modAttenDb,1);
            modAttenDb = scaArgOut_modAttenDb[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Sync Out
        /// </summary>
        public bool AppParameterSetIqOutputSync(int channel, int syncMode, int syncMarker, double delayDelta)
        {
            // Sends channel, syncMode, syncMarker and delayDelta in that order.
            bool success = beginCall(29,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__edf_syncMode = new int[] { syncMode };
            success = success && put(scaResult__edf_syncMode, 1);

            int[] scaResult__edf_syncMarker = new int[] { syncMarker };
            success = success && put(scaResult__edf_syncMarker, 1);

            double[] scaResult__edf_delayDelta = new double[] { delayDelta };
            success = success && put(scaResult__edf_delayDelta, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetIqOutputSync(int channel, out int syncMode, out int syncMarker, out double delayDelta, out int triggerStatus)
        {
            // The getter returns one more value than its setter takes: triggerStatus is read last,
            // after delayDelta.
            bool success = beginCall(30,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            // Each output has its own one-element array and get; a failure partway through leaves
            // the remaining outputs at their defaults, 0 for ints and 0.0 for doubles.
            int[] scaArgOut_syncMode = new int[1];
            success = success && get(scaArgOut_syncMode,1);
            syncMode = scaArgOut_syncMode[0];
            int[] scaArgOut_syncMarker = new int[1];
            success = success && get(scaArgOut_syncMarker,1);
            syncMarker = scaArgOut_syncMarker[0];
            double[] scaArgOut_delayDelta = new double[1];
            success = success && get(scaArgOut_delayDelta,1);
            delayDelta = scaArgOut_delayDelta[0];
            int[] scaArgOut_triggerStatus = new int[1];
            success = success && get(scaArgOut_triggerStatus,1);
            triggerStatus = scaArgOut_triggerStatus[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Legacy AWGN
        /// </summary>
        public bool AppParameterSetLegacyAwgn(int channel, bool state, double snr)
        {
            // Sends channel, the on/off state and the SNR value.
            bool success = beginCall(31,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            bool[] scaResult__edf_state = new bool[] { state };
            success = success && put(scaResult__edf_state, 1);

            double[] scaResult__edf_snr = new double[] { snr };
            success = success && put(scaResult__edf_snr, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetLegacyAwgn(int channel, out bool state, out double snr, out double signalPower, out double noiseInChannelPower, out double totalNoisePower, out double flatNoiseBandwidth)
        {
            // The getter reads six values, the state and SNR that the setter sends plus four power
            // and bandwidth figures that only come back from the other side.
            bool success = beginCall(32,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            // Read order is state, snr, signalPower, noiseInChannelPower, totalNoisePower,
            // flatNoiseBandwidth; every value after a failed step stays at false or 0.0.
            bool[] scaArgOut_state = new bool[1];
            success = success && get(scaArgOut_state,1);
            state = scaArgOut_state[0];
            double[] scaArgOut_snr = new double[1];
            success = success && get(scaArgOut_snr,1);
            snr = scaArgOut_snr[0];
            double[] scaArgOut_signalPower = new double[1];
            success = success && get(scaArgOut_signalPower,1);
            signalPower = scaArgOut_signalPower[0];
            double[] scaArgOut_noiseInChannelPower = new double[1];
            success = success && get(scaArgOut_noiseInChannelPower,1);
            noiseInChannelPower = scaArgOut_noiseInChannelPower[0];
            double[] scaArgOut_totalNoisePower = new double[1];
            success = success && get(scaArgOut_totalNoisePower,1);
            totalNoisePower = scaArgOut_totalNoisePower[0];
            double[] scaArgOut_flatNoiseBandwidth = new double[1];
            success = success && get(scaArgOut_flatNoiseBandwidth,1);
            flatNoiseBandwidth = scaArgOut_flatNoiseBandwidth[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Legacy Trigger
        /// </summary>
        public bool AppParameterSetLegacyTrigger(int channel, int triggerSource, int continuousMode, int externalTriggerSource, int externalTriggerPolarity, double externalTriggerDelay)
        {
            // Four int settings follow the channel, then the external delay as a double.
            bool success = beginCall(33,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__edf_triggerSource = new int[] { triggerSource };
            success = success && put(scaResult__edf_triggerSource, 1);

            int[] scaResult__edf_continuousMode = new int[] { continuousMode };
            success = success && put(scaResult__edf_continuousMode, 1);

            int[] scaResult__edf_externalTriggerSource = new int[] { externalTriggerSource };
            success = success && put(scaResult__edf_externalTriggerSource, 1);

            int[] scaResult__edf_externalTriggerPolarity = new int[] { externalTriggerPolarity };
            success = success && put(scaResult__edf_externalTriggerPolarity, 1);

            double[] scaResult__edf_externalTriggerDelay = new double[] { externalTriggerDelay };
            success = success && put(scaResult__edf_externalTriggerDelay, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetLegacyTrigger(int channel, out int triggerSource, out int continuousMode, out int externalTriggerSource, out int externalTriggerPolarity, out double externalTriggerDelay)
        {
            // Reads back the same five values in the same order the setter writes them.
            bool success = beginCall(34,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            int[] scaArgOut_triggerSource = new int[1];
            success = success && get(scaArgOut_triggerSource,1);
            triggerSource = scaArgOut_triggerSource[0];
            int[] scaArgOut_continuousMode = new int[1];
            success = success && get(scaArgOut_continuousMode,1);
            continuousMode = scaArgOut_continuousMode[0];
            int[] scaArgOut_externalTriggerSource = new int[1];
            success = success && get(scaArgOut_externalTriggerSource,1);
            externalTriggerSource = scaArgOut_externalTriggerSource[0];
            int[] scaArgOut_externalTriggerPolarity = new int[1];
            success = success && get(scaArgOut_externalTriggerPolarity,1);
            externalTriggerPolarity = scaArgOut_externalTriggerPolarity[0];
            double[] scaArgOut_externalTriggerDelay = new double[1];
            success = success && get(scaArgOut_externalTriggerDelay,1);
            externalTriggerDelay = scaArgOut_externalTriggerDelay[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Legacy output power
        /// </summary>
        public bool AppParameterSetLegacyOutputPower(int channel, double outputPowerDbm)
        {
            // Sends channel and the output power as one double.
            bool success = beginCall(35,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            double[] scaResult__edf_outputPowerDbm = new double[] { outputPowerDbm };
            success = success && put(scaResult__edf_outputPowerDbm, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterGetOutputPower(int channel, out double outputPowerDbm)
        {
            // Call number 36 reads one double, with no matching setter number between this and the
            // legacy setter above.
            bool success = beginCall(36,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            double[] scaArgOut_outputPowerDbm = new double[1];
            success = success && get(scaArgOut_outputPowerDbm,1);
            outputPowerDbm = scaArgOut_outputPowerDbm[0];

            endCall();
            return success;
        }

        /// <summary>
        /// RF out frequency
        /// </summary>
        public bool AppParameterGetCarrierFrequency(int channel, out double carrierFrequencyHz)
        {
            // A read-only query: the channel goes out and one double comes back, 0.0 if the
            // exchange fails before get.
            bool success = beginCall(37,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            double[] scaArgOut_carrierFrequencyHz = new double[1];
            success = success && get(scaArgOut_carrierFrequencyHz,1);
            carrierFrequencyHz = scaArgOut_carrierFrequencyHz[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Sends four ints, then reads one double.
        /// </summary>
        public bool AppParameterGetIqOutputVoltage(int channel, int whichOutput, int numSamples, int periodUs, out double outputVoltage)
        {
            // numSamples and periodUs are forwarded as given; nothing here checks them for zero or
            // negative values.
            bool success = beginCall(38,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { whichOutput };
            success = success && put(scaResult__resultCode__2, 1);

            int[] scaResult__resultCode__3 = new int[] { numSamples };
            success = success && put(scaResult__resultCode__3, 1);

            int[] scaResult__resultCode__4 = new int[] { periodUs };
            success = success && put(scaResult__resultCode__4, 1);

            success = success && processResponse();

            double[] scaArgOut_outputVoltage = new double[1];
            success = success && get(scaArgOut_outputVoltage,1);
            outputVoltage = scaArgOut_outputVoltage[0];

            endCall();
            return success;
        }

        /// <summary>
        /// EnableMarkerRouting parameter
        /// </summary>
        public bool AppParameterDataTransformerSetMarkerRoutingEnable(int channel, bool enable)
        {
            // Sends the channel and the enable flag as a bool.
            bool success = beginCall(39,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            bool[] scaResult__edf_enable = new bool[] { enable };
            success = success && put(scaResult__edf_enable, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool AppParameterDataTransformerGetMarkerRoutingEnable(int channel, out bool enable)
        {
            // Reads the flag back; a failed exchange reports false, the same as disabled, so the
            // return value must be checked.
            bool success = beginCall(40,0);

            int[] scaResult__resultCode__1 = new int[] { channel };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            bool[] scaArgOut_enable = new bool[1];
            success = success && get(scaArgOut_enable,1);
            enable = scaArgOut_enable[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Takes no arguments and reads nothing; success covers only the exchange.
        /// </summary>
        public bool HwApplyRouting()
        {
            bool success = beginCall(41,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// APIs to execute alignment
        /// </summary>
        public bool HwInitAlignment()
        {
            // Calls 42 to 44 are separate requests with no inputs or outputs, so any required
            // order between them is left to the caller.
            bool success = beginCall(42,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        public bool HwCheckBitAlignment()
        {
            // Same empty request shape as call 42; only the call number differs.
            bool success = beginCall(43,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        public bool HwEndAlignment()
        {
            // Same empty shape, call number 44.
            bool success = beginCall(44,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// Power Measurement
        /// </summary>
        public bool HwInitPowerMeasurement()
        {
            // Calls 45 and 46 follow the same empty request shape as the alignment calls.
            bool success = beginCall(45,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        public bool HwEndPowerMeasurement()
        {
            // Empty request with call number 46.
            bool success = beginCall(46,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// api to select payload file
        /// </summary>
        public bool HwSetPayload(byte[] fileName, int fileNameCount, out bool payloadUsed)
        {
            // Sends the file name as count plus bytes and reads back one flag.
            bool success = beginCall(47,0);

            int[] scaResult__resultCode__1 = new int[] { fileNameCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(fileName, fileNameCount);
            success = success && processResponse();

            // payloadUsed is a separate answer from the returned success: a true return with
            // payloadUsed false means the exchange worked but the flag came back false.
            bool[] scaArgOut_payloadUsed = new bool[1];
            success = success && get(scaArgOut_payloadUsed,1);
            payloadUsed = scaArgOut_payloadUsed[0];

            endCall();
            return success;
        }

        /// <summary>
        /// API to arm device
        /// </summary>
        public bool HwArm(out bool armSuccess)
        {
            // No inputs; one bool is read after processResponse.
            bool success = beginCall(48,0);
            success = success && processResponse();

            // armSuccess reports the result from the other side, while the returned value reports
            // the exchange; on an early failure armSuccess is false from the array default.
            bool[] scaArgOut_armSuccess = new bool[1];
            success = success && get(scaArgOut_armSuccess,1);
            armSuccess = scaArgOut_armSuccess[0];

            endCall();
            return success;
        }

        /// <summary>
        /// API to play device
        /// </summary>
        public bool HwPlay()
        {
            // Calls 49 to 51 send no data and read none.
            bool success = beginCall(49,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// API to stop device
        /// </summary>
        public bool HwStop()
        {
            // Empty request with call number 50.
            bool success = beginCall(50,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// API to abort device
        /// </summary>
        public bool HwAbort()
        {
            // Empty request with call number 51.
            bool success = beginCall(51,0);
            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// Unlike the AppParameter calls, no channel is sent; the four doubles go out in the order
        /// of the parameter list.
        /// </summary>
        public bool HwDataTransformerSetupInformation(double inputRateHz, double outputRateHz, double rmsTransferFunction, double delaySecs)
        {
            bool success = beginCall(52,0);

            double[] scaResult__edf_inputRateHz = new double[] { inputRateHz };
            success = success && put(scaResult__edf_inputRateHz, 1);

            double[] scaResult__edf_outputRateHz = new double[] { outputRateHz };
            success = success && put(scaResult__edf_outputRateHz, 1);

            double[] scaResult__edf_rmsTransferFunction = new double[] { rmsTransferFunction };
            success = success && put(scaResult__edf_rmsTransferFunction, 1);

            double[] scaResult__edf_delaySecs = new double[] { delaySecs };
            success = success && put(scaResult__edf_delaySecs, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool HwDataTransformerFeldsparConfig(byte[] feldsparConfig, int feldsparConfigLen)
        {
            // The config block goes out as its length followed by that many bytes.
            bool success = beginCall(53,0);

            int[] scaResult__resultCode__1 = new int[] { feldsparConfigLen };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(feldsparConfig, feldsparConfigLen);
            success = success && processResponse();

            endCall();
            return success;
        }

        public bool SaveStateData(byte[] dataBuf, int dataBufCount, bool dataEnd)
        {
            // dataBufCount bytes of dataBuf are sent, followed by the dataEnd flag as the last
            // field of the request.
            bool success = beginCall(54,0);

            int[] scaResult__resultCode__1 = new int[] { dataBufCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(dataBuf, dataBufCount);
            bool[] scaResult__resultCode__2 = new bool[] { dataEnd };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();

            endCall();
            return success;
        }

        public bool FileSystemMapPath(byte[] fileName, int fileNameCount, int mapPathCount, byte[] mapPath, out int mapPathNumReturned, out bool useLocal)
        {
            // fileName goes out length-prefixed, then mapPathCount as the capacity for the mapped
            // path.
            bool success = beginCall(55,0);

            int[] scaResult__resultCode__1 = new int[] { fileNameCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(fileName, fileNameCount);
            int[] scaResult__resultCode__2 = new int[] { mapPathCount };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();

            // mapPath is read with the full mapPathCount, while mapPathNumReturned is a separate
            // int read afterwards, so the count of meaningful bytes comes from that int, not from
            // the buffer size.
            success = success && get(mapPath, mapPathCount);
            int[] scaArgOut_mapPathNumReturned = new int[1];
            success = success && get(scaArgOut_mapPathNumReturned,1);
            mapPathNumReturned = scaArgOut_mapPathNumReturned[0];
            // useLocal is read last; after an early failure it is false and mapPathNumReturned is
            // 0.
            bool[] scaArgOut_useLocal = new bool[1];
            success = success && get(scaArgOut_useLocal,1);
            useLocal = scaArgOut_useLocal[0];

            endCall();
            return success;
        }

        public bool FileSystemGetAttribs(byte[] fileName, int fileNameCount, out long fileLength, out long fileLastModified)
        {
            // Reads two longs after the name, length first and then the last-modified value.
            bool success = beginCall(56,0);

            int[] scaResult__resultCode__1 = new int[] { fileNameCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(fileName, fileNameCount);
            success = success && processResponse();

            long[] scaArgOut_fileLength = new long[1];
            success = success && get(scaArgOut_fileLength,1);
            fileLength = scaArgOut_fileLength[0];
            long[] scaArgOut_fileLastModified = new long[1];
            success = success && get(scaArgOut_fileLastModified,1);
            fileLastModified = scaArgOut_fileLastModified[0];

            endCall();
            return success;
        }

        public bool FileSystemFree(bool checkVolatile, out long bytesFree)
        {
            // The single input is the bool, wrapped like every other scalar.
            bool success = beginCall(57,0);

            bool[] scaResult__checkVolatile = new bool[] { checkVolatile };
            success = success && put(scaResult__checkVolatile, 1);

            success = success && processResponse();

            // bytesFree is a long, read with the long overload; 0 on early failure.
            long[] scaArgOut_bytesFree = new long[1];
            success = success && get(scaArgOut_bytesFree,1);
            bytesFree = scaArgOut_bytesFree[0];

            endCall();
            return success;
        }

        public bool FileSystemCopy(byte[] src, int srcCount, byte[] dest, int destCount, out bool copySuccess)
        {
            // Source and destination names are sent each as count plus bytes, source first.
            bool success = beginCall(58,0);

            int[] scaResult__resultCode__1 = new int[] { srcCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(src, srcCount);
            int[] scaResult__resultCode__2 = new int[] { destCount };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(dest, destCount);
            success = success && processResponse();

            // copySuccess carries the copy result separately from the exchange result returned
            // below.
            bool[] scaArgOut_copySuccess = new bool[1];
            success = success && get(scaArgOut_copySuccess,1);
            copySuccess = scaArgOut_copySuccess[0];

            endCall();
            return success;
        }

        public bool FileOpen(byte[] fileName, int fileNameCount, byte[] mode, int modeCount, out int handle)
        {
            // Name and mode strings go out length-prefixed, name first.
            bool success = beginCall(59,0);

            int[] scaResult__resultCode__1 = new int[] { fileNameCount };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && put(fileName, fileNameCount);
            int[] scaResult__resultCode__2 = new int[] { modeCount };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(mode, modeCount);
            success = success && processResponse();

            // The handle is read after processResponse; on an early failure it is 0 from the array
            // default, so the returned flag, not the handle, tells whether an open took place.
            int[] scaArgOut_handle = new int[1];
            success = success && get(scaArgOut_handle,1);
            handle = scaArgOut_handle[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Closes by handle only; the handle is sent as one int.
        /// </summary>
        public bool FileClose(int handle)
        {
            bool success = beginCall(60,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool FileRead(int handle, int count, byte[] buf, out int numRead)
        {
            // handle and count are sent first; count also sizes the read into buf.
            bool success = beginCall(61,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { count };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();

            // buf receives count bytes from the reply, then numRead is read separately; with count
            // 4096 the read asks for 4096 bytes even if numRead comes back smaller, so the valid
            // bytes are the first numRead.
            success = success && get(buf, count);
            int[] scaArgOut_numRead = new int[1];
            success = success && get(scaArgOut_numRead,1);
            numRead = scaArgOut_numRead[0];

            endCall();
            return success;
        }

        public bool FileWrite(int handle, int count, byte[] buf, out int numWritten)
        {
            // Sends handle and count, then count bytes from buf, and reads back how many were
            // written.
            bool success = beginCall(62,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            int[] scaResult__resultCode__2 = new int[] { count };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && put(buf, count);
            success = success && processResponse();

            // numWritten can be checked against count to see whether every byte was accepted; it
            // is 0 if the exchange failed before get.
            int[] scaArgOut_numWritten = new int[1];
            success = success && get(scaArgOut_numWritten,1);
            numWritten = scaArgOut_numWritten[0];

            endCall();
            return success;
        }

        public bool FileFlush(int handle)
        {
            // Sends only the handle.
            bool success = beginCall(63,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        /// <summary>
        /// The offset is a long sent between the handle and the anchor int; the order handle,
        /// offset, anchor is fixed.
        /// </summary>
        public bool FileSeek(int handle, long offset, int anchor)
        {
            bool success = beginCall(64,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            long[] scaResult__resultCode__2 = new long[] { offset };
            success = success && put(scaResult__resultCode__2, 1);

            int[] scaResult__resultCode__3 = new int[] { anchor };
            success = success && put(scaResult__resultCode__3, 1);

            success = success && processResponse();
            endCall();
            return success;
        }

        public bool FileTell(int handle, out long position)
        {
            // Reads the current position as a long, 0 on early failure.
            bool success = beginCall(65,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            long[] scaArgOut_position = new long[1];
            success = success && get(scaArgOut_position,1);
            position = scaArgOut_position[0];

            endCall();
            return success;
        }

        public bool FileLength(int handle, out long length)
        {
            // Same shape as FileTell with call 66: handle in, one long out.
            bool success = beginCall(66,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            success = success && processResponse();

            long[] scaArgOut_length = new long[1];
            success = success && get(scaArgOut_length,1);
            length = scaArgOut_length[0];

            endCall();
            return success;
        }

        /// <summary>
        /// Sends the handle and the new length as a long; nothing is read back, so the returned
        /// flag is the only result.
        /// </summary>
        public bool FileTruncate(int handle, long length)
        {
            bool success = beginCall(67,0);

            int[] scaResult__resultCode__1 = new int[] { handle };
            success = success && put(scaResult__resultCode__1, 1);

            long[] scaResult__resultCode__2 = new long[] { length };
            success = success && put(scaResult__resultCode__2, 1);

            success = success && processResponse();
            endCall();
            return success;
        }
    }
}
