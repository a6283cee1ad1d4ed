// Stand-in for the Lantavo server: turns a FaultException<LantavoServiceFaultDetail> into a SOAP
// 1.2 fault reply that the .NET client understands (Mono's own fault reply is not understood).
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using De.Lantavo.Common;

namespace De.Lantavo.StandIn
{
    public sealed class LantavoFaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            Console.Error.WriteLine("fault: " + error.GetBaseException());
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Mono hands in the exception of a service method wrapped in a TargetInvocationException.
            error = (error as System.Reflection.TargetInvocationException)?.InnerException ?? error;
            var detail = (error as FaultException<LantavoServiceFaultDetail>)?.Detail
                ?? new LantavoServiceFaultDetail { TypeFullName = error.GetType().FullName, Message = error.Message };
            var messageFault = MessageFault.CreateFault(new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope"),
                new FaultReason(detail.Message), detail, new DataContractSerializer(typeof(LantavoServiceFaultDetail)));
            var request = OperationContext.Current?.IncomingMessageHeaders;
            fault = Message.CreateMessage(version, messageFault, (request?.Action ?? "") + "LantavoServiceFaultDetailFault");
            if (request?.MessageId != null)
            {
                fault.Headers.RelatesTo = request.MessageId;
            }
        }
    }
}
