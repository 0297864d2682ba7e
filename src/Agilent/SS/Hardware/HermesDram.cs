/*
 * Models the board's DRAM as a component whose FPGA loading, alignment, data-path and clear hooks
 * do nothing from the host. Bit alignment always reports success. Arming is handed to a
 * one-channel SigGenDownloader, and only while the component is allocated.
 */
using Agilent.SS.Hardware.Component;
using Agilent.SS.Host.Compact;
using Agilent.SS.Host.Compact.RpcServices;

using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;

using Agilent.SS.Hardware.Component.Compact;

namespace Agilent.SS.Hardware
{
    public class HermesDram : FxDram
    {
        private FirmwareHostRpcClient m_rpc;

        public HermesDram(Board board)
            : base(board)
        {
            m_rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();

            // A single channel is enough, because SigGenDownloader sends every payload to the same
            // destination name whatever the channel index.
            Downloader = new SigGenDownloader(1);
        }

        public override void LoadFpga()
        {
            // host can not load Fx DRAM.
        }

        public override bool CheckBitAlignment()
        {
            // Success is returned without reading any register, so an alignment pass can never
            // fail on this component.
            return true;
        }

        protected override void WriteAlignmentPatterns()
        {
        }

        public override void EndAlignment()
        {
        }

        public override void SetTrainingMuxToTimeSkew()
        {
        }

        public override void ResetRxStateMachineForTraining()
        {
        }

        public override void EnableDataPath()
        {
        }

        public override void DisableDataPath()
        {
        }

        public override void Clear()
        {
        }

        public override void Arm()
        {
            if (IsAllocated)
                Downloader.Arm();
        }
    }
}
