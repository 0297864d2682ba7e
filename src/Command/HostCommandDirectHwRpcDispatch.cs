/*
 * Forwards direct hardware RPC commands to an InstrumentController that arrives later through a
 * static event. Until that event fires, each method returns false and does nothing. After it, each
 * call runs under one shared lock, so the three controller calls never overlap through this
 * dispatcher, and each returns true.
 */
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SS.Host.Compact;

namespace Agilent.SS.Host.Compact.Command
{
    /// <summary>
    /// Dispatch a command received from a direct hardware RPC client.
    /// </summary>
    class HostCommandDirectHwRpcDispatch : ICommandDirectHwRpcDispatch
    {
        InstrumentController m_instControl;

        object accessLock = new object();

        public HostCommandDirectHwRpcDispatch()
        {
            // Subscribing here means an event raised before this object exists is not seen, and
            // m_instControl stays null.
            ArmadaCoreRpcManager.OnInstControlAvailable += OnInstControlAvailable;
        }
        #region private method
        private void OnInstControlAvailable(InstrumentController ic)
        {
            m_instControl = ic;
        }
        #endregion
        public bool SetDataTransformerDataFlowEnable(bool play)
        {
            bool result = false;
            if (m_instControl != null)
            {
                lock (accessLock)
                {
                    m_instControl.SetDataTransformerDataFlowEnable(play);
                }
                // True means the call was handed to the controller, not that the hardware accepted
                // it.
                result = true;
            }
            return result;

        }
        public bool SetDataTransformerFeldsparSetup(byte[] feldsparSetup, int feldsparSetupLen)
        {
            bool result = false;
            if (m_instControl != null)
            {
                lock (accessLock)
                {
                    m_instControl.SetDataTransformerFeldsparSetup(feldsparSetup, feldsparSetupLen);
                }
                result = true;
            }
            return result;

        }
        public bool ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation()
        {
            bool result = false;
            if (m_instControl != null)
            {
                lock (accessLock)
                {
                    m_instControl.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation();
                }
                result = true;
            }
            return result;

        }
    }
}
