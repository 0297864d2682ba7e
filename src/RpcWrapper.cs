/*
 * Calls a named method on the registered FirmwareHostRpcClient, turning a missing client or any
 * exception from the call into false.
 */
using System;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Host.Compact
{
    /// <summary>
    /// Invokes firmware host RPC client methods by name
    /// </summary>
    public class RpcWrapper : Agilent.SS.Api.Rpc
    {
        public override bool Invoke(string methodName, params object[] parameter)
        {
            FirmwareHostRpcClient firmwareRpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (firmwareRpcClient == null)
            {
                return false;
            }

            try
            {
                // True means only that this call did not throw; any value it returns is not used.
                Agilent.SS.Framework.Function.Invoke(firmwareRpcClient, methodName, parameter);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
