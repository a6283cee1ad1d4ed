using System;

namespace De.Lantavo.Client.Common.Helpers
{
    /// <summary>
    /// Starts and stops services by name, waiting at most the given time. A false result means the
    /// service did not reach the requested state within that time.
    /// </summary>
    public interface ILantavoServiceHelper
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="timeOut">The time out.</param>
        /// <returns><c>true</c> if the service has been started, <c>false</c> otherwise.</returns>
        bool StartService(string serviceName, TimeSpan timeOut);

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="timeOut">The time out.</param>
        /// <returns><c>true</c> if the service has been stopped, <c>false</c> otherwise.</returns>
        bool StopService(string serviceName, TimeSpan timeOut);
    }
}
