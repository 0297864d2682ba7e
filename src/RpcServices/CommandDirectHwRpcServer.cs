/*
 * Serves the CommandDirectHw calls. Each case reads its parameters in a fixed order and forwards
 * them to the injected dispatch object only if every read succeeded. It then always sends an empty
 * reply. The return value tells serviceThread whether to keep the connection open.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
/*
*-------------------- start of CommandDirectHwRpcServer.cs  --------
*/
internal class CommandDirectHwRpcServer : RpcServer
{
	public CommandDirectHwRpcServer (ICommandDirectHwRpcDispatch dispatch, IRpcTransport transport)
		:	base ("CommandDirectHw", 20140730, transport)
	{
		m_dispatch = dispatch;
	}
	
	protected override bool dispatch (int funcCode)
	{
		bool ret = false;
				
		// An unknown function code sends no reply and returns false, which makes serviceThread
		// close the connection.
		switch (funcCode) {
		case CommandDirectHwRpcDefs.SetDataTransformerDataFlowEnable: {
			ret = true;
			bool[] arg_enable = new bool[1];
			ret = ret && this.get (arg_enable, 1);
			if (ret) {
				m_dispatch.SetDataTransformerDataFlowEnable (arg_enable[0]);
			}
			// The empty reply is sent even when the reads failed, so the caller is not left
			// waiting. ret still reports the failure.
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandDirectHwRpcDefs.SetDataTransformerFeldsparSetup: {
			ret = true;
			int[] arg_ByteCount = new int[1];
			ret = ret && this.get (arg_ByteCount, 1);
			// A negative byte count fails the call before the allocation, so the array falls back
			// to zero length.
			ret = ret && arg_ByteCount[0] >= 0;
			byte[] arg_FeldsparSetup = new byte[ret ? arg_ByteCount[0] : 0];
			ret = ret && this.get (arg_FeldsparSetup, arg_ByteCount[0]);
			if (ret) {
				m_dispatch.SetDataTransformerFeldsparSetup (arg_FeldsparSetup, arg_ByteCount[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandDirectHwRpcDefs.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation: {
			ret = true;
			if (ret) {
				m_dispatch.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		}
		return ret;
	}
	
	private ICommandDirectHwRpcDispatch m_dispatch;
}
}
