/*
 * Declares a single call to account for a scanned job item.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoScanAccountingController
    {
        void DoScanAccounting(LantavoJobItem jobItem);
    }
}
