using System.Collections.Generic;
using Agilent.SS.Api;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
    class LicenseHelper
    {
        /// <summary>
        /// Licensing order: a -D24 or -D option enables every application. Then the enable-only
        /// expressions are checked, and then the per-model options only for BB applications. Any
        /// null dependency returns false.
        /// </summary>
        internal static bool IsApplicationLicensed(ApplicationBase application)
        {
            ILicenseManager _licenseManager = ServiceProvider.GetService<ILicenseManager>();
            if (_licenseManager == null)
                return false;

            // -D24 and -D overrides any license option restrictions
            if (_licenseManager.IsOptionValid("N7699A-D24") ||
                _licenseManager.IsOptionValid("N7699A-D"))
            {
                return true;
            }

            if (application == null)
                return false;
            // note: we no longer check ApplicationInfo.EnableOnlyLicenseOption

            ApplicationInfo info = application.ApplicationInfo; 
            if (info == null)
                return false;

            ApplicationLicenseInfo licInfo = application.ApplicationLicenseInfo;            
            if (licInfo == null)
                return false;

            bool paidForEnableOnly = _licenseManager.IsValid(licInfo.EnableOnlyLicenseExpression,
                                                            licInfo.SubscriptionBasedLicenseExpression);
            if (paidForEnableOnly == true)
            {
                return true; // User has paid for enable only
            }

            // is this a BB series app?
            bool isBBapp = info.Model.Length >= 6 && info.Model[5] == 'B';

            if (isBBapp)
            {
                int licCount = licInfo.LicenseCount;

                //always enable if license count is 0x7FFFFFFF - this is a test application which does not need any hardware license
                if (licCount == int.MaxValue)
                    return true;
                if (licCount == 0)
                    return false; //license count of 0, means we never enable it. this is unusal, but was previously used for postponed opt releases, since removed from firmware.
                List<string> models = new List<string>();
                if ((application.ApplicationInfo.ScpiMnemonic == "TAPP"))
                {
                    return true;
                }

                models.Add(info.Model);
                foreach (string s in application.ApplicationInfo.LegacyModels)
                {
                    models.Add(s);
                }
                foreach (string model in models)
                {
                    // This is a regular-expression option check. The model plus "-3" followed by
                    // any two characters, or "-TRL", enables the app; legacy model names are
                    // checked too.
                    if (_licenseManager.IsOptionValid("^" + model + "-3..$"))
                    {
                        return true;
                    }

                    if (_licenseManager.IsOptionValid("^" + model + "-TRL$"))
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }
    }
}
