/*
 * Builds WCF duplex channels to the service from a connection setting, combining an address from
 * an internal address factory with a binding from the injected binding factory. Each successful
 * build creates a fresh DuplexChannelFactory whose callback instance wraps the injected callback
 * handler in a listener. That factory becomes the current one and supplies the returned channel.
 * Only the most recent factory is kept, and Dispose releases that one.
 */
using De.Lantavo.Common;
using System;
using System.Resources;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoStandardChannelBuilder : ILantavoChannelBuilder, ILantavoChannelBuilder<ILantavoService, ILantavoServiceCallback>, IDisposable
    {
        private readonly ILantavoServiceCallback _serviceCallbackHandler;
        private readonly ILantavoAddressUriFactory _addressFactory;
        private readonly ILantavoBindingFactory _bindingFactory;

        /// <summary>
        /// Replaced on every successful build; the previous factory's state is only traced before
        /// its reference is overwritten.
        /// </summary>
        private DuplexChannelFactory<ILantavoService> _channelFactory;
        private bool _disposed;

        public LantavoStandardChannelBuilder(ILantavoServiceCallback serviceCallbackHandler, ILantavoBindingFactory bindingFactory)
        {
            if (serviceCallbackHandler == null)
            {
                throw new ArgumentNullException("serviceCallbackHandler");
            }
            if (bindingFactory == null)
            {
                throw new ArgumentNullException("bindingFactory");
            }
            _serviceCallbackHandler = serviceCallbackHandler;
            _addressFactory = new LantavoAddressUriFactory();
            _bindingFactory = bindingFactory;
            _channelFactory = null;
        }

        /// <summary>
        /// Returns null when the setting is null or when either factory yields null for it, so
        /// callers must treat null as meaning no channel could be built.
        /// </summary>
        public ILantavoService BuildChannelWithSetting(ILantavoClientConnectionSettingReadOnly setting)
        {
            ILantavoService communicationLayer = null;

            if (setting != null)
            {
                var channelAddress = _addressFactory.CreateAddressFor(setting);
                var channelBinding = _bindingFactory.CreateBindingFor(setting);
                if (channelAddress != null && channelBinding != null)
                {
                    var endpointAddress = new EndpointAddress(channelAddress);
                    // A new listener and instance context are made for each build, so each factory
                    // gets its own callback object around the same handler.
                    var instanceContext = new InstanceContext(new LantavoServiceCallbackListener(_serviceCallbackHandler));
					// The null-conditional yields null when no factory exists yet, and the first
					// case matches that silently. A factory still Created, Opening or Opened is
					// traced as a warning, and any other state, such as Closed or Faulted, only as
					// information.
					switch (_channelFactory?.State)
                    {
                        case null:
                            break;
                        case CommunicationState.Opening:
                            LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is still opening.");
                            break;
                        case CommunicationState.Opened:
                            LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is still open.");
                            break;
                        case CommunicationState.Created:
                            LantavoTracer.TraceWarning("We are about to create a new channel factory, although the old one is just created.");
                            break;
                        default:
                            LantavoTracer.TraceInfo("We are about to create a new channel factory, while the old one is {0}.", _channelFactory.State);
                            break;
                    }
                    _channelFactory = new DuplexChannelFactory<ILantavoService>(instanceContext, channelBinding, endpointAddress);
                    // Peer-or-chain validation is applied only when a secured connection is
                    // requested and the type is also the local-machine secured TCP variant; every
                    // other combination keeps the new factory's default certificate validation.
                    if (setting.UseSecuredConnection && setting.ClientConnectionType == LantavoClientConnectionType.NetTcpLocalMachineSecured)
                    {
                        // The local machine's service certificate is accepted from the trusted people store or through a trusted chain.
                        _channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
                    }
                    communicationLayer = _channelFactory.CreateChannel();
                    // The cast only feeds the trace output. A session channel logs its session id
                    // when a session exists and otherwise just its state; a channel of any other
                    // kind logs only the address.
                    var requestChannel = communicationLayer as IRequestSessionChannel;
                    if (requestChannel != null)
                    {
                        if (requestChannel.Session != null)
                        {
                            LantavoTracer.TraceInfo("Created channel to address {0}, id: {1}, state: {2}.", endpointAddress, requestChannel.Session.Id, requestChannel.State);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Created channel to address {0}, state: {1}.", endpointAddress, requestChannel.State);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Created channel to address {0}", endpointAddress);
                    }
                }
            }

            return communicationLayer;
        }

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing; the factory is disposed through
        /// IDisposable and the field is then cleared.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _channelFactory != null)
                {
                    ((IDisposable)_channelFactory).Dispose();
                    _channelFactory = null;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
