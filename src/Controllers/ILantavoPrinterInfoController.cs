/*
 * Exposes available printer infos as an observable collection, on top of the inherited controller,
 * download-acceptor and property-change contracts.
 */
using De.Lantavo.Printer;
using De.Lantavo.Common.FileSystem;
using System.ComponentModel;
using De.Lantavo.Common.Model;
using System.Collections.ObjectModel;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoPrinterInfoController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        ObservableCollection<LantavoPrinterInfo> AvailablePrinterInfos
        {
            get;
        }
    }
}
