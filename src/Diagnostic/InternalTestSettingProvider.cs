/*
 * Setting provider for the diagnostic settings. On startup it takes the MessagePublisher service
 * as its publisher, which stays null if that service is absent or is not a MessagePublisherBase.
 */
using Agilent.SS.Api;
using Agilent.SS.Framework;
using Agilent.SS.Host.Compact;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SS.Host.Compact.Diagnostic
{
    public class InternalTestSettingProvider : SettingProviderBase
    {
        #region Construction
        public InternalTestSettingProvider()
        {
        }

        protected override void OnStartup()
        {
            MessagePublisher = ServiceProvider.GetService<MessagePublisher>() as MessagePublisherBase;
        }

        #endregion
    }
}
