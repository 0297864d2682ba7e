namespace Agilent.SS.Host.Compact.RpcServices
{
    /// <summary>
    /// Function codes of the Core service; the firmware calls them with the same numbers.
    /// </summary>
    internal static class CoreRpcDefs
    {
        public const int GetServiceRevision = 1;
        public const int GetServiceCount = 2;
        public const int GetServiceData = 3;
        public const int ConnectClient = 4;
        public const int StopClients = 5;
        public const int StopServices = 6;
        public const int ServiceStateChange = 7;
    }

    /// <summary>
    /// Function codes of the Command service.
    /// </summary>
    internal static class CommandRpcDefs
    {
        public const int SetAuxOperatingMode = 1;
        public const int SetApplicationState = 2;
        public const int QueryCurrentApplicationSummaryText = 3;
        public const int SetCompatibilityMode = 4;
        public const int SetDataTransformerState = 5;
        public const int LoadStateData = 6;
        public const int ApplyStateData = 7;
        public const int PresetState = 8;
        public const int SaveState = 9;
        public const int SystemResourcesRelease = 10;
        public const int SystemSetRTBoardInfo = 11;
        public const int SystemCarrierFrequencyChanged = 12;
    }

    /// <summary>
    /// Function codes of the CommandDirectHw service.
    /// </summary>
    internal static class CommandDirectHwRpcDefs
    {
        public const int SetDataTransformerDataFlowEnable = 1;
        public const int SetDataTransformerFeldsparSetup = 2;
        public const int ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation = 3;
    }

    /// <summary>
    /// Function codes of the SCPI service.
    /// </summary>
    internal enum RpcFunctions
    {
        WriteScpi = 1,
        ReadScpi = 2,
        CheckParserStatus = 3,
    }

    /// <summary>
    /// Result codes sent in a response.
    /// </summary>
    internal static class RpcError
    {
        public const int Success = 0;
    }
}
