/*
 * Holds three settable flags, all false by default, telling whether the all, visible and active
 * list entries were updated.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    internal class LantavoListEntryControllerDispatcherHelperResult
    {
        public bool AllListEntriesUpdated { get; set; }
        public bool VisibleListEntriesUpdated { get; set; }

        public bool ActiveListEntriesUpdated { get; set; }
    }
}
