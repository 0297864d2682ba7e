/*
 * Checks hardware start-up in simulation. With /simulation the controller finds exactly one
 * HermesFx board, and configuring a one-channel baseband generator sets the board's FX registers
 * and selects HermesDram as the FX DRAM component. Arming and then stopping switch the two reset
 * registers back and forth. The second test shows that without simulation the PCI driver still
 * initializes but reports no FX devices. Both tests set the static command-line options before
 * creating anything.
 */
using System.Linq;
using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SS.Api;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Hardware;
using Agilent.SS.Hardware.Compact;
using Agilent.SS.Hardware.Component;
using Agilent.SS.Hardware.Component.Compact;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class HardwareTests
    {
        [Fact]
        public void SimulatedFxBoardIsTrainedRoutedAndItsDataPathSwitched()
        {
            CapeTownCommandLineArgs.ProcessArgs(new[] { "/simulation" });
            HardwareController controller = new HardwareController();
            controller.Startup();
            HardwareAccess access = (HardwareAccess)controller.HardwareAccess;
            // Single throws unless there is exactly one FX device, and IsType fails unless that
            // device is a HermesFx.
            Board board = Assert.IsType<HermesFx>(access.HardwareResourceManager.GetFxDevices().Single()).TheBoard;

            ConfigurationSettings configuration = ConfigurationBuilder.CreateConfiguration(SystemConfigType.OneChanBbGen, "test", 1, 1);
            configuration.SetWaveformApplication(0, "app", BBGType.ARB);
            // Maps the application "app" to every resource the configuration lists for it.
            configuration.AddResourceMappings(new ResourceMapping("app", configuration.GetResources("app")));
            controller.ProcessProcedure(ProcedureType.Configure, configuration);

            Assert.IsType<HermesDram>(access.ComponentProvider.GetComponent<FxDram>(0));
            // Registers are read from the simulated board by name; a field inside a register is
            // named after a dot.
            Assert.Equal(0UL, board["FX_TRAIN_PAT[31:0]"]);
            Assert.Equal(1UL, board["FX_USE_BITSLIP"]);
            Assert.Equal(0UL, board["FX_TO_BB1_SEL.FX_TO_BB1_TRAIN"]);
            Assert.Equal(3UL, board["FX_DRQ_SX1_SEL"]);
            Assert.Equal(2UL, board["FX_TO_BB1_SEL.FX_TO_BB1_SUM_SIZE"]);

            controller.ProcessProcedure(ProcedureType.Arm, new ArmEventArgs(true, false));
            // Arm writes 3 to reset control and clears the sync reset; Stop below sets both back
            // to 1.
            Assert.Equal(3UL, board["FX_RESET_CNTRL"]);
            Assert.Equal(0UL, board["FX_SYNC_RESET"]);
            controller.ProcessProcedure(ProcedureType.Stop, false);
            Assert.Equal(1UL, board["FX_RESET_CNTRL"]);
            Assert.Equal(1UL, board["FX_SYNC_RESET"]);
        }

        [Fact]
        public void WithoutSimulationThePciDriverHasNoBoards()
        {
            CapeTownCommandLineArgs.ProcessArgs(new string[0]);
            HwResourceManager manager = new HwResourceManager();
            manager.Startup();
            Assert.Empty(manager.GetFxDevices());
            // The driver singleton reports itself initialized even though it found no boards.
            Assert.True(Agilent.SignalSolution.Platform.DeviceDrivers.PCIDriver.Hg2Driver.Instance().Initialized);
        }
    }
}
