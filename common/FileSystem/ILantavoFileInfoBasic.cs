namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// The basic facts of a file that is transferred or detected.
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
    }
}
