using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Wires the library's parts the way a client program does, for one server.
    /// </summary>
    public sealed class LantavoExampleClient : IDisposable
    {
        public LantavoExampleClient(string host, int port, Guid clientId, LantavoClientConnectionType connectionType = LantavoClientConnectionType.NetTcp)
        {
            LantavoDispatcherHelper.Initialize(new LantavoMimicDispatcherWrapper());
            CallbackHandler = new LantavoExampleCallbackHandler();
            var locator = new LantavoDefaultBindingConfiguratorLocator();
            locator.Register<NetTcpBinding, LantavoNetTcpConfigurator>();
            ChannelBuilder = new LantavoStandardChannelBuilder(CallbackHandler, new LantavoExampleBindingFactory(new LantavoStandardBindingFactory(locator)));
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
            Providers = new LantavoProviders();
            SettingController = new LantavoSettingController(CommunicationContext, ChangesManager, ConnectionController, Providers);
            CallbackHandler.Setting = SettingController;
            UserAccountingController = new LantavoUserAccountingController(CommunicationContext, ChangesManager, ConnectionController, SettingController, Providers);
            TargetController = new LantavoTargetController(CommunicationContext, ChangesManager, ConnectionController, Providers);
            PrinterInfoController = new LantavoPrinterInfoController(CommunicationContext, ChangesManager, ConnectionController);
            MediaInfoController = new LantavoMediaInfoController(CommunicationContext, ChangesManager, ConnectionController, TargetController, new LantavoMediaInfoSubsetCache(), Providers);
            MediaTagController = new LantavoMediaTagController(CommunicationContext, ChangesManager, ConnectionController, PrinterInfoController, Providers);
            PageSizeController = new LantavoPageSizeController(CommunicationContext, ChangesManager, ConnectionController, Providers);
        }

        public LantavoExampleCallbackHandler CallbackHandler { get; }

        public LantavoStandardChannelBuilder ChannelBuilder { get; }

        public LantavoStandardCommunicationContext CommunicationContext { get; }

        public LantavoChangesManager ChangesManager { get; }

        public LantavoExampleClientSetting ClientSetting { get; }

        public LantavoExampleClientSettingController ClientSettingController { get; }

        public LantavoConnectionController<LantavoExampleClientSetting> ConnectionController { get; }

        public LantavoProviders Providers { get; }

        public LantavoSettingController SettingController { get; }

        public LantavoUserAccountingController UserAccountingController { get; }

        public LantavoTargetController TargetController { get; }

        public LantavoPrinterInfoController PrinterInfoController { get; }

        public LantavoMediaInfoController MediaInfoController { get; }

        public LantavoMediaTagController MediaTagController { get; }

        public LantavoPageSizeController PageSizeController { get; }

        /// <summary>
        /// Waits until every controller has read the server's data after the log-on. The media tag
        /// controller reads nothing itself (its two lists refresh on their own), so it is not waited for.
        /// </summary>
        public Task WaitForControllersAsync()
        {
            var controllers = new LantavoController[] { SettingController, UserAccountingController, TargetController, PrinterInfoController, MediaInfoController,
                (LantavoController)PageSizeController.PageSizeHelperController, (LantavoController)PageSizeController.PageSizeGroupHelperController, (LantavoController)PageSizeController.PageSizeMainGroupController };
            return Task.WhenAny(Task.WhenAll(controllers.Select(x => x.ConnectionFinalizationTask)), Task.Delay(30000));
        }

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
            CommunicationContext.CommunicationChannel?.Abort();
        }
    }
}
