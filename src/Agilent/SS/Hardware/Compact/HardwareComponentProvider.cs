using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SS.Hardware.Component;

namespace Agilent.SS.Hardware.Compact
{
    /// <summary>
    /// Gives applications the hardware components of their channel; the DRAM of each allocated
    /// channel is a HermesDram.
    /// </summary>
    public class HardwareComponentProvider : ComponentProviderBase
    {
        public HardwareComponentProvider(HwResourceManagerBase resourceManager)
            : base(resourceManager)
        {
        }

        protected override FxDram CreateDram(Board board)
        {
            return new HermesDram(board);
        }
    }
}
