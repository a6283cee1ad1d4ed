using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides an interface for all of the Clients' Configuration fields.
    /// </summary>
    public interface ILantavoClientSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// The setting currently used to connect. Changing it raises
        /// ActiveConnectionSettingChanged.
        /// </summary>
        ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting
        {
            get;
        }

        /// <summary>
        /// A list with available connection settings.
        /// </summary>
        ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings
        {
            get;
        }

        /// <summary>
        /// Gets a value that indicates whether the client has been configured to work standalone.
        /// </summary>
        bool WorkingStandalone
        {
            get;
        }

        /// <summary>
        /// Raised when SetActiveConnectionSetting switches the active connection setting.
        /// </summary>
        event System.EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;

        /// <summary>
        /// Event raised when one of the config settings were changed.
        /// </summary>
        event System.EventHandler<System.EventArgs> ClientSettingChanged;

        /// <summary>
        /// Determines whether the client setting contains a connection setting under the given <paramref name="settingDisplayName"/>
        /// </summary>
        /// <param name="settingDisplayName">Display name of the setting to look for</param>
        bool ContainsConnectionSetting(string settingDisplayName);

        /// <summary>
        /// Connection settings are addressed by display name, so display names act as keys.
        /// </summary>
        ILantavoClientConnectionSettingReadOnly GetConnectionSetting(string settingDisplayName);

        /// <summary>
        /// Returns false when the rename cannot be done, for example when the old name is not
        /// found.
        /// </summary>
        bool RenameConnectionSetting(string settingDisplayName, string newDisplayName);

        /// <summary>
        /// Matches the setting to update by the display name of newValues.
        /// </summary>
        bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues);

        /// <summary>
        /// Matches by the given name, so the display name itself can change through newValues.
        /// </summary>
        bool UpdateConnectionSetting(string settingDisplayName, ILantavoClientConnectionSettingReadOnly newValues);

        bool RemoveConnectionSetting(string settingDisplayName);

        /// <summary>
        /// Selects the active setting by display name, the same key used by the other lookups.
        /// </summary>
        void SetActiveConnectionSetting(string settingDisplayName);

        /// <summary>
        /// Creates a setting whose display name begins with the given prefix.
        /// </summary>
        LantavoClientConnectionSetting CreateNewConnectionSetting(string displayNamePrefix);

        /// <summary>
        /// Sets whether a specified connection setting is working offline.
        /// </summary>
        /// <param name="settingDisplayName">Name of the setting to modify.</param>
        /// <param name="workingOffline">Value indicating whether the connection is working offline.</param>
        /// <returns>true on success, otherwise false</returns>
        bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline);

        /// <summary>
        /// Sets whether the client should be configured to work standalone.
        /// </summary>
        /// <param name="workingStandalone">Value indicating whether the client should be working standalone.</param>
        void SetWorkingStandalone(bool workingStandalone);
    }
}
