/*
 * Keeps the client's connection settings in memory as an observable list keyed by display name,
 * and tracks the active one by its name rather than by reference. Every lookup goes through
 * GetConnectionSetting, so renaming or updating the active entry must also move the stored active
 * name. Renames, updates, activation and the standalone flag raise ClientSettingChanged and a
 * PropertyChanged for ActiveConnectionSetting through Changed. Changes to the active entry also
 * raise ActiveConnectionSettingChanged, telling listeners whether a new logon is needed. The
 * controller hands activation requests to the store and reports success by comparing the active
 * name afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The client program's setting store, kept in memory: connection settings by display name and
    /// the active one.
    /// </summary>
    public sealed class LantavoExampleClientSetting : ILantavoClientSetting
    {
        /// <summary>
        /// The backing list. Only this class adds or removes entries, and callers see it through
        /// the read-only wrapper in ConnectionSettings, which reflects each change.
        /// </summary>
        private readonly ObservableCollection<ILantavoClientConnectionSettingReadOnly> _settings = new ObservableCollection<ILantavoClientConnectionSettingReadOnly>();
        /// <summary>
        /// Names the active entry. It is resolved by a name search on each read, so it must follow
        /// every rename.
        /// </summary>
        private string _activeDisplayName;

        public LantavoExampleClientSetting(LantavoClientConnectionSetting active)
        {
            // The wrapper is built once over the backing list, so its collection-changed events
            // follow each Add and Remove on _settings.
            ConnectionSettings = new ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly>(_settings);
            _settings.Add(active);
            // The given setting becomes the first entry and the active one. A null argument throws
            // here, when DisplayName is read.
            _activeDisplayName = active.DisplayName;
        }

        /// <summary>
        /// Looked up anew on each read. It is null when no entry bears the active name, for example
        /// after the active entry was removed, since removal leaves _activeDisplayName as it is.
        /// </summary>
        public ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting => GetConnectionSetting(_activeDisplayName);

        public ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings { get; }

        public bool WorkingStandalone { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;

        public event EventHandler<EventArgs> ClientSettingChanged;

        public bool ContainsConnectionSetting(string settingDisplayName) => GetConnectionSetting(settingDisplayName) != null;

        public ILantavoClientConnectionSettingReadOnly GetConnectionSetting(string settingDisplayName)
        {
            // Names compare by ordinal string equality. If two entries share a name, the first in
            // list order wins.
            return _settings.FirstOrDefault(x => x.DisplayName == settingDisplayName);
        }

        public bool RenameConnectionSetting(string settingDisplayName, string newDisplayName)
        {
            // Only entries of the concrete LantavoClientConnectionSetting type can be changed. Any
            // other implementation gives null here, and the rename returns false.
            var setting = GetConnectionSetting(settingDisplayName) as LantavoClientConnectionSetting;
            // Refuses any name already in use, including the entry's own current name, so names
            // stay unique.
            if (setting == null || ContainsConnectionSetting(newDisplayName))
            {
                return false;
            }
            setting.DisplayName = newDisplayName;
            // The active entry is tracked by name, so the stored name must follow the rename, or
            // ActiveConnectionSetting would resolve to null.
            if (_activeDisplayName == settingDisplayName)
            {
                _activeDisplayName = newDisplayName;
            }
            Changed();
            return true;
        }

        public bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues)
        {
            // Uses the new values' own display name to find the entry to update.
            return UpdateConnectionSetting(newValues.DisplayName, newValues);
        }

        public bool UpdateConnectionSetting(string settingDisplayName, ILantavoClientConnectionSettingReadOnly newValues)
        {
            var setting = GetConnectionSetting(settingDisplayName) as LantavoClientConnectionSetting;
            if (setting == null)
            {
                return false;
            }
            // Compared before UpdateFrom overwrites the entry. If the connection values differ,
            // listeners of ActiveConnectionSettingChanged are told a new logon is needed.
            var logonRequired = !LantavoClientConnectionSetting.ConnectionValueEquals(setting, newValues);
            setting.UpdateFrom(newValues);
            if (_activeDisplayName == settingDisplayName)
            {
                // The active name is re-read from the entry after UpdateFrom, so it stays in step
                // with whatever name the entry now has.
                _activeDisplayName = setting.DisplayName;
                ActiveConnectionSettingChanged?.Invoke(this, new ActiveConnectionSettingChangedEventArgs(logonRequired));
            }
            Changed();
            return true;
        }

        public bool RemoveConnectionSetting(string settingDisplayName)
        {
            var setting = GetConnectionSetting(settingDisplayName);
            // Returns false both for an unknown name and when Remove finds nothing. No events are
            // raised here, and the active name is left unchanged.
            return setting != null && _settings.Remove(setting);
        }

        public void SetActiveConnectionSetting(string settingDisplayName)
        {
            // Does nothing for the name already active or for an unknown name, so no events are
            // raised in those cases.
            if (_activeDisplayName != settingDisplayName && ContainsConnectionSetting(settingDisplayName))
            {
                _activeDisplayName = settingDisplayName;
                // Switching always reports that a new logon is needed, whereas an update asks for
                // one only when the connection values differ.
                ActiveConnectionSettingChanged?.Invoke(this, new ActiveConnectionSettingChangedEventArgs(true));
                Changed();
            }
        }

        public LantavoClientConnectionSetting CreateNewConnectionSetting(string displayNamePrefix)
        {
            var number = 1;
            // Takes the first free number counting from 1. With prefix "Server" and entries
            // Server1 and Server2 present, the new entry is Server3.
            while (ContainsConnectionSetting(displayNamePrefix + number))
            {
                number++;
            }
            // Each new entry gets a fresh client id.
            var setting = new LantavoClientConnectionSetting { DisplayName = displayNamePrefix + number, ClientId = Guid.NewGuid() };
            _settings.Add(setting);
            return setting;
        }

        public bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline)
        {
            var setting = GetConnectionSetting(settingDisplayName);
            if (setting == null)
            {
                return false;
            }
            // Goes through UpdateConnectionSetting with a copy built from the entry with
            // WorkingOffline set. The logon check and the active-entry event therefore apply as
            // for any other update.
            return UpdateConnectionSetting(settingDisplayName, new LantavoClientConnectionSetting(setting) { WorkingOffline = workingOffline });
        }

        public void SetWorkingStandalone(bool workingStandalone)
        {
            WorkingStandalone = workingStandalone;
            Changed();
        }

        private void Changed()
        {
            // Both events go out on each call. PropertyChanged always names
            // ActiveConnectionSetting, whatever actually changed.
            ClientSettingChanged?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveConnectionSetting)));
        }
    }

    /// <summary>
    /// The client program's controller of its setting store. It keeps no backup file and never
    /// switches to working offline.
    /// </summary>
    public sealed class LantavoExampleClientSettingController : LantavoController, ILantavoClientSettingController<LantavoExampleClientSetting>
    {
        public LantavoExampleClientSettingController(ILantavoCommunicationContext communicationContext, LantavoExampleClientSetting clientSetting)
            : base(communicationContext)
        {
            ClientSetting = clientSetting;
            FinalizeConstructor(null, null);
        }

        public LantavoExampleClientSetting ClientSetting { get; }

        public bool IsClientSettingBackedUp { get; private set; }

        public bool IsConnectionSettingSuccessfullyUpdatedInConnectionController => true;

        public long MaximumReconnectIterationNumberBeforeWorkingOffline => -1;

        public ILantavoClientConnectionSettingReadOnly ConnectionSettingForWorkingOffline => null;

        public void BackupClientSetting()
        {
            // Only sets the flag. Nothing is written anywhere.
            IsClientSettingBackedUp = true;
        }

        public bool SetActiveConnectionSettingIfSuccessfullyUpdatedInConnectionController(string settingDisplayName)
        {
            // Delegates to the store, which ignores unknown names, then checks the outcome. It
            // returns true whenever the name is now active, including when it was already active.
            ClientSetting.SetActiveConnectionSetting(settingDisplayName);
            return ClientSetting.ActiveConnectionSetting?.DisplayName == settingDisplayName;
        }

        public bool UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting)
        {
            return false;
        }
    }
}
