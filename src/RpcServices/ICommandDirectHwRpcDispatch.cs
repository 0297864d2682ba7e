/*
 * Declares three bool-returning direct hardware calls: data transformer flow enable, a Feldspar
 * setup buffer with its length, and an accumulation clear.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
	interface ICommandDirectHwRpcDispatch
	{
        bool SetDataTransformerDataFlowEnable(bool play);
        bool SetDataTransformerFeldsparSetup(byte[] feldsparSetup, int feldsparSetupLen);
        bool ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation();
    }
}
