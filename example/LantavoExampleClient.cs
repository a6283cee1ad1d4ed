using System;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Wires the library's parts the way a client program does, for one server.
    /// </summary>
    public sealed partial class LantavoExampleClient : IDisposable
    {
        public LantavoExampleClient(string host, int port, Guid clientId, LantavoClientConnectionType connectionType = LantavoClientConnectionType.NetTcp)
        {
            LantavoDispatcherHelper.Initialize(new LantavoMimicDispatcherWrapper());
            CallbackHandler = new LantavoExampleCallbackHandler();
            var locator = new LantavoDefaultBindingConfiguratorLocator();
            locator.Register<NetTcpBinding, LantavoNetTcpConfigurator>();
            ChannelBuilder = new LantavoStandardChannelBuilder(CallbackHandler, new LantavoStandardBindingFactory(locator));
            CommunicationContext = new LantavoStandardCommunicationContext(null, ChannelBuilder);
            ChangesManager = new LantavoChangesManager();
            ClientSetting = new LantavoExampleClientSetting(new LantavoClientConnectionSetting
            {
                DisplayName = host + ":" + port,
                ClientId = clientId,
                ClientType = LantavoClientTypes.Windows,
                ClientConnectionType = connectionType,
                ServerHost = host,
                ServerPort = (uint)port
            });
            ClientSettingController = new LantavoExampleClientSettingController(CommunicationContext, ClientSetting);
            ConnectionController = new LantavoConnectionController<LantavoExampleClientSetting>(CommunicationContext, ClientSettingController, null, ChangesManager);
            CallbackHandler.Connection = ConnectionController;
            CallbackHandler.Changes = ChangesManager;
        }

        public LantavoExampleCallbackHandler CallbackHandler { get; }

        public LantavoStandardChannelBuilder ChannelBuilder { get; }

        public LantavoStandardCommunicationContext CommunicationContext { get; }

        public LantavoChangesManager ChangesManager { get; }

        public LantavoExampleClientSetting ClientSetting { get; }

        public LantavoExampleClientSettingController ClientSettingController { get; }

        public LantavoConnectionController<LantavoExampleClientSetting> ConnectionController { get; }

        /// <summary>
        /// Waits until the condition holds, for at most the given seconds.
        /// </summary>
        public static async Task<bool> WaitForAsync(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                await Task.Delay(50);
            }
            return true;
        }

        public void Dispose()
        {
            if (ConnectionController.IsLoggedOn)
            {
                ConnectionController.LogOff();
            }
            ConnectionController.Dispose();
        }
    }
}
