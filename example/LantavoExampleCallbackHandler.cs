using System;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The client program's callback handler: forwards each server callback to the part that
    /// handles it. The parts are set once they are built, after the channel builder.
    /// </summary>
    public sealed class LantavoExampleCallbackHandler : ILantavoServiceCallback
    {
        public ILantavoServiceCallbackConnection Connection { get; set; }

        public ILantavoServiceCallbackChanges Changes { get; set; }

        public ILantavoServiceCallbackSetting Setting { get; set; }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            Connection?.ServiceCallbackInformAboutServerShutdown(reason);
        }

        public void ServiceInformChanges(LantavoChanges changes)
        {
            Changes?.ServiceInformChanges(changes);
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            Setting?.ServiceCallbackReportTestEmailResult(interactionId, smtpResult);
        }
    }
}
