using System;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Printer;
using System.Collections.ObjectModel;
using De.Lantavo.Client.Common.View;
using De.Lantavo.Client.Common.ViewModel;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the output targets: the host printer, its guest printers and the installed
    /// printers and print services.
    /// </summary>
    public interface ILantavoTargetController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the host printer of the target controller.
        /// </summary>
        /// <value>
        /// The host printer.
        /// </value>
        LantavoInstalledPrinter HostPrinter
        {
            get;
        }

        /// <summary>
        /// Gets the guest printers of the host printer.
        /// </summary>
        /// <value>
        /// The guest printers of the host printer.
        /// </value>
        ObservableCollection<LantavoInstalledPrinter> GuestPrinters
        {
            get;
        }

        /// <summary>
        /// Gets all targets which are known by the target controller.
        /// </summary>
        /// <value>
        /// All known targets.
        /// </value>
        ObservableCollection<ILantavoTarget> Targets
        {
            get;
        }

        /// <summary>
        /// All printers installed as targets, which AddTarget, DeleteTarget and UpdateTarget
        /// change.
        /// </summary>
        ObservableCollection<LantavoInstalledPrinter> InstalledPrinters
        {
            get;
        }

        /// <summary>
        /// Print services known to the target controller.
        /// </summary>
        ObservableCollection<LantavoPrintServiceInfo> PrintServices
        {
            get;
        }

        LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> RollSizesWrapper
        {
            get;
        }

        string MediaIdAsString
        {
            get;
            set;
        }

        /// <summary>
        /// Event which is raised as soon as the printers have been changed.
        /// </summary>
        event EventHandler<EventArgs> TargetsChanged;

        /// <summary>
        /// A more fortified, enhanced variant of the TargetsChanged event, which will also handle changes to the 
        /// targets list collection, so handlers do not have to be bound and unbound on each target change event.
        /// </summary>
        event EventHandler<EventArgs> TargetsCollectionChanged;

        /// <summary>
        /// Adds the given installed printer as a target; TargetsChanged is raised afterwards.
        /// </summary>
        void AddTarget(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Removes the target for the given installed printer.
        /// </summary>
        void DeleteTarget(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Updates the target for the given installed printer with its current values.
        /// </summary>
        void UpdateTarget(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Executes a Host-Printer action via OpenAPI
        /// </summary>
        void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter);

        /// <summary>
        /// Resets a host-printer counter value via OpenAPI
        /// </summary>
        void ResetHostPrinterCounter(LantavoHostPrinterCounterReset option);
    }
}
