// Stand-in for the Lantavo server: one instance per client session; all sessions share the
// in-memory state of the static members. Each area of the service is one part of this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Exceptions;

namespace De.Lantavo.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed partial class LantavoServiceStandIn : ILantavoService
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Guid, LantavoServiceStandIn> Sessions = new Dictionary<Guid, LantavoServiceStandIn>();

        private Guid? _clientId;
        private ILantavoServiceCallback _callback;

        public IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType)
        {
            lock (Sync)
            {
                if (Sessions.ContainsKey(clientId))
                {
                    throw new FaultException<LantavoServiceFaultDetail>(
                        new LantavoServiceFaultDetail { TypeFullName = typeof(LantavoConcurrentLogOnException).FullName, Message = "The client " + clientId + " is logged on already." },
                        "concurrent log-on");
                }
                _clientId = clientId;
                _callback = OperationContext.Current.GetCallbackChannel<ILantavoServiceCallback>();
                Sessions[clientId] = this;
                OperationContext.Current.Channel.Closed += (s, e) => EndSession();
                OperationContext.Current.Channel.Faulted += (s, e) => EndSession();
            }
            InformChanges(LantavoChanges.UpdateView);
            return new List<LantavoClaim>
            {
                new LantavoClaim(LantavoClaim.VersionClaimType, typeof(ILantavoService).Assembly.GetName().Version.ToString())
            };
        }

        public void ServiceLogOff()
        {
            EndSession();
        }

        public string[] ServiceGetStatus()
        {
            lock (Sync)
            {
                return new[] { "Running,", Sessions.Count + " client(s) logged on." };
            }
        }

        private void EndSession()
        {
            bool ended;
            lock (Sync)
            {
                ended = _clientId.HasValue && Sessions.Remove(_clientId.Value);
                _clientId = null;
            }
            if (ended)
            {
                InformChanges(LantavoChanges.UpdateView);
            }
        }

        /// <summary>
        /// Calls back every logged-on client with the changes, off the calling thread.
        /// </summary>
        internal static void InformChanges(LantavoChanges changes)
        {
            Broadcast(c => c.ServiceInformChanges(changes));
        }

        internal static void InformShutdown(LantavoShutdownReason reason)
        {
            Broadcast(c => c.ServiceCallbackInformAboutServerShutdown(reason)).Wait(TimeSpan.FromSeconds(5));
        }

        private static Task Broadcast(Action<ILantavoServiceCallback> call)
        {
            List<ILantavoServiceCallback> callbacks;
            lock (Sync)
            {
                callbacks = Sessions.Values.Select(s => s._callback).ToList();
            }
            return Task.WhenAll(callbacks.Select(c => Task.Run(() =>
            {
                try
                {
                    call(c);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("callback failed: " + ex.Message);
                }
            })));
        }
    }
}
