namespace Agilent.SS.Host.Compact.RpcServices
{
    using System;
    using Agilent.SS.Host.Compact.Rpc;

    /// <summary>
    /// A utility function for converting a null terminated string from a byte array.
    /// </summary>
    class RpcUtilities
    {
        /// <summary>
        /// Decodes ASCII up to the first zero byte. When there is no zero byte the result is an
        /// empty string, not the whole array; for example { 0x41, 0x42, 0 } gives "AB".
        /// </summary>
        public static string ConvertBytesToString(byte[] byteArray)
        {
            int lenWithoutNullChar = Array.IndexOf<byte>( byteArray, 0 );

            if (lenWithoutNullChar < 0)
            {
                lenWithoutNullChar = 0;
            }

            return System.Text.Encoding.ASCII.GetString(byteArray, 0, lenWithoutNullChar);
        }

    }
}
