/*
 * Wraps a WCF client channel for one service contract and its callback contract. Calls go through
 * the Execute family, which take the operation as a delegate over the service interface. Each
 * variant comes with or without a return value, synchronous or Task-based, and with or without
 * NoCatch. Channel lifecycle events are observed through the Register callback methods, and
 * Dispose closes the channel.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Defines the public interface of a communication context for a given child service interface and callback interface contract.
    /// The context handles state, errors and communication channel creation and lifetime.
    /// Disposing the object will close and dispose the underlying communication channel.
    /// </summary>
    public interface ILantavoCommunicationContextBase<TServiceInterface, TServiceCallback> : INotifyPropertyChanged, IDisposable
    {
        LantavoServerType ServerType
        {
            get;
        }

        TServiceInterface CommunicationLayer
        {
            get;
        }

        IClientChannel CommunicationChannel
        {
            get;
        }

        /// <summary>
        /// With CallerMemberName, the compiler fills in callerName with the calling member's name
        /// when the caller leaves it out. methodName is optional only in the synchronous catching
        /// variants.
        /// </summary>
        void Execute(Action<TServiceInterface> method, string methodName = null, [CallerMemberName] string callerName = null);

        /// <summary>
        /// The NoCatch variants require methodName. Only the synchronous Execute overloads leave it
        /// optional.
        /// </summary>
        void ExecuteNoCatch(Action<TServiceInterface> method, string methodName, [CallerMemberName] string callerName = null);

        TReturnType Execute<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName = null, [CallerMemberName] string callerName = null);

        TReturnType ExecuteNoCatch<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName] string callerName = null);

        /// <summary>
        /// Every async variant also requires methodName.
        /// </summary>
        Task ExecuteAsync(Action<TServiceInterface> method, string methodName, [CallerMemberName] string callerName = null);

        Task ExecuteNoCatchAsync(Action<TServiceInterface> method, string methodName, [CallerMemberName] string callerName = null);

        Task<TReturnType> ExecuteAsync<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName] string callerName = null);

        Task<TReturnType> ExecuteNoCatchAsync<TReturnType>(Func<TServiceInterface, TReturnType> method, string methodName, [CallerMemberName] string callerName = null);

        bool UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(ILantavoClientConnectionSettingReadOnly setting, bool pretendUpdate);

        /// <summary>
        /// The callbacks take (object, EventArgs), matching the signature of the channel's Closing,
        /// Closed, Faulted and Opened events.
        /// </summary>
        void RegisterClosingCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterClosedCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterFaultedCallback(Action<object, EventArgs> callbackDelegate);

        void RegisterOpenedCallback(Action<object, EventArgs> callbackDelegate);

        void Cleanup();
    }
}
