using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Client-side WCF configuration for a NetTcp-Binding
    /// </summary>
    public class LantavoNetTcpConfigurator : LantavoConfiguratorBase, ILantavoBindingConfigurator<NetTcpBinding>
    {
        /// <summary>
        /// Creates the remote access binding.
        /// </summary>
        /// <returns>New WCF binding object</returns>
        public NetTcpBinding CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting)
        {
            // Returns a new binding on each call; the three steps set separate properties.
            var result = new NetTcpBinding();

            ConfigureSessionManagement(result);
            ConfigureGeneralSettings(result);
            ConfigureSecuritySettings(result, setting);

            return result;
        }

        /// <summary>
        /// Configures the security settings for the binding.
        /// </summary>
        /// <param name="binding">NetTcpBinding object to configure</param>
        /// <param name="setting">Client connection settings</param>
        private static void ConfigureSecuritySettings(NetTcpBinding binding, ILantavoClientConnectionSettingReadOnly setting)
        {
            // Transport security only when UseSecuredConnection is set. ClientCredentialType None
            // means the client sends no transport credentials. A null setting throws here.
            binding.Security.Mode = setting.UseSecuredConnection ? SecurityMode.Transport : SecurityMode.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
        }

        /// <summary>
        /// Configures some general settings for the binding.
        /// </summary>
        /// <param name="binding">NetTcpBinding object to configure</param>
        private void ConfigureGeneralSettings(NetTcpBinding binding)
        {
            //important change: it's crucial to configure the max sizes high enough to be
            //able to transmit big objects over the channel (especially DataDeviceList<LantavoFile>)
            binding.MaxReceivedMessageSize = MaxBufferSize;
            // In buffered transfer mode WCF requires MaxBufferSize to equal
            // MaxReceivedMessageSize; both take the same base value, Int32.MaxValue.
            binding.MaxBufferSize = MaxBufferSize;
            binding.MaxBufferPoolSize = MaxBufferSize;
            // MaxDepth 256 allows deeper XML nesting than the WCF default of 32. MaxBytesPerRead
            // keeps its default of 4096.
            binding.ReaderQuotas.MaxDepth = 256;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = 4096;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
        }

        /// <summary>
        /// Turns session management on and off.
        /// </summary>
        /// <param name="binding">the binding to configure</param>
        private void ConfigureSessionManagement(NetTcpBinding binding)
        {
            // TimeSpan.MaxValue from the base class, so an idle session is never dropped by the
            // receive timeout.
            binding.ReceiveTimeout = ReceiveTimeOut;
        }
    }
}
