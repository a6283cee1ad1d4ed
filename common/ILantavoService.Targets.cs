/*
 * Declares the target and printer operations of the service contract, all request-reply. An
 * installed printer is added as a whole object, and the server returns a long id of the type that
 * ServiceDeleteTarget takes. An update sends the whole object again.
 */
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Targets, print services and the printer models.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoInstalledPrinter> ServiceGetInstalledPrinters();

        /// <summary>
        /// Returns the id the server gave the printer.
        /// </summary>
        [OperationContract]
        long ServiceAddInstalledPrinter(LantavoInstalledPrinter installedPrinter);

        [OperationContract]
        void ServiceDeleteTarget(long targetId);

        [OperationContract]
        void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// additionalParameter is an int passed along with the chosen function.
        /// </summary>
        [OperationContract]
        void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function, int additionalParameter);

        [OperationContract]
        void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset option);

        /// <summary>
        /// Print services and printer models are only read as lists; this part has no call that
        /// writes them.
        /// </summary>
        [OperationContract]
        IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos();

        [OperationContract]
        IEnumerable<LantavoPrinterInfo> ServiceGetPrinterInfos();
    }
}
