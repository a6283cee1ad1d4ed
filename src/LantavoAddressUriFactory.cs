using System;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Creates an Uri based on the transportation protocol type and the addressing.
    /// </summary>
    internal class LantavoAddressUriFactory : ILantavoAddressUriFactory
    {
        #region Members

        private const string ServiceVersion = "1.0.0.0";

        #endregion

        #region ILantavoAddressUriFactory members

        /// <summary>
        ///   Creates an address about <see cref="System.Uri" />
        /// </summary>
        /// <param name="setting"> The client connection setting. </param>
        /// <returns> An Uri with specific portions of information for a client connection, or null if none could be created. </returns>
        public Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            Uri addressUri = null;

            if (setting != null)
            {
                string uriFormat = null;

                // Offline mode takes precedence over the connection type and always uses the local
                // pipe. Host and port are then ignored.
                if (setting.WorkingOffline)
                {
                    uriFormat = "net.pipe://localhost/LantavoServiceOffline/{0}";
                }
                else
                {
                    switch (setting.ClientConnectionType)
                    {
                        case LantavoClientConnectionType.NetTcp:
                            if (setting.ServerHost.Contains(":"))
                                uriFormat = "net.tcp://[{1}]:{2}/LantavoServiceTcp/{0}";
                            else
                                uriFormat = "net.tcp://{1}:{2}/LantavoServiceTcp/{0}";
                            break;
                        case LantavoClientConnectionType.NamedPipe:
                            uriFormat = "net.pipe://localhost/LantavoServicePipes/{0}";
                            break;
                    }
                }

                // Any other connection type leaves the format null. The method then returns null
                // after tracing.
                if (uriFormat == null)
                {
                    LantavoTracer.TraceError("The client connection type {0} could not be handled (WorkingOffline={1}).", setting.ClientConnectionType, setting.WorkingOffline);
                }
                else
                {
                    // The placeholders are {0} for the service version, {1} for the host and {2}
                    // for the port. The pipe formats use only {0}.
                    var uriString = LantavoNewToolsPortable.InvariantGuardedFormat(uriFormat, ServiceVersion, setting.ServerHost, setting.ServerPort);
                    try
                    {
                        // A string that Uri rejects is traced, and null is returned instead of an
                        // exception.
                        addressUri = new Uri(uriString);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(ex, "URI-string: {0}", uriString);
                    }
                }
            }

            return addressUri;
        }
        #endregion
    }
}
