using System;

namespace Agilent.SS.Host.Compact
{
	/// <summary>
	/// Selects which arm stages run; the default constructor enables all four.
	/// </summary>
	public class ArmEventArgs : EventArgs
	{
		// this will trigger apps to arm
		public Boolean ArmHarness { get; private set; }
		// this will trigger firmware arm
		public Boolean ArmFirmware { get; private set; }
		// this will trigger all apps to apply application side modifiers
		// set this to false when arming because of UDD which is already applied so
		// DD will not be reset.
		public Boolean ApplyApplicationSetup { get; private set; }
		/// <summary>
		/// When false, ArmProcedure skips the parameter send before arming the hardware.
		/// </summary>
		public Boolean SendParameter { get; private set; }
		public Boolean ArmAll
		{
			get { return ArmHarness && ArmFirmware; }
		}

		public ArmEventArgs()
		{
			ArmFirmware = true;
			ArmHarness = true;
            ApplyApplicationSetup = true;
            SendParameter = true;
		}

        /// <summary>
        /// Leaves ApplyApplicationSetup and SendParameter at their default of true.
        /// </summary>
        public ArmEventArgs(Boolean armApps, Boolean armFirmware)
            : this()
        {
            ArmFirmware = armFirmware;
            ArmHarness = armApps;
		}

		public ArmEventArgs(Boolean armApps, Boolean armFirmware, Boolean applyAppSetup, Boolean sendParameter)
			: this(armApps, armFirmware)
		{
			ApplyApplicationSetup = applyAppSetup;
			SendParameter = sendParameter;
		}
	}
}
