using System;
using Agilent.Cdf.Api;
using Agilent.SS.Api;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Host.Compact.Parameters;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
	/// <summary>
	/// Arm step for one channel: optionally arms applications, sends parameters, then arms the
	/// hardware.
	/// </summary>
	public class OneChanArmProcedure : ArmProcedure
    {
        internal OneChanArmProcedure(HardwareControllerBase hwController, InstrumentController instController)
            : base(hwController, instController)
        {
        }

        protected override void DoTask(params object[] taskArgs)
        {
            // Check to see if we need to bypass arming application software
            ArmEventArgs args = (taskArgs == null || taskArgs.Length == 0) ? null : (taskArgs[0] as ArmEventArgs);
            // With no ArmEventArgs, both application setup and the parameter send default to on.
            var armApplications = args == null || args.ApplyApplicationSetup;
            Boolean sendParameter = args == null || args.SendParameter;

            // first arm applications
            if (armApplications && AppManager != null)
            {
                AppManager.ProcessProcedure(ProcedureId);
            }

            InstrumentController ic = InstController as InstrumentController;
            if (ic == null)
                return;

            // Send parameter stage
            ArmadaParameterTransferService ps = ic.ParameterTransferService as ArmadaParameterTransferService;
            if (ps == null)
                return;

            // get selected app
            String appId = ic.LoadedConfiguration.GetWaveformApplication(0);
            ApplicationBase app = AppManager.GetApplication(appId);
            if (app == null)
                app = AppManager.GetApplicationByScpiName(appId);
            if (app == null)
                app = AppManager.GetApplicationByName(appId);
            // If no loaded app can be resolved, the hardware is not armed at all; armed
            // applications are still told that the arm ended.
            if (app == null)
            {
                if (armApplications && AppManager != null)
                    AppManager.ParentProcedureEnded(ProcedureType.Arm, ProcedureResultEnum.OK);
                return;
            }

            // this needs to be called for parameter change events to be called
            if (sendParameter)
            {
                ps.Send();
            }

            ProcedureResultEnum result = ProcedureResultEnum.OK;
            try
            {
                if (HardwareController != null)
                {
                    HardwareController.ProcessProcedure(ProcedureId, taskArgs);
                }
            }
            catch
            {
                result = ProcedureResultEnum.Error;
                throw;
            }
            finally
            {
                // ParentProcedureEnded is reported only when applications were armed, pairing it
                // with the ProcessProcedure call above.
                if (armApplications && AppManager != null)
                {
                    AppManager.ParentProcedureEnded(ProcedureType.Arm, result);
                }
            }
        }
	}
}
