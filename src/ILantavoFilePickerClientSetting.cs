namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides an interface for reconfiguring the file picker settings of a client.
    /// </summary>
    public interface ILantavoFilePickerClientSetting : ILantavoClientSetting
    {
        /// <summary>
        /// Chooses whether one or several files can be picked at a time.
        /// </summary>
        LantavoFileSelectionMode FileSelectionMode
        {
            get;
            set;
        }

        LantavoFileImportMode FileImportMode
        {
            get;
            set;
        }
    }
}
