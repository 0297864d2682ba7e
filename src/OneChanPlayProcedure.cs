/*
 * Play procedure for the one-channel host that keeps the base play behaviour and leaves only an
 * empty TaskEnd hook.
 */
using Agilent.SS.Api;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
    public class OneChanPlayProcedure : PlayProcedure
    {
        internal OneChanPlayProcedure(HardwareControllerBase hwController, InstrumentController instController)
            : base(hwController, instController)
        {
        }

        protected override void TaskEnd()
        {
            // call after the Play was asynchronously ended
        }
    }
}
