using System;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the print sets sent to a printer; it reports job object progress, status and
    /// cost data back to the server.
    /// </summary>
    public interface ILantavoPrintSetController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackPrintServiceJob
    {
        /// <summary>
        /// Occurs when a print-set is received.
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveRequestEventArgs> PrintSetReceived;

        /// <summary>
        /// Occurs when a not usable job for print was send.
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveTestEventArgs> PrintSetReceiveTest;
        
        /// <summary>
        /// Occurs when a print-set interruption is requested.
        /// </summary>
        event EventHandler<LantavoPrintSetInterruptRequestEventArgs> PrintSetInterrupted;

        /// <summary>
        /// Updates the job object progress.
        /// </summary>
        /// <param name="progress">The progress.</param>
        void UpdateJobObjectProgress(long printObjectId, double progress);

        /// <summary>
        /// Updates the job object status.
        /// </summary>
        /// <param name="printObjectId">The print object identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="finishedAt">The finished at.</param>
        void UpdateJobObjectStatus(long printObjectId, LantavoProcessingStatuses status, DateTime? finishedAt);

        /// <summary>
        /// Starts the collecting of the communication with the server for updates of the job items.
        /// </summary>
        void StartCollectUpdateJobObjectStatus();

        /// <summary>
        /// Finishes the collecting of the communication with the server for updates of the job items.
        /// </summary>
        void FinishCollectUpdateJobObjectStatus();


        /// <summary>
        /// Updates the job object cost tracking data.
        /// </summary>
        /// <param name="printObjectId">The print object identifier.</param>
        /// <param name="costTrackingData">The cost tracking data.</param>
        void UpdateJobObjectCostTrackingData(long printObjectId, LantavoCostTrackingData costTrackingData);

        /// <summary>
        /// Registers the download manager.
        /// </summary>
        /// <param name="downloadManager">The download manager.</param>
        void RegisterDownloadManager(ILantavoDownloadAcceptor downloadManager);

        /// <summary>
        /// Notifies the server that the printer is idle
        /// </summary>
        /// <param name="printerId">the printer id</param>
        void NotifyPrinterIdle(long printerId);
    }
}
