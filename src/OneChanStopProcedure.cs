/*
 * Stop procedure that skips work when not playing, stores application state in TaskEnd, and offers
 * TurnOffQuietly.
 */
using Agilent.SS.Api;

namespace Agilent.SS.Host.Compact
{
	public class OneChanStopProcedure : StopHelper
	{
		internal OneChanStopProcedure(HardwareControllerBase hwController, InstrumentController instController) : base(hwController, instController)
		{
		}

		protected override void DoTask(params object[] taskArgs)
		{
            // already stopped
            if (!InstController.IsPlaying)
            {
                return;
            }
			
			base.DoTask(taskArgs);
		}

		protected override void TaskEnd()
		{
			InstrumentController inst = InstController as InstrumentController;
			// Storing is skipped when the controller is not an InstrumentController.
			inst?.StoreApplicationState();
		}

		internal void TurnOffQuietly()
		{
            // this function does not generate events
			ProcessProcedure(false);
		}
	}
}
