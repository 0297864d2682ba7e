/*
 * Supplies the compact host's hardware controller. All behavior comes from HardwareControllerBase;
 * the only choice made here is the compact HardwareAccess instance passed to the base constructor.
 */
using System.ComponentModel.Composition;

using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SignalSolution.Platform.DeviceDrivers.PCIDriver;

using Agilent.SS.Framework;
using Agilent.SS.Host;
using Agilent.SS.Application;
using Agilent.SS.Hardware;

using Api = Agilent.SS.Api;

namespace Agilent.SS.Host.Compact
{
    public class HardwareController : HardwareControllerBase
    {
        /// <summary>
        /// Class construction.
        /// </summary>
        public HardwareController()
            : base(new Agilent.SS.Hardware.Compact.HardwareAccess())
        {
        }
    }
}
