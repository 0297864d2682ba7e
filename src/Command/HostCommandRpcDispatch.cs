using System;
using System.Linq;
using System.Text;
using System.IO;

using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact.Command
{
    /// <summary>
    /// Handles firmware remote calls and passes them to the instrument controller. Most calls
    /// return false until the controller has been announced.
    /// </summary>
    class HostCommandRpcDispatch : ICommandRpcDispatch
    {
        private InstrumentController m_instControl;
        private MemoryStream m_stateBuf;

        public HostCommandRpcDispatch()
        {
            // The controller arrives later through this event. Until then, calls that check
            // m_instControl report failure instead of acting.
            ArmadaCoreRpcManager.OnInstControlAvailable += OnInstControlAvailable;
        }

        /*
         * RPC interface to ICommandRpcDispatch
         */

        /// <summary>
        /// Enable or disable given application instance.
        /// </summary>
        /// <param name="appIdBuf">Application instance id as a 0/1 terminated character array</param>
        /// <param name="appIdBufCount">Length of the application instance id, not including 0/1 termination</param>
        /// <param name="enable">State to config application instance to</param>
        /// <returns>Operation status</returns>
        public bool SetApplicationState(byte[] appIdBuf, int appIdBufCount, bool enable)
        {
            bool retval = false;
            UTF8Encoding encoding = new UTF8Encoding();
            string appId = encoding.GetString(appIdBuf, 0, appIdBufCount);

            if (m_instControl != null)
            {
                m_instControl.SetApplicationState(appId, enable);
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Inform UI of a carrier change  
        /// </summary>
        /// <param name="freq">New carrier frequency</param>
        /// <returns>Operation status</returns>
        bool ICommandRpcDispatch.SystemCarrierFrequencyChanged(double freq)
        {
            bool retval = false;
            if (m_instControl != null)
            {
                foreach (var app in m_instControl.Applications)
                {
                    // Only applications whose id contains "NR5G" receive the carrier change. The
                    // equality test is already covered by Contains.
                    if (app.Id == "NR5G" || app.Id.Contains("NR5G"))
                    {
                        DirectedEventArgs evArgs = new DirectedEventArgs("Freq");
                        evArgs.Data.Add("Freq", freq);
                        app.DirectedEventReceived(app, evArgs);
                    }
                }
                // Reports success even when no application matched.
                retval = true;
            }
            return retval;
        }


        /// <summary>
        /// Set the data transformer state of given application instance.
        /// </summary>
        /// <param name="appIdBuf">Application instance id as a 0/1 terminated character array</param>
        /// <param name="appIdBufCount">Length of the application instance id, not including 0/1 termination</param>
        /// <param name="StateEnum">Data transformer state to config application instance to</param>
        /// <returns>Operation status</returns>
        public bool SetDataTransformerState(byte[] appIdBuf, int appIdBufCount, int StateEnum)
        {
            bool retval = false;
            UTF8Encoding encoding = new UTF8Encoding();
            string appId = encoding.GetString(appIdBuf, 0, appIdBufCount);

            if (m_instControl != null)
            {
                m_instControl.SetDataTransformerState(appId, StateEnum);
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Accept a piece (or end) of instrument state data.
        /// </summary>
        /// <param name="dataBuf">Instrument state data buffer</param>
        /// <param name="dataBufCount">Number of data items in dataBuf</param>
        /// <param name="dataEnd">Indicates this is the last data item of an instrument state</param>
        /// <returns>Operation status</returns>
        public bool LoadStateData(byte[] dataBuf, int dataBufCount, bool dataEnd)
        {
            bool retval = false;
            if (m_stateBuf == null)
            {
                m_stateBuf = new MemoryStream();
            }

            m_stateBuf.Write(dataBuf, 0, dataBufCount);
            retval = true;
            return retval;
        }

        /// <summary>
        /// Recall instrument state data through the instrument control.
        /// </summary>
        /// <returns>Operation status</returns>
        public bool ApplyStateData()
        {
            bool retval = false;
            if (m_stateBuf != null && m_instControl != null)
            {
                // An empty buffer is kept and reports success without a recall.
                if (m_stateBuf.Length == 0)
                    return true;

                m_stateBuf.Position = 0;
                m_instControl.Recall(m_stateBuf);
                // The buffer is dropped after a recall so the next LoadStateData starts a fresh
                // state.
                m_stateBuf = null;

                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Apply instrument preset.
        /// </summary>
        /// <returns>Operation status</returns>
        public bool PresetState()
        {
            if (m_instControl == null)
            {
                return false;
            }

            m_instControl.PreSet();
            // Discards any partly loaded state so it cannot be recalled after the preset.
            m_stateBuf = null;
            return true;
        }

        /// <summary>
        /// Save full instrument state, and send using rpc.
        /// </summary>
        /// <returns>Operation status</returns>
        public bool SaveState()
        {
            bool retval = false;
            MemoryStream svStream = null;
            FirmwareHostRpcClient svRpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (svRpc != null && m_instControl != null)
            {
                svStream = new MemoryStream();
                m_instControl.Save(svStream);
                if (svStream.Length == 0)
                    return true;

                svStream.Position = 0;
                byte[] dataBuf = new byte[4096];
                int position = 0;
                // Sends full 4096-byte chunks with dataEnd false, then the last partial chunk with
                // dataEnd true. A 10000-byte state goes out as 4096, 4096, then 1808 marked as
                // end. An exact multiple of 4096 ends with a 0-byte end chunk.
                while ((position = svStream.Read(dataBuf, 0, 4096)) == 4096)
                {
                    svRpc.SaveStateData(dataBuf, position, false);
                }
                svRpc.SaveStateData(dataBuf, position, true);
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Inform instrument control applications they may release their hardware resources.
        /// </summary>
        /// <returns>Operation status</returns>
        public bool SystemResourcesRelease()
        {
            bool retval = false;
            if (m_instControl != null)
            {
                m_instControl.InformSharedResourcesReleased();
                retval = true;
            }

            return retval;
        }

        private void OnInstControlAvailable(InstrumentController ic)
        {
            m_instControl = ic;
        }

        public bool SetAuxOperatingMode(int auxPortOperatingMode)
        {
            if (m_instControl == null || m_instControl.AuxPortService == null)
            {
                return false;
            }

            // Zero selects Target; any other value selects Host.
            m_instControl.AuxPortService.OperatingMode = (auxPortOperatingMode == 0 ? Agilent.SS.Api.AuxPortOperatingModeEnum.Target : Agilent.SS.Api.AuxPortOperatingModeEnum.Host);
            return true;
        }

        /// <summary>
        /// Fills caller-owned arrays with up to textItemIndexMax indices and up to textItemBufMax
        /// bytes of NUL-terminated UTF-8 strings. The counts report what was actually copied.
        /// </summary>
        public bool QueryCurrentApplicationSummaryText(bool fullUpdate, int textItemIndexMax, int textItemBufMax, int[] textItemIndex, out int textItemIndexCount, byte[] textItemBuf, out int textItemBufCount)
        {
            textItemIndexCount = 0;
            textItemBufCount = 0;

            if (m_instControl == null)
            {
                return false;
            }

            // Get the application status report. Returns list of indices and strings pairs.
            var statusReportItems = m_instControl.GetApplicationStatusReport(fullUpdate, textItemIndexMax, textItemBufMax);
            
            if (statusReportItems == null)
            {
                return false;
            }

            int[] indices = statusReportItems.Select(item => item.Item1).ToArray();
            textItemIndexCount = Math.Min(indices.Length, textItemIndexMax);
            Array.Copy(indices, textItemIndex, textItemIndexCount);

            string[] strings = statusReportItems.Select(item => item.Item2).ToArray();
            string items = string.Empty;
            for (int i = 0; i < strings.Length; ++i)
            {
                // Each string ends with '\0' so the receiver can split the flat buffer. Truncation
                // to textItemBufMax can cut the last string or a multibyte character.
                items = items + strings[i] + '\0';
            }

            byte[] textItemBytes = Encoding.UTF8.GetBytes(items);
            textItemBufCount = Math.Min(textItemBytes.Length, textItemBufMax);
            Array.Copy(textItemBytes, textItemBuf, textItemBufCount);

            return true;
        }

        public bool SetCompatibilityMode(int compatibilityModeEnum)
        {
            if (m_instControl == null)
            {
                return false;
            }

            m_instControl.SetLegacyMode(compatibilityModeEnum != 0 ? true : false);
            return true;
        }

#region Test and Measurement

        public bool SystemSetRTBoardInfo(int hwId, byte[] partNumStr, int partNumStrLen,
            byte[] serialNumStr, int serialNumStrLen, byte[] vufRevStr,
            int vufRevStrLen, byte[] nameStr, int nameStrLen,
            int ofRev, int optionFlags, int extra)
        {
            if (m_instControl == null)
            {
                return false;
            }

            // The string length arguments are not passed on, so whole arrays are handed to the
            // controller.
            m_instControl.SetBoardDescription(hwId, partNumStr, serialNumStr, vufRevStr, nameStr,
                ofRev, optionFlags, extra);

            return true;
        }

#endregion
    }
}
