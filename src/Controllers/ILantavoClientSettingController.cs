using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Interface for Controllers responsible for managing the various Client Configuration Settings fields.
    /// </summary>
    public interface ILantavoClientSettingController<out TSetting> : ILantavoController
        where TSetting : ILantavoClientSetting
    {
        /// <summary>
        /// Covariant, so a controller of a derived setting type can be used as one of a base
        /// setting type.
        /// </summary>
        TSetting ClientSetting
        {
            get;
        }

        bool IsClientSettingBackedUp
        {
            get;
        }

        bool IsConnectionSettingSuccessfullyUpdatedInConnectionController
        {
            get;
        }

        /// <summary>
        /// Number of reconnect attempts after which the client switches to working offline.
        /// </summary>
        long MaximumReconnectIterationNumberBeforeWorkingOffline
        {
            get;
        }

        ILantavoClientConnectionSettingReadOnly ConnectionSettingForWorkingOffline
        {
            get;
        }

        /// <summary>
        /// Saves the current setting; IsClientSettingBackedUp reports whether this was done.
        /// </summary>
        void BackupClientSetting();

        /// <summary>
        /// This method sets the active connection setting by display name if the active connection setting was successfully updated in the connection controller.
        /// </summary>
        bool SetActiveConnectionSettingIfSuccessfullyUpdatedInConnectionController(string settingDisplayName);

        /// <summary>
        /// Updates the connection setting for the case where the client is working offline.
        /// </summary>
        /// <param name="connectionSetting">The connection setting to update.</param>
        /// <returns>true on success, else false</returns>
        bool UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);
    }
}
