namespace Agilent.SS.Host.Compact.Rpc
{
    /// <summary>
    /// Block identifiers and parameter type codes used by the RPC protocol
    /// </summary>
    class RpcDefs
    {
        public const uint BLOCK_ID_FUNC_CALL = 484315700u;
        public const uint BLOCK_ID_FUNC_RESP = 484315701u;

        public const short PARAM_TYPE_BYTE = 4097;
        public const short PARAM_TYPE_BOOL = 4098;
        public const short PARAM_TYPE_INT = 4099;
        public const short PARAM_TYPE_FLOAT = 4100;
        public const short PARAM_TYPE_DOUBLE = 4101;
        public const short PARAM_TYPE_INT64 = 4102;
        /// <summary>
        /// A separate flag bit, presumably combined with a base type code to mark an array.
        /// </summary>
        public const short PARAM_TYPE_ARRAY_BIT = 16384;
    }
}
