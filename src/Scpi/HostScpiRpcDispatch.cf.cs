/*
 * Forwards RPC-side SCPI reads, writes and status polls to the ConnectivityServer's generic-server
 * streams. Writes always report the full count. Reads report whatever count the output stream
 * returned, even zero, and still return true.
 */
using Agilent.Cdf.Api;

namespace Agilent.SS.Host.Compact.Scpi
{
    /// <summary>
    /// RPC interface calls into this class to interact with the parser
    /// </summary>
    class HostScpiRpcDispatch : Agilent.SS.Host.Compact.RpcServices.IScpiRpcDispatch
    {
        private ConnectivityServer m_connectivityServer;

        /// <summary>
        /// This leaves no server set, so the dispatch methods need the other constructor.
        /// </summary>
        public HostScpiRpcDispatch()
        {
        }

        public HostScpiRpcDispatch(ConnectivityServer server)
        {
            m_connectivityServer = server;
        }

        public bool WriteScpi(byte[] buf, int bufCount, out int outBytesWritten)
        {
            // Write to input stream.
            m_connectivityServer.StreamWrite(buf, 0, bufCount);

            outBytesWritten = bufCount;
            return true;
        }

        public bool ReadScpi(int numToRead, byte[] outBuf, out int outBytesRead)
        {
            outBytesRead = m_connectivityServer.StreamRead(outBuf, 0, numToRead);

            return true;
        }

        /// <summary>
        /// Returns false only when the timeout passes with the parser neither waiting for input nor
        /// holding output.
        /// </summary>
        public bool CheckParserStatus(int timeOutMs, out bool outWaitingForInput, out bool outDataAvailable)
        {
            return m_connectivityServer.CheckParserStatus(timeOutMs, out outWaitingForInput, out outDataAvailable);
        }


    }
}
