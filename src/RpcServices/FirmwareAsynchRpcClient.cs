/*
 * Calls the firmware's asynchronous message service to pass one message with its severity and
 * number, using the standard call sequence.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
/*
*-------------------- start of FirmwareAsynchRpcClient.cs  --------
*/
internal class FirmwareAsynchRpcClient : RpcClient
{
	public FirmwareAsynchRpcClient(IRpcTransport transport) :
		base (20110331, transport)
	{
	}
	
	public bool ReportMessage (int severity, int stdNum, byte[] message, int messageLen)
	{
		// Function code 1 with a header byte count of 0. The message bytes follow their length,
		// and endCall runs even after a failure.
		bool ret = this.beginCall (1, 0);
		int[] temp_severity = new int[]{severity};
		ret = ret && this.put (temp_severity, 1);
		int[] temp_stdNum = new int[]{stdNum};
		ret = ret && this.put (temp_stdNum, 1);
		int[] temp_messageLen = new int[]{messageLen};
		ret = ret && this.put (temp_messageLen, 1);
		ret = ret && this.put (message, messageLen);
		ret = ret && this.processResponse ();
		this.endCall ();
		return ret;
	}
}
}
