/*
 * Builds and wires, in one constructor, the whole set of client-side controllers for a single
 * server and exposes them as properties. Order matters: the dispatcher helper is initialised
 * first, the callback handler exists before the channel builder that takes it, and each callback
 * property is filled only once its controller exists. Most controllers share one communication
 * context, changes manager, connection controller and providers, and many take earlier controllers
 * as arguments, which fixes the order of the remaining steps. After log-on WaitForControllersAsync
 * waits for their first reads, CreateScanController picks an in-process or external scan service,
 * and Dispose logs off before it tears down the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Controllers.ListEntriesAdministration;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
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
            // Runs before any controller is constructed, so every later part finds the helper
            // already initialised.
            LantavoDispatcherHelper.Initialize(new LantavoMimicDispatcherWrapper());
            // At each log-on every controller reads the server with a blocking call on a pool
            // thread; with too few threads they wait for the pool to grow.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            CallbackHandler = new LantavoExampleCallbackHandler();
            // Only NetTcpBinding gets a configurator registered here, which matches the
            // constructor's default connection type of NetTcp.
            var locator = new LantavoDefaultBindingConfiguratorLocator();
            locator.Register<NetTcpBinding, LantavoNetTcpConfigurator>();
            // The standard factory builds the binding and the example factory wraps its result, so
            // the session-size change applies to whatever binding the standard factory returns,
            // and a null result stays null.
            ChannelBuilder = new LantavoStandardChannelBuilder(CallbackHandler, new LantavoExampleBindingFactory(new LantavoStandardBindingFactory(locator)));
            CommunicationContext = new LantavoStandardCommunicationContext(null, ChannelBuilder);
            ChangesManager = new LantavoChangesManager();
            // DisplayName joins host and port with a colon; host "localhost" and port 8000 give
            // "localhost:8000". ServerPort gets the same port cast to an unsigned value.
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
            // Most later controllers take this connection controller as an argument, so it has to
            // exist before them.
            ConnectionController = new LantavoConnectionController<LantavoExampleClientSetting>(CommunicationContext, ClientSettingController, null, ChangesManager);
            // Each callback property is set as soon as its target exists; the file and job
            // properties are set at the end, after FileTransferController and JobItemsController
            // are built.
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
            // context is only a shorter name for CommunicationContext; both refer to the same
            // object.
            var context = CommunicationContext;
            // The image controller is kept in a local because it serves the "image" preset kind
            // and is also passed to FileTransferController below.
            var images = new LantavoImagePresetController(context, ChangesManager, ConnectionController);
            var folding = new LantavoFoldingPresetController(context, ChangesManager, ConnectionController, Providers);
            var hpgl = new LantavoHpglPresetController(context, ChangesManager, ConnectionController, Providers);
            var printQuality = new LantavoPrintQualityPresetController(context, ChangesManager, ConnectionController, Providers);
            var ps = new LantavoPsPresetController(context, ChangesManager, ConnectionController, Providers);
            var scalingPlacement = new LantavoScalingPlacementPresetController(context, ChangesManager, ConnectionController, Providers);
            var scanQuality = new LantavoScanQualityPresetController(context, ChangesManager, ConnectionController, Providers);
            var stamp = new LantavoStampPresetController(context, ChangesManager, ConnectionController, Providers);
            // stampProvider is held separately because the stamp kind's describe function uses it
            // to resolve each preset's image path.
            var stampProvider = new LantavoStampPresetProvider(stamp, UserAccountingController, Providers);
            var fileFormatOutput = new LantavoFileFormatOutputPresetController(context, ChangesManager, ConnectionController, Providers);
            // Each entry pairs a controller with an optional provider, a factory that makes a new
            // preset from a name, and a describe function. For "stamp" the name "logo" gives
            // ImageSubpathName "logo.png", the hpgl, ps and similar factories ignore the name, and
            // "file-format-output" passes a null provider and describes a preset with no Setting
            // as null.
            PresetKinds = new Dictionary<string, ILantavoExamplePresetKind>
            {
                ["color-profile"] = new LantavoExamplePresetKind<LantavoColorProfile>(new LantavoColorProfileController(context, ChangesManager, ConnectionController)),
                ["email-print"] = new LantavoExamplePresetKind<LantavoEmailPrintPreset>(new LantavoEmailPrintPresetController(context, ChangesManager, ConnectionController)),
                ["hot-folder"] = new LantavoExamplePresetKind<LantavoHotFolderPreset>(new LantavoHotFolderPresetController(context, ChangesManager, ConnectionController)),
                ["image"] = new LantavoExamplePresetKind<LantavoImageEntry>(images),
                ["font"] = new LantavoExamplePresetKind<LantavoFontEntry>(new LantavoFontPresetController(context, ChangesManager, ConnectionController, Providers), describe: x => x.FontSource.ToString()),
                ["folding"] = new LantavoExamplePresetKind<LantavoFoldingPreset>(folding, new LantavoFoldingPresetProvider(folding, UserAccountingController, Providers)),
                ["hpgl"] = new LantavoExamplePresetKind<LantavoHpglPreset>(hpgl, new LantavoHpglPresetProvider(hpgl, UserAccountingController, Providers),
                    name => new LantavoHpglPreset { Setting = new LantavoHpglSetting() }),
                ["print-quality"] = new LantavoExamplePresetKind<LantavoPrintQualityPreset>(printQuality, new LantavoPrintQualityPresetProvider(printQuality, UserAccountingController, Providers),
                    name => new LantavoPrintQualityPreset { Setting = new LantavoPrintQualitySetting() }),
                ["ps"] = new LantavoExamplePresetKind<LantavoPsPreset>(ps, new LantavoPsPresetProvider(ps, UserAccountingController, Providers),
                    name => new LantavoPsPreset { Setting = new LantavoPsSetting() }),
                ["scaling-placement"] = new LantavoExamplePresetKind<LantavoScalingPlacementPreset>(scalingPlacement, new LantavoScalingPlacementPresetProvider(scalingPlacement, UserAccountingController, Providers),
                    name => new LantavoScalingPlacementPreset { Setting = new LantavoScalingPlacementSetting { ScalingSetting = new LantavoScalingSetting(), PlacementSetting = new LantavoPlacementSetting() } }),
                ["scan-quality"] = new LantavoExamplePresetKind<LantavoScanQualityPreset>(scanQuality, new LantavoScanQualityPresetProvider(scanQuality, UserAccountingController)),
                ["stamp"] = new LantavoExamplePresetKind<LantavoStampPreset>(stamp, stampProvider,
                    name => new LantavoStampPreset { ImageSubpathName = name + ".png" }, x => "image " + stampProvider.ResolveImagePath(x.ImageSubpathName)),
                ["file-format-output"] = new LantavoExamplePresetKind<LantavoFileFormatOutputPreset>(fileFormatOutput, null,
                    name => new LantavoFileFormatOutputPreset { Setting = fileFormatOutput.CreateDefaultSetting() }, x => x.Setting?.ImageDataOutputFormat.ToString())
            };
            FileSystemFactory = new LantavoFileSystemFactory();
            MailboxController = new LantavoMailboxController(context, ChangesManager, ConnectionController, FileSystemFactory);
            // MailboxController and the image controller from above must already exist, since both
            // are passed in here.
            FileTransferController = new LantavoFileTransferController(context, ConnectionController, null, null, FileSystemFactory, MailboxController, null, null, images);
            // Takes SettingController, so it is built after it.
            ScannerController = new LantavoScannerController(context, ChangesManager, ConnectionController, SettingController);
            ScanAccountingController = new LantavoScanAccountingController(context, ChangesManager, ConnectionController);
            // One preview manager is shared by every scan controller that CreateScanController
            // builds.
            PreviewManager = new LantavoExamplePreviewManager();
            JobQueuesController = new LantavoJobQueuesController(context, ChangesManager, ConnectionController, MediaInfoController, TargetController, Providers);
            // Built last because it takes the setting, target, file transfer, user accounting,
            // media info and scan accounting controllers.
            JobItemsController = new LantavoJobItemsController(context, ChangesManager, ConnectionController, SettingController, TargetController, FileTransferController,
                UserAccountingController, MediaInfoController, FileSystemFactory, null, null, ScanAccountingController, false, Providers);
            // The same JobItemsController serves both job management and file detail callbacks.
            CallbackHandler.JobManagement = JobItemsController;
            CallbackHandler.FileDetail = JobItemsController;
            CallbackHandler.FileTransfer = FileTransferController;
            CallbackHandler.Mailbox = MailboxController;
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
        /// The presets of each kind, by the kind's name in the example's commands.
        /// </summary>
        public Dictionary<string, ILantavoExamplePresetKind> PresetKinds { get; }

        public LantavoFileSystemFactory FileSystemFactory { get; }

        public LantavoMailboxController MailboxController { get; }

        public LantavoFileTransferController FileTransferController { get; }

        public LantavoScannerController ScannerController { get; }

        public LantavoScanAccountingController ScanAccountingController { get; }

        public LantavoExamplePreviewManager PreviewManager { get; }

        public LantavoJobQueuesController JobQueuesController { get; }

        public LantavoJobItemsController JobItemsController { get; }

        /// <summary>
        /// A scan controller with the scan service in this process (the scanner stand-in, writing
        /// into outputFolder), or reaching the scan service at its address on this machine.
        /// </summary>
        public LantavoScanControllerBase CreateScanController(bool external, string outputFolder)
        {
            // Each call builds a new controller and a new service. The in-process service writes
            // into outputFolder and reports the fixed strings "FW 1.0-internal" and "SN-internal".
            return external
                ? new LantavoScanControllerExternal(PreviewManager, ScannerController, new LantavoExampleServiceHelper())
                : new LantavoScanControllerInternal(PreviewManager, ScannerController, new De.Lantavo.StandIn.LantavoScanServiceStandIn(outputFolder, "FW 1.0-internal", "SN-internal"));
        }

        /// <summary>
        /// Waits until every controller has read the server's data after the log-on. The media tag
        /// controller reads nothing itself (its two lists refresh on their own), so it is not waited for.
        /// </summary>
        public Task WaitForControllersAsync()
        {
            // Lists twelve named controllers plus the controller of each preset kind.
            // PageSizeController itself is not listed, but its three helper controllers are, cast
            // to LantavoController. FileTransferController and ScanAccountingController are not
            // waited for.
            var controllers = new LantavoController[] { SettingController, UserAccountingController, TargetController, PrinterInfoController, MediaInfoController,
                (LantavoController)PageSizeController.PageSizeHelperController, (LantavoController)PageSizeController.PageSizeGroupHelperController, (LantavoController)PageSizeController.PageSizeMainGroupController, MailboxController, ScannerController, JobQueuesController, JobItemsController }
                .Concat(PresetKinds.Values.Select(x => x.Controller));
            // Finishes when all finalization tasks are done or after 30000 ms, whichever comes
            // first. It does not throw if a finalization task faults, and because the returned
            // task is not unwrapped, the caller cannot tell a timeout from completion.
            return Task.WhenAny(Task.WhenAll(controllers.Select(x => x.ConnectionFinalizationTask)), Task.Delay(30000));
        }

        /// <summary>
        /// Waits until the condition holds, for at most the given seconds.
        /// </summary>
        public static async Task<bool> WaitForAsync(Func<bool> condition, int seconds = 10)
        {
            // The deadline is fixed once. The condition is checked before the deadline, so a
            // condition that already holds returns true even with seconds set to 0.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // Returns false only when a check finds the condition false after the deadline, so
                // a slow condition can run somewhat past it.
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                // Polls every 50 ms, so the default of 10 seconds allows about 200 checks.
                await Task.Delay(50);
            }
            return true;
        }

        public void Dispose()
        {
            // LogOff is called only while logged on.
            if (ConnectionController.IsLoggedOn)
            {
                ConnectionController.LogOff();
            }
            // Disposed after log-off.
            ConnectionController.Dispose();
            // Abort ends the channel at once without the closing exchange and, unlike Close, does
            // not throw on a faulted channel; the null check covers a context that has no channel.
            CommunicationContext.CommunicationChannel?.Abort();
        }
    }
}
