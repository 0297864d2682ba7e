/*
 * Declares SCPI text exchange: byte-buffer write and read with out counts, plus a timed parser
 * status check.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
	interface IScpiRpcDispatch
	{
		bool WriteScpi( byte[] buf, int bufCount, out int outBytesWritten );
		bool ReadScpi( int numToRead, byte[] outBuf, out int outBytesRead );
		bool CheckParserStatus( int timeOutMs, out bool outWaitingForInput, out bool outDataAvailable );
	}
}
