/*
 * Serves the Core service. Callers use it to query the revision and service list, connect firmware
 * clients, stop clients or services, and report availability. Each case reads its inputs, calls
 * ICoreRpcDispatch only when all reads succeeded, and replies with response code 0 and any
 * outputs. An unknown function code sends no reply and ends the connection.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
/*
*-------------------- start of CoreRpcServer.cs  --------
*/
internal class CoreRpcServer : RpcServer
{
	public CoreRpcServer (ICoreRpcDispatch dispatch, IRpcTransport transport)
		:	base ("Core", 20101026, transport)
	{
		m_dispatch = dispatch;
	}
	
	protected override bool dispatch (int funcCode)
	{
		bool ret = false;
				
		switch (funcCode) {
		case CoreRpcDefs.GetServiceRevision: {
			ret = true;
			int[] arg_rev = new int[1];
			if (ret) {
				// The revision and count queries take no input; each returns one int.
				m_dispatch.GetServiceRevision (out arg_rev[0]);
			}
			beginResponse (0, 0);
			ret = ret && this.put (arg_rev, 1);
			endResponse ();
		}; break;
		case CoreRpcDefs.GetServiceCount: {
			ret = true;
			int[] arg_count = new int[1];
			if (ret) {
				m_dispatch.GetServiceCount (out arg_count[0]);
			}
			beginResponse (0, 0);
			ret = ret && this.put (arg_count, 1);
			endResponse ();
		}; break;
		case CoreRpcDefs.GetServiceData: {
			ret = true;
			int[] arg_serviceIndex = new int[1];
			ret = ret && this.get (arg_serviceIndex, 1);
			int[] arg_maxByteCount = new int[1];
			ret = ret && this.get (arg_maxByteCount, 1);
			ret = ret && arg_maxByteCount[0] >= 0;
			// The name buffer is sized by the caller's limit and sent back at that full length,
			// whatever the actual name length is.
			byte[] arg_name = new byte[ret ? arg_maxByteCount[0] : 0];
			int[] arg_revision = new int[1];
			int[] arg_connectId = new int[1];
			if (ret) {
				m_dispatch.GetServiceData (arg_serviceIndex[0], arg_maxByteCount[0], arg_name, out arg_revision[0], out arg_connectId[0]);
			}
			beginResponse (0, 0);
			ret = ret && this.put (arg_name, arg_maxByteCount[0]);
			ret = ret && this.put (arg_revision, 1);
			ret = ret && this.put (arg_connectId, 1);
			endResponse ();
		}; break;
		case CoreRpcDefs.ConnectClient: {
			ret = true;
			int[] arg_serviceNameByteCount = new int[1];
			ret = ret && this.get (arg_serviceNameByteCount, 1);
			ret = ret && arg_serviceNameByteCount[0] >= 0;
			byte[] arg_serviceName = new byte[ret ? arg_serviceNameByteCount[0] : 0];
			ret = ret && this.get (arg_serviceName, arg_serviceNameByteCount[0]);
			int[] arg_revision = new int[1];
			ret = ret && this.get (arg_revision, 1);
			int[] arg_connectId = new int[1];
			ret = ret && this.get (arg_connectId, 1);
			bool[] arg_success = new bool[1];
			int[] arg_clientRev = new int[1];
			if (ret) {
				// The request carries the name blob, the wanted revision and the connection id.
				// The reply carries a success flag and the revision the host actually has.
				m_dispatch.ConnectClient (arg_serviceName, arg_serviceNameByteCount[0], arg_revision[0], arg_connectId[0], out arg_success[0], out arg_clientRev[0]);
			}
			beginResponse (0, 0);
			ret = ret && this.put (arg_success, 1);
			ret = ret && this.put (arg_clientRev, 1);
			endResponse ();
		}; break;
		case CoreRpcDefs.StopClients: {
			ret = true;
			if (ret) {
				m_dispatch.StopClients ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CoreRpcDefs.StopServices: {
			ret = true;
			if (ret) {
				m_dispatch.StopServices ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CoreRpcDefs.ServiceStateChange: {
			ret = true;
			bool[] arg_available = new bool[1];
			ret = ret && this.get (arg_available, 1);
			if (ret) {
				m_dispatch.ServiceStateChange (arg_available[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		}
		return ret;
	}
	
	private ICoreRpcDispatch m_dispatch;
}
}
