using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The service contract of the Lantavo server. Each area of the service is one part of
    /// this interface.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILantavoServiceCallback), SessionMode = SessionMode.Required)]
    public partial interface ILantavoService
    {
        /// <summary>
        /// Logs the client on; the result holds the version claim. A client id that is logged on
        /// already gets a fault whose detail names LantavoConcurrentLogOnException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LantavoServiceFaultDetail))]
        IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType);

        [OperationContract]
        void ServiceLogOff();

        [OperationContract]
        string[] ServiceGetStatus();
    }

    /// <summary>
    /// All callbacks the server makes to a client. WCF reads a callback contract's operations
    /// from the interface itself only, so each callback of a part is declared here again.
    /// </summary>
    public partial interface ILantavoServiceCallback : ILantavoServiceCallbackConnection, ILantavoServiceCallbackChanges
    {
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);

        [OperationContract(IsOneWay = true)]
        new void ServiceInformChanges(LantavoChanges changes);
    }

    /// <summary>
    /// The callbacks of the connection part.
    /// </summary>
    public interface ILantavoServiceCallbackConnection
    {
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);
    }

    /// <summary>
    /// The callback that names the parts of the server state that changed.
    /// </summary>
    public interface ILantavoServiceCallbackChanges
    {
        void ServiceInformChanges(LantavoChanges changes);
    }
}
