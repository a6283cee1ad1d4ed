/*
 * Adds to the stamp preset list controller a call resolving an image subpath name.
 */
using System.ComponentModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoStampPresetController: ILantavoListEntryController<LantavoStampPreset>, INotifyPropertyChanged
    {
        string ResolveImagePath(string imageSubpathName);
    }
}
