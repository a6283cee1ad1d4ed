using System;
using System.ServiceModel;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Client-side WCF configurator base and general configuration keys
    /// </summary>
    public abstract class LantavoConfiguratorBase
    {
        /// <summary>
        /// max buffer/message size for localization and binding
        /// </summary>
        protected readonly int MaxBufferSize = Int32.MaxValue;

        /// <summary>
        /// receive timeout for bindings
        /// </summary>
        protected readonly TimeSpan ReceiveTimeOut = TimeSpan.MaxValue;

        /// <summary>
        /// alternative inactivity timeout for bindings (WCF-specific)
        /// </summary>
        protected readonly TimeSpan TwoMinuteInactivityTimeOut = TimeSpan.FromMinutes(2);
    }
}
