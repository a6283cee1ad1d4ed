/*
 * Holds an observable list of the printer infos that the server reports. The list is filled by a
 * worker that a task execution helper runs; that helper is handed to FinalizeConstructor, which
 * decides when it runs. Each run reads the infos and then replaces the list's contents on the
 * dispatcher.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Holds the printer models the server knows; they are read at each log-on.
    /// </summary>
    public class LantavoPrinterInfoController : LantavoController, ILantavoPrinterInfoController
    {
        private readonly LantavoTaskExecutionHelper _executorUpdatePrinterInfos;

        public LantavoPrinterInfoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            // The helper serializes the runs of the worker, so two updates of the list never
            // overlap.
            _executorUpdatePrinterInfos = new LantavoTaskExecutionHelper("PrinterInfoController-UpdatePrinterInfos")
                .SetWorker(UpdatePrinterInfosViaExecutionHelperAsync);
            FinalizeConstructor(null, null, _executorUpdatePrinterInfos);
        }

        public ObservableCollection<LantavoPrinterInfo> AvailablePrinterInfos { get; } = new ObservableCollection<LantavoPrinterInfo>();

        private async Task UpdatePrinterInfosViaExecutionHelperAsync()
        {
            // When the client is not logged on, or the service returns null, an empty array is
            // used, so the run empties the list.
            var printerInfos =
                (ConnectionController.IsLoggedOn
                    ? CommunicationContext.Execute(service => service.ServiceGetPrinterInfos(), "service.ServiceGetPrinterInfos()")
                    : null) ?? new LantavoPrinterInfo[0];

            // The list is cleared and refilled on the dispatcher; awaiting this means a run ends
            // only after the list has been updated.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                AvailablePrinterInfos.Clear();
                foreach (var printerInfo in printerInfos)
                {
                    AvailablePrinterInfos.Add(printerInfo);
                }
            });
        }
    }
}
