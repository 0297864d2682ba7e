/*
 * Serves the Command service. Each case takes one function code and decodes its parameters in the
 * order the caller put them. Byte blobs are preceded by an int byte count, which is checked to be
 * non-negative. The case calls ICommandRpcDispatch only after every read succeeded. It then sends
 * a reply with response code 0, followed only by output parameters where the function has any. A
 * false result makes serviceThread drop the connection, and an unrecognized function code sends no
 * reply at all.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
/*
*-------------------- start of CommandRpcServer.cs  --------
*/
internal class CommandRpcServer : RpcServer
{
	public CommandRpcServer (ICommandRpcDispatch dispatch, IRpcTransport transport)
		:	base ("Command", 20190503, transport)
	{
		m_dispatch = dispatch;
	}
	
	protected override bool dispatch (int funcCode)
	{
		bool ret = false;
				
		switch (funcCode) {
		case CommandRpcDefs.SetAuxOperatingMode: {
			ret = true;
			int[] arg_mode = new int[1];
			ret = ret && this.get (arg_mode, 1);
			if (ret) {
				m_dispatch.SetAuxOperatingMode (arg_mode[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.SetApplicationState: {
			ret = true;
			int[] arg_NewApplicationIdByteCount = new int[1];
			ret = ret && this.get (arg_NewApplicationIdByteCount, 1);
			// Each blob arrives as an int byte count followed by that many bytes. With a count of
			// 1, the bytes use the single-element tag rather than the array tag.
			ret = ret && arg_NewApplicationIdByteCount[0] >= 0;
			byte[] arg_NewApplicationId = new byte[ret ? arg_NewApplicationIdByteCount[0] : 0];
			ret = ret && this.get (arg_NewApplicationId, arg_NewApplicationIdByteCount[0]);
			bool[] arg_UseCalData = new bool[1];
			ret = ret && this.get (arg_UseCalData, 1);
			if (ret) {
				m_dispatch.SetApplicationState (arg_NewApplicationId, arg_NewApplicationIdByteCount[0], arg_UseCalData[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.QueryCurrentApplicationSummaryText: {
			ret = true;
			bool[] arg_IsAdvanced = new bool[1];
			ret = ret && this.get (arg_IsAdvanced, 1);
			int[] arg_LabelByteCountMax = new int[1];
			ret = ret && this.get (arg_LabelByteCountMax, 1);
			int[] arg_SummaryByteCountMax = new int[1];
			ret = ret && this.get (arg_SummaryByteCountMax, 1);
			ret = ret && arg_LabelByteCountMax[0] >= 0 && arg_SummaryByteCountMax[0] >= 0;
			// The output arrays are sized from the caller's limits. For a label limit of 4,
			// TotalLabelCount holds 4 ints, sent back as 16 bytes.
			int[] arg_TotalLabelCount = new int[ret ? arg_LabelByteCountMax[0] : 0];
			int[] arg_ReturnedLabelCount = new int[1];
			byte[] arg_ReturnedUTF8LabelList = new byte[ret ? arg_SummaryByteCountMax[0] : 0];
			int[] arg_ReturnedSummaryByteCount = new int[1];
			if (ret) {
				m_dispatch.QueryCurrentApplicationSummaryText (arg_IsAdvanced[0], arg_LabelByteCountMax[0], arg_SummaryByteCountMax[0], arg_TotalLabelCount, out arg_ReturnedLabelCount[0], arg_ReturnedUTF8LabelList, out arg_ReturnedSummaryByteCount[0]);
			}
			// The response header always carries byte count 0, even though output parameters
			// follow it in the same flushed stream.
			beginResponse (0, 0);
			// The outputs are put in the order the caller reads them. A failed put skips the rest,
			// but endResponse still flushes what was queued.
			ret = ret && this.put (arg_TotalLabelCount, arg_LabelByteCountMax[0]);
			ret = ret && this.put (arg_ReturnedLabelCount, 1);
			ret = ret && this.put (arg_ReturnedUTF8LabelList, arg_SummaryByteCountMax[0]);
			ret = ret && this.put (arg_ReturnedSummaryByteCount, 1);
			endResponse ();
		}; break;
		case CommandRpcDefs.SetCompatibilityMode: {
			ret = true;
			int[] arg_mode = new int[1];
			ret = ret && this.get (arg_mode, 1);
			if (ret) {
				m_dispatch.SetCompatibilityMode (arg_mode[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.SetDataTransformerState: {
			ret = true;
			int[] arg_ByteCount = new int[1];
			ret = ret && this.get (arg_ByteCount, 1);
			ret = ret && arg_ByteCount[0] >= 0;
			byte[] arg_serializedData = new byte[ret ? arg_ByteCount[0] : 0];
			ret = ret && this.get (arg_serializedData, arg_ByteCount[0]);
			// Unlike the other enable flags, this one is decoded as an int, so the caller must
			// send it with the int32 tag.
			int[] arg_enable = new int[1];
			ret = ret && this.get (arg_enable, 1);
			if (ret) {
				m_dispatch.SetDataTransformerState (arg_serializedData, arg_ByteCount[0], arg_enable[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.LoadStateData: {
			ret = true;
			int[] arg_ByteCount = new int[1];
			ret = ret && this.get (arg_ByteCount, 1);
			ret = ret && arg_ByteCount[0] >= 0;
			byte[] arg_serializedData = new byte[ret ? arg_ByteCount[0] : 0];
			ret = ret && this.get (arg_serializedData, arg_ByteCount[0]);
			bool[] arg_PendingState = new bool[1];
			ret = ret && this.get (arg_PendingState, 1);
			if (ret) {
				m_dispatch.LoadStateData (arg_serializedData, arg_ByteCount[0], arg_PendingState[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.ApplyStateData: {
			ret = true;
			if (ret) {
				m_dispatch.ApplyStateData ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.PresetState: {
			ret = true;
			if (ret) {
				m_dispatch.PresetState ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.SaveState: {
			ret = true;
			if (ret) {
				m_dispatch.SaveState ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.SystemResourcesRelease: {
			ret = true;
			if (ret) {
				m_dispatch.SystemResourcesRelease ();
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		// The order is one int, then three byte-count-prefixed blobs, then three ints. A failure
		// at any step skips all later reads through the && chain.
		case CommandRpcDefs.SystemSetRTBoardInfo: {
			ret = true;
			int[] arg_DeviceType = new int[1];
			ret = ret && this.get (arg_DeviceType, 1);
			int[] arg_i_rtLibNameByteCount = new int[1];
			ret = ret && this.get (arg_i_rtLibNameByteCount, 1);
			ret = ret && arg_i_rtLibNameByteCount[0] >= 0;
			byte[] arg_i_rtLibName = new byte[ret ? arg_i_rtLibNameByteCount[0] : 0];
			ret = ret && this.get (arg_i_rtLibName, arg_i_rtLibNameByteCount[0]);
			int[] arg_i_rtpByteCount = new int[1];
			ret = ret && this.get (arg_i_rtpByteCount, 1);
			ret = ret && arg_i_rtpByteCount[0] >= 0;
			byte[] arg_i_rtp = new byte[ret ? arg_i_rtpByteCount[0] : 0];
			ret = ret && this.get (arg_i_rtp, arg_i_rtpByteCount[0]);
			int[] arg_i_rttb_CRTP_LibNameByteCount = new int[1];
			ret = ret && this.get (arg_i_rttb_CRTP_LibNameByteCount, 1);
			ret = ret && arg_i_rttb_CRTP_LibNameByteCount[0] >= 0;
			byte[] arg_i_rttb_CRTP_LibName = new byte[ret ? arg_i_rttb_CRTP_LibNameByteCount[0] : 0];
			ret = ret && this.get (arg_i_rttb_CRTP_LibName, arg_i_rttb_CRTP_LibNameByteCount[0]);
			int[] arg_i_rttb_XTB_LibNameByteCount = new int[1];
			ret = ret && this.get (arg_i_rttb_XTB_LibNameByteCount, 1);
			ret = ret && arg_i_rttb_XTB_LibNameByteCount[0] >= 0;
			byte[] arg_i_rttb_XTB_LibName = new byte[ret ? arg_i_rttb_XTB_LibNameByteCount[0] : 0];
			ret = ret && this.get (arg_i_rttb_XTB_LibName, arg_i_rttb_XTB_LibNameByteCount[0]);
			int[] arg_StartingTraceIndexOffset = new int[1];
			ret = ret && this.get (arg_StartingTraceIndexOffset, 1);
			int[] arg_MaximumSliceLength = new int[1];
			ret = ret && this.get (arg_MaximumSliceLength, 1);
			int[] arg_MaximumBufferMemorySize = new int[1];
			ret = ret && this.get (arg_MaximumBufferMemorySize, 1);
			if (ret) {
				m_dispatch.SystemSetRTBoardInfo (arg_DeviceType[0], arg_i_rtLibName, arg_i_rtLibNameByteCount[0], arg_i_rtp, arg_i_rtpByteCount[0], arg_i_rttb_CRTP_LibName, arg_i_rttb_CRTP_LibNameByteCount[0], arg_i_rttb_XTB_LibName, arg_i_rttb_XTB_LibNameByteCount[0], arg_StartingTraceIndexOffset[0], arg_MaximumSliceLength[0], arg_MaximumBufferMemorySize[0]);
			}
			beginResponse (0, 0);
			endResponse ();
		}; break;
		case CommandRpcDefs.SystemCarrierFrequencyChanged: {
			ret = true;
			double[] arg_newFreq = new double[1];
			ret = ret && this.get (arg_newFreq, 1);
			if (ret) {
				m_dispatch.SystemCarrierFrequencyChanged (arg_newFreq[0]);
			}
			// The double is checked against the 8-byte double tag, so sending it as a float fails
			// the call.
			beginResponse (0, 0);
			endResponse ();
		}; break;
		}
		return ret;
	}
	
	private ICommandRpcDispatch m_dispatch;
}
}
