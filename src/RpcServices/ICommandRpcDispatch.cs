/*
 * Declares bool-returning command calls for aux operating mode, application and data transformer
 * state, summary text, compatibility mode, state data, board information and carrier frequency.
 * Text such as the application ID and board strings goes as byte arrays with explicit counts.
 * QueryCurrentApplicationSummaryText fills caller-sized arrays and reports the filled counts
 * through out arguments. LoadStateData carries a dataEnd flag alongside each buffer, and
 * ApplyStateData is a separate call.
 */
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
	interface ICommandRpcDispatch
	{
		bool SetAuxOperatingMode( int auxPortOperatingMode );
        bool SetApplicationState(byte[] appIdBuf, int appIdBufCount, bool enable);
		bool QueryCurrentApplicationSummaryText( bool fullUpdate, int textItemIndexMax, int textItemBufMax, int[] textItemIndex, out int textItemIndexCount, byte[] textItemBuf, out int textItemBufCount );
		bool SetCompatibilityMode( int compatibilityModeEnum );
        bool SetDataTransformerState(byte[] appIdBuf, int appIdBufCount, int stateEnum);
        bool LoadStateData(byte[] dataBuf, int dataBufCount, bool dataEnd);
        bool ApplyStateData();
        bool PresetState();
        bool SaveState();
        bool SystemResourcesRelease();
	    bool SystemSetRTBoardInfo(int hwId, byte[] partNumStr, int partNumStrLen,
                                  byte[] serialNumStr, int serialNumStrLen,
                                  byte[] vufRevStr, int vufRevStrLen,
                                  byte[] nameStr, int nameStrLen,
                                  int ofRev, int optionFlags, int extra);
	    bool SystemCarrierFrequencyChanged(double carrierFrequencyHz);
	}
}
