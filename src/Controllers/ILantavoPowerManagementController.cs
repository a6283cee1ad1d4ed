using System.ComponentModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// Interface for a controller which is responsible for power management
    /// </summary>
    public interface ILantavoPowerManagementController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackPowerManagement
    {
        /// <summary>
        /// Gets the current state of the printer.
        /// </summary>
        LantavoPrinterPowerState PrinterPowerState
        {
            // Changed by the power management callbacks from the server.
            get;
        }

        /// <summary>
        /// Reseting the current ActivityTimer (if available).
        /// </summary>
        void PowerSaveTimerReset();
    }
}
