using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Manages logon, logoff and reconnection for one connection setting, and receives service
    /// callbacks.
    /// </summary>
    public interface ILantavoConnectionController : ILantavoController, ILantavoServiceCallbackConnection, System.ComponentModel.INotifyPropertyChanged
    {
        ILantavoClientConnectionSettingReadOnly ConnectionSetting
        {
            get;
        }

        /// <summary>
        /// true if this controller is logged on to its database, false if not.
        /// </summary>
        bool IsLoggedOn
        {
            get;
        }

        /// <summary>
        /// Status text format plus its arguments, formatted later by the consumer.
        /// </summary>
        Tuple<string, object[]> ServerStatusTextTuple
        {
            get;
        }

        LantavoProgramVersionInfo ProgramVersion
        {
            get;
        }

        /// <summary>
        /// Event called when the LogOn triggered from outside was successfully executed.
        /// </summary>
        event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;

        /// <summary>
        /// Event called when the LogOn triggered from outside failed to execute successfully.
        /// </summary>
        event EventHandler<EventArgs> LogOnFailed;

        /// <summary>
        /// Event called when the LogOff triggered from outside was successfully executed.
        /// </summary>
        event EventHandler<EventArgs> LogOffSuccessful;

        /// <summary>
        /// Event called when the LogOff triggered from outside failed to execute successfully.
        /// </summary>
        event EventHandler<EventArgs> LogOffFailed;

        /// <summary>
        /// Event called when the connection was faulted due to communication reasons.
        /// </summary>
        event EventHandler<EventArgs> ConnectionFaulted;

        /// <summary>
        /// Event called when a server shutdown is pending.
        /// </summary>
        event EventHandler<EventArgs> ServerShutdownPending;

        /// <summary>
        /// Counts initialization work in progress; each increment needs a matching decrement.
        /// </summary>
        void IncrementInitializationCounter();

        void DecrementInitializationCounter();

        bool HasConnectionSettings();

        /// <summary>
        /// Non-blocking logon and logoff. The outcome is reported through the LogOn and LogOff
        /// events.
        /// </summary>
        void BeginLogOn();
        void BeginLogOff();

        /// <summary>
        /// Blocking method call to login to remote service
        /// </summary>
        IEnumerable<LantavoClaim> LogOn();

        /// <summary>
        /// Blocking method call to logoff from the remote service
        /// </summary>
        void LogOff();

        /// <summary>
        /// Register preview proxy to be logged off during logoff execution
        /// </summary>
        /// <param name="callbackPreviewLogOff">Preview log off method</param>
        void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff);

        /// <summary>
        /// Starts repeated reconnect attempts, bounded by the maximum set in the client setting
        /// controller.
        /// </summary>
        void StartReconnectTimer();
    }
}
