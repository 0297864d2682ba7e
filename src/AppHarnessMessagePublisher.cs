/*
 * Forwards each published message to firmware through the FirmwareAsynchRpcClient service, looked
 * up on every call. The text is sent as UTF-8 bytes with their byte count, along with the severity
 * as an int and the id number. When no client is registered, the message is dropped.
 */
using System.Text;

using Agilent.SS.Api;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SS.Host.Compact
{
    public class AppHarnessMessagePublisher : MessagePublisher
    {
        public AppHarnessMessagePublisher()
        {
        }

        public override void PublishMessage(MessageContext msg)
        {
            FirmwareAsynchRpcClient firmwareRpc = ServiceProvider.GetService<FirmwareAsynchRpcClient>();
            if (firmwareRpc != null)
            {
                byte[] buf = UTF8Encoding.UTF8.GetBytes(msg.Message);
                firmwareRpc.ReportMessage((int)msg.Severity, msg.Id.Number, buf, buf.Length);
            }
        }
    }
}
