namespace De.Lantavo.Client.Common.Controllers
{
    using System;

    using De.Lantavo.Common;
    using De.Lantavo.ScanService;

    /// <summary>
    ///   Implementation of <see cref="ILantavoScanService" /> client controller using an
    ///   internal service.
    /// </summary>
    public class LantavoScanControllerInternal : LantavoScanControllerBase
    {
        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="LantavoScanControllerInternal" /> class.
        /// </summary>
        /// <param name="scanPreviewUpdateManager"> Update manager for scan previews. </param>
        /// <param name="scannerController"> scanner controller that will be used during setting a scanner </param>
        /// <param name="scanService"> The scan service to be used (internal service). </param>
        public LantavoScanControllerInternal(ILantavoScanPreviewUpdateManager scanPreviewUpdateManager, ILantavoScannerController scannerController, ILantavoScanService scanService)
            : base(scanPreviewUpdateManager, scannerController)
        {
            if (scanService == null)
            {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => scanService));
            }

            this.ScanService = scanService;
            // The service runs in-process, so it counts as connected from the start, before any
            // call has been made.
            this.ScanServiceConnectionStatus = ConnectionStatus.Connected;

            // DoSetActiveScanner runs only after ScanService and the status are set, as in the
            // external controller.
            this.DoSetActiveScanner();
        }
        #endregion
    }
}
