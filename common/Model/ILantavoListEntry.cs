namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// An entry of one of the server's lists (presets, users, roles, ...).
    /// </summary>
    public interface ILantavoListEntry
    {
    }
}
