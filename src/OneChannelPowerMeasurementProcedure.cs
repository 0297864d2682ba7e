using Agilent.SS.Api;

namespace Agilent.SS.Host.Compact
{
    /// <summary>
    /// Power measurement step that records app playback state before and restores it after, and
    /// skips the measurement when not playing.
    /// </summary>
    public class OneChannelPowerMeasurementProcedure : PowerMeasurementHelper
    {
        public OneChannelPowerMeasurementProcedure(HardwareController hwController, InstrumentController instController)
            : base(hwController, instController)
        {
        }

        protected override void TaskBegin(params object[] taskArgs)
        {
            // store which waveform applications are sending samples
            InstrumentController inst = InstController as InstrumentController;
            if (inst != null)
            {
                // Stored before the measurement so playback can be restored afterwards.
                inst.StoreApplicationState();
            }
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
            if (inst != null)
            {
                inst.RestoreApplicationState();
            }
        }
    }
}
