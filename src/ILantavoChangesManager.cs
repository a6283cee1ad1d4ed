using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Runs the execution helpers registered for the changes the server reports through
    /// ServiceInformChanges.
    /// </summary>
    public interface ILantavoChangesManager : ILantavoChangesManagerBase<LantavoChanges>, ILantavoServiceCallbackChanges
    {
    }
}
