/*
 * Serves SCPI calls arriving over RPC by decoding the arguments for each function code, handing
 * them to an IScpiRpcDispatch and sending back its outputs. Each case reads its arguments with get
 * and calls the dispatcher only when every read succeeded and any count is non-negative. It then
 * frames a response with Success status, putting outputs only while earlier steps succeeded. The
 * returned flag reports whether the whole exchange succeeded; unknown codes return false and send
 * no response.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
    class ScpiRpcServer : RpcServer
    {
        IScpiRpcDispatch m_dispatch;

        public ScpiRpcServer(IScpiRpcDispatch dispatch, IRpcTransport transport)
            : base("SCPI", 20101026, transport)
        {
            m_dispatch = dispatch;
        }

        #region Overrides
        protected override bool dispatch(int funcCode)
        {
            bool b = false;

            switch (funcCode)
            {
                case (int)RpcFunctions.WriteScpi:
                    {
                        b = true;
                        int[] numBytes = new int[1];
                        b = b && get(numBytes, 1);
                        b = b && (numBytes[0] >= 0);
                        // A failed read or negative count allocates an empty array, since a
                        // negative length would throw.
                        byte[] msgBuf = new byte[b ? numBytes[0] : 0];
                        b = b && get(msgBuf, numBytes[0]);
                        int[] argsRemaining = new int[1];
                        if (b)
                        {
                            m_dispatch.WriteScpi(msgBuf, numBytes[0], out argsRemaining[0]);
                        }
                        // The response is framed even after a failure so the caller still gets a
                        // reply; the output is put only while b is still true.
                        beginResponse(RpcError.Success, 0);
                        b = b && put(argsRemaining, 1);
                        endResponse();
                        break;
                    }
                case (int)RpcFunctions.ReadScpi:
                    {
                        b = true;
                        int[] msgBufSize = new int[1];
                        b = b && get(msgBufSize, 1);
                        b = b && (msgBufSize[0] >= 0);
                        byte[] buf = new byte[b ? msgBufSize[0] : 0];
                        int[] numBytes = new int[1];
                        if (b)
                        {
                            m_dispatch.ReadScpi(msgBufSize[0], buf, out numBytes[0]);
                        }
                        beginResponse(RpcError.Success, 0);
                        // The whole requested buffer is sent, not just the bytes filled: for a
                        // size of 64 with 10 bytes read, 64 bytes go out, followed by the count
                        // 10.
                        b = b && put(buf, msgBufSize[0]);
                        b = b && put(numBytes, 1);
                        endResponse();
                        break;
                    }

                case (int)RpcFunctions.CheckParserStatus:
                    {
                        b = true;
                        int[] groupID = new int[1];
                        b = b && get(groupID, 1);
                        bool[] hasPending = new bool[1];
                        bool[] hasParenUnderflow = new bool[1];
                        if (b)
                        {
                            m_dispatch.CheckParserStatus(groupID[0], out hasPending[0], out hasParenUnderflow[0]);
                        }

                        beginResponse(RpcError.Success, 0);
                        b = b && put(hasPending, 1);
                        b = b && put(hasParenUnderflow, 1);
                        endResponse();
                        break;
                    }
            }
            return b;
        }
        #endregion
    }
}
