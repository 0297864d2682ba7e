/*
 * Supplies the compact host's board list to the base resource manager. The simulation flag comes
 * from the parsed command line. In real mode, boards come from the Hg2Driver singleton; simulated
 * and abstract modes return fixed arrays. Each Fx board is wrapped in a HermesFx component.
 */
using Agilent.SS.Hardware;
using Agilent.SS.Hardware.Component.Compact;
using Agilent.SS.Hardware.Component;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SignalSolution.Platform.Tracing;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SignalSolution.Platform.DeviceDrivers.PCIDriver;

namespace Agilent.SS.Host.Compact
{
    public class HwResourceManager : HwResourceManagerBase
    {
        public HwResourceManager() : base(CapeTownCommandLineArgs.IsSimulationMode)
        {
        }

        protected override void StartupDrivers()
        {
            // Initialisation and the board scan happen only when the driver is not yet
            // initialised, so a repeated StartupDrivers call keeps the existing PCIBoards.
            if (!Hg2Driver.Instance().Initialized)
            {
                Hg2Driver.Instance().Initialize();
                UpdateBoardList();
            }
        }

        protected override void CloseDrivers()
        {
            // The driver is disposed only if it was initialised, which makes a second CloseDrivers
            // call harmless.
            if (Hg2Driver.Instance().Initialized)
            {
                Hg2Driver.Instance().Dispose();
            }
        }

        protected override Board[] GetAbstractBoards()
        {
            // Two fixed entries, clock and I/O, both on the Abstract bus and with no driver
            // object.
            return new Board[2]
            {
                    new Board(0, true, "Clock", 0, HWBoardType.KTS3x2_ClockMasterBoard, PCBusType.Abstract, null, 0, 1),
                    new Board(0, true, "I/O", 0, HWBoardType.HermesT90008_IOBoard, PCBusType.Abstract, null, 0, 1)
            };
        }

        protected override Board[] GetSimulatedBoards()
        {
            // One Hermes board on the KT57 bus plus the clock and I/O entries, all without a
            // driver object. The second constructor argument is false here, while real boards pass
            // true.
            return new Board[3]
            {
                    new Board(0, false, string.Format("PCI{0}: Hermis", 0), 0, HWBoardType.KT56_HermesBoard, PCBusType.KT57, null, 0, 1),
                    new Board(0, false, "Clock", 1, HWBoardType.KTS3x2_ClockMasterBoard, PCBusType.Abstract, null, 0, 1),
                    new Board(0, false, "I/O", 2, HWBoardType.HermesT90008_IOBoard, PCBusType.Abstract, null, 0, 1)
            };
        }

        protected override FxComponentBase CreateFxComponent(Board board)
        {
            return new HermesFx(board);
        }

        private void UpdateBoardList()
        {
            Hg2Driver drv = Hg2Driver.Instance();
            int cnt = 0;
            bool addBoard = true;

            if (drv.Initialized)
            {
                // A null DeviceList counts as zero devices, which leaves PCIBoards as an empty
                // array rather than null.
                cnt = drv.DeviceList != null ? drv.DeviceList.Count : 0;
                PCIBoards = new Board[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    if (addBoard)
                    {
                        // One Board per driver index, bound to drv.GetDriver(i); two devices give
                        // "PCI0:Hermes" and "PCI1:Hermes".
                        PCIBoards[i] = new Board(i, true, string.Format("PCI{0}:Hermes", i.ToString()), 0, HWBoardType.KT56_HermesBoard, PCBusType.KT57, drv.GetDriver(i), 0, 1);
                    }
                }
            }
        }
    }
}
