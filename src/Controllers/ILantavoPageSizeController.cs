/*
 * Groups three list-entry controllers for page size data, so callers reach sizes, size groups and
 * main groups through one object, each with its own filtered collections and update events.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// PseudoController for page size entries.
    /// </summary>
    public interface ILantavoPageSizeController
    {
        ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController
        {
            get;
        }

        ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController
        {
            get;
        }

        ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController
        {
            get;
        }
    }
}
