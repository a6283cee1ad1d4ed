using System;
using System.ServiceModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The object behind the duplex channel: hands every server callback to the client's
    /// callback handler and traces what the handler throws.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public sealed class LantavoServiceCallbackListener : ILantavoServiceCallback
    {
        private readonly ILantavoServiceCallback _handler;

        public LantavoServiceCallbackListener(ILantavoServiceCallback handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            Forward(h => h.ServiceCallbackInformAboutServerShutdown(reason));
        }

        public void ServiceInformChanges(LantavoChanges changes)
        {
            Forward(h => h.ServiceInformChanges(changes));
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            Forward(h => h.ServiceCallbackReportTestEmailResult(interactionId, smtpResult));
        }

        private void Forward(Action<ILantavoServiceCallback> callback)
        {
            try
            {
                callback(_handler);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
