// Stand-in of the instrument firmware (the far side of the RPC link), not the real firmware.
// Clients of the services the host serves; each call's inputs and outputs are in the order the
// host server's dispatch gets and puts them.
using System;
using Agilent.SS.Host.Compact.Rpc;
using Agilent.SS.Host.Compact.RpcServices;

namespace Firmware
{
    internal abstract class StandInRpcClient : RpcClient
    {
        protected static readonly object[] None = new object[0];

        protected StandInRpcClient(int revision, IRpcTransport transport)
            : base(revision, transport)
        {
        }

        /// <summary>
        /// False when nothing listens at the transport's address and port.
        /// </summary>
        public bool Open()
        {
            return getTransport().ClientOpen();
        }

        /// <summary>
        /// Inputs: ints, bools and doubles go as scalars, a byte array as its count, then its
        /// bytes. Outputs are filled with get(output, output.Length): a one-element array is a
        /// scalar, a longer one a buffer of that count.
        /// </summary>
        protected bool Call(int functionCode, object[] inputs, params Array[] outputs)
        {
            bool ok = beginCall(functionCode, 0);
            foreach (object o in inputs)
            {
                if (o is int)
                {
                    ok = ok && put(new int[] { (int)o }, 1);
                }
                else if (o is bool)
                {
                    ok = ok && put(new bool[] { (bool)o }, 1);
                }
                else if (o is double)
                {
                    ok = ok && put(new double[] { (double)o }, 1);
                }
                else
                {
                    byte[] b = (byte[])o;
                    ok = ok && put(new int[] { b.Length }, 1) && put(b, b.Length);
                }
            }
            ok = ok && processResponse();
            foreach (Array a in outputs)
            {
                if (a is int[])
                {
                    ok = ok && get((int[])a, a.Length);
                }
                else if (a is bool[])
                {
                    ok = ok && get((bool[])a, a.Length);
                }
                else
                {
                    ok = ok && get((byte[])a, a.Length);
                }
            }
            endCall();
            return ok;
        }
    }

    /// <summary>
    /// Client of the host's "Core" service (rev 20101026).
    /// </summary>
    internal class CoreRpcClient : StandInRpcClient
    {
        public CoreRpcClient(IRpcTransport transport)
            : base(20101026, transport)
        {
        }

        public bool GetServiceRevision(int[] revision) => Call(CoreRpcDefs.GetServiceRevision, None, revision);
        public bool GetServiceCount(int[] count) => Call(CoreRpcDefs.GetServiceCount, None, count);
        public bool GetServiceData(int index, byte[] name, int[] revision, int[] connectId)
            => Call(CoreRpcDefs.GetServiceData, new object[] { index, name.Length }, name, revision, connectId);
        public bool ConnectClient(byte[] name, int revision, int connectId, bool[] success, int[] clientRevision)
            => Call(CoreRpcDefs.ConnectClient, new object[] { name, revision, connectId }, success, clientRevision);
        public bool StopClients() => Call(CoreRpcDefs.StopClients, None);
        public bool StopServices() => Call(CoreRpcDefs.StopServices, None);
        public bool ServiceStateChange(bool available) => Call(CoreRpcDefs.ServiceStateChange, new object[] { available });
    }

    /// <summary>
    /// Client of the host's "SCPI" service (rev 20101026).
    /// </summary>
    internal class ScpiRpcClient : StandInRpcClient
    {
        public ScpiRpcClient(IRpcTransport transport)
            : base(20101026, transport)
        {
        }

        public bool WriteScpi(byte[] text, int[] bytesWritten) => Call((int)RpcFunctions.WriteScpi, new object[] { text }, bytesWritten);
        public bool ReadScpi(byte[] buf, int[] bytesRead) => Call((int)RpcFunctions.ReadScpi, new object[] { buf.Length }, buf, bytesRead);
        public bool CheckParserStatus(int timeOutMs, bool[] waitingForInput, bool[] dataAvailable)
            => Call((int)RpcFunctions.CheckParserStatus, new object[] { timeOutMs }, waitingForInput, dataAvailable);
    }

    /// <summary>
    /// Client of the host's "Command" service (rev 20190503).
    /// </summary>
    internal class CommandRpcClient : StandInRpcClient
    {
        public CommandRpcClient(IRpcTransport transport)
            : base(20190503, transport)
        {
        }

        public bool SetAuxOperatingMode(int mode) => Call(CommandRpcDefs.SetAuxOperatingMode, new object[] { mode });
        public bool SetApplicationState(byte[] appId, bool enable) => Call(CommandRpcDefs.SetApplicationState, new object[] { appId, enable });
        public bool QueryCurrentApplicationSummaryText(bool fullUpdate, int[] indices, int[] indexCount, byte[] text, int[] textCount)
            => Call(CommandRpcDefs.QueryCurrentApplicationSummaryText, new object[] { fullUpdate, indices.Length, text.Length }, indices, indexCount, text, textCount);
        public bool SetCompatibilityMode(int mode) => Call(CommandRpcDefs.SetCompatibilityMode, new object[] { mode });
        public bool SetDataTransformerState(byte[] appId, int state) => Call(CommandRpcDefs.SetDataTransformerState, new object[] { appId, state });
        public bool LoadStateData(byte[] data, bool dataEnd) => Call(CommandRpcDefs.LoadStateData, new object[] { data, dataEnd });
        public bool ApplyStateData() => Call(CommandRpcDefs.ApplyStateData, None);
        public bool PresetState() => Call(CommandRpcDefs.PresetState, None);
        public bool SaveState() => Call(CommandRpcDefs.SaveState, None);
        public bool SystemResourcesRelease() => Call(CommandRpcDefs.SystemResourcesRelease, None);
        public bool SystemSetRTBoardInfo(int hwId, byte[] partNum, byte[] serialNum, byte[] revision, byte[] name, int ofRev, int optionFlags, int extra)
            => Call(CommandRpcDefs.SystemSetRTBoardInfo, new object[] { hwId, partNum, serialNum, revision, name, ofRev, optionFlags, extra });
        public bool SystemCarrierFrequencyChanged(double frequencyHz) => Call(CommandRpcDefs.SystemCarrierFrequencyChanged, new object[] { frequencyHz });
    }

    /// <summary>
    /// Client of the host's "CommandDirectHw" service (rev 20140730).
    /// </summary>
    internal class CommandDirectHwRpcClient : StandInRpcClient
    {
        public CommandDirectHwRpcClient(IRpcTransport transport)
            : base(20140730, transport)
        {
        }

        public bool SetDataTransformerDataFlowEnable(bool enable)
            => Call(CommandDirectHwRpcDefs.SetDataTransformerDataFlowEnable, new object[] { enable });
        public bool SetDataTransformerFeldsparSetup(byte[] setup)
            => Call(CommandDirectHwRpcDefs.SetDataTransformerFeldsparSetup, new object[] { setup });
        public bool ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation()
            => Call(CommandDirectHwRpcDefs.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation, None);
    }
}
