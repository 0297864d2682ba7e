/*
 * Wraps the transactor's buffered byte stream in the client side of one remote call. A call is
 * made in order: beginCall queues the header, the caller queues parameters with put,
 * processResponse sends everything and checks the reply header, and endCall drops any reply bytes
 * left unread.
 */
using Agilent.SS.Host.Compact.Rpc;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Host.Compact.Rpc
{
    internal class RpcClient : RpcTransactor
    {
        protected RpcClient(int revision, IRpcTransport transport)
            : base(revision, transport)
        {

        }

        public bool beginCall(int functionCode, int paramByteCount)
        {
            bool ret = false;
            int[] call;

            /* send cookie, data byte count, function code to host */
            call = new int[] { RPC_CALL_COOKIE, paramByteCount, functionCode };
            // The 12 bytes are three 4-byte ints in this order. The server reads the cookie and
            // byte count as one 8-byte header, then reads the function code separately.
            ret = this.internalPut(call, 12);
            
            return ret;
        }

        public bool processResponse()
        {
            bool ret = false;
            ret = this.flushOutput();	/* should only be effective on a client */
            int[] response = new int[3];
            if (this.internalGet(response, 12))
            {
                if (response[0] == RPC_RESPONSE_COOKIE)
                {
                    int responseByteCount = response[1];
                    /* get result code; only first 0-15 bits are result; upper ones are warnings */
                    int resultCode = response[2];
                    // ret still holds the flush result here, so a failed send fails the call even
                    // if the reply reports success. Only the low 16 bits of the result code are
                    // compared.
                    ret = ret && (resultCode & 0xFFFF) == RpcError.Success;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        public bool endCall()
        {
            // This resets both buffer markers, so the next beginCall starts writing at the front
            // of the shared buffer.
            bool ret = this.clearInput();
            return ret;
        }
    }
}
