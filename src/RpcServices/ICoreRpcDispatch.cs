/*
 * Declares core RPC service calls: revision and count queries, per-index service data, client
 * connection by name and revision, stopping clients and services, and availability changes.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
	interface ICoreRpcDispatch
	{
		bool GetServiceRevision( out int outRevision );
		bool GetServiceCount( out int outNumServices );
		bool GetServiceData( int index, int nameBufLen, byte[] nameBuf, out int outRevision, out int outConnectId );
		bool ConnectClient( byte[] name, int nameLen, int revision, int connectId, out bool outSuccess, out int outClientRev ); 
		bool StopClients();
		bool StopServices();
		bool ServiceStateChange(bool rpcAvailable);
	}
}
