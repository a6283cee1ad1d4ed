/*
 * Enumerates the actions reported when job infos or job items change; only items can be replaced.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public enum LantavoJobInfoChangedAction {
        Add,
        Remove
    };

    public enum LantavoJobItemChangedAction
    {
        Add,
        Remove,
        Replace
    };
}
