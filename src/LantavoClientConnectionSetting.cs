using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Represents the settings that are needed for a connection between the client applications and the LantavoService.
    /// </summary>
    [DataContract]
    public sealed class LantavoClientConnectionSetting : ILantavoClientConnectionSettingReadOnly, INotifyPropertyChanged, ILantavoUpdateFrom<ILantavoClientConnectionSettingReadOnly>, ILantavoUpdateFrom<LantavoClientConnectionSetting>
    {
        #region Members

        /// <summary>
        /// The default display name.
        /// </summary>
        public const string DefaultDisplayName = "Localhost";

        /// <summary>
        /// The default display name for standalone systems.
        /// </summary>
        public const string DefaultStandaloneDisplayName = "<Standalone: scan-only>";

        /// <summary>
        /// Marks that there's no Server port
        /// </summary>
        public const UInt32 NoServerPort = 0;

        /// <summary>
        /// The DisplayName member string
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        /// <summary>
        /// The ClientId member string
        /// </summary>
        public const string ClientIdPropertyName = "ClientId";

        /// <summary>
        /// The ClientType member string
        /// </summary>
        public const string ClientTypePropertyName = "ClientType";

        /// <summary>
        /// The Client ConnectionType member string
        /// </summary>
        public const string ClientConnectionTypePropertyName = "ClientConnectionType";

        /// <summary>
        /// The ServerHost member string
        /// </summary>
        public const string ServerHostPropertyName = "ServerHost";

        /// <summary>
        /// The ServerPort member string
        /// </summary>
        public const string ServerPortPropertyName = "ServerPort";

        /// <summary>
        /// The ServerMacAddress member string
        /// </summary>
        public const string ServerMacAddressPropertyName = "ServerMacAddress";

        /// <summary>
        /// The UseSecuredConnection member string
        /// </summary>
        public const string UseSecuredConnectionPropertyName = "UseSecuredConnection";

        /// <summary>
        /// The LocalFileTransmissionMode member string
        /// </summary>
        public const string LocalFileTransmissionModePropertyName = "LocalFileTransmissionMode";

        /// <summary>
        /// The TemplateSettings member string
        /// </summary>
        public const string TemplateSettingsPropertyName = "TemplateSettings";

        /// <summary>
        /// The WorkingOffline member string
        /// </summary>
        public const string WorkingOfflinePropertyName = "WorkingOffline";

        /// <summary>
        /// Every setter below compares with the current value first and raises PropertyChanged only
        /// on a real change. Reassigning an equal value stays silent.
        /// </summary>
        private string _displayName;
        private Guid _clientId;
        private LantavoClientTypes _clientType;
        private LantavoClientConnectionType _clientConnectionType;
        private string _serverHost;
        private UInt32 _serverPort;
        private byte[] _serverMacAddress;
        private bool _useSecuredConnection;
        private LantavoLocalFileTransmissionMode _localFileTransmissionMode;
        private ObservableCollection<LantavoClientTemplateSetting> _templateSettings;
        private bool _workingOffline;

        #endregion


        #region ILantavoClientConnectionSetting Members

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [DataMember]
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged(DisplayNamePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        [DataMember]
        public Guid ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                if (_clientId != value)
                {
                    _clientId = value;
                    OnPropertyChanged(ClientIdPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the client.
        /// </summary>
        [DataMember]
        public LantavoClientTypes ClientType
        {
            get
            {
                return _clientType;
            }

            set
            {
                if (_clientType != value)
                {
                    _clientType = value;
                    OnPropertyChanged(ClientTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the connection to the service.
        /// </summary>
        [DataMember]
        public LantavoClientConnectionType ClientConnectionType
        {
            get
            {
                return _clientConnectionType;
            }

            set
            {
                if (_clientConnectionType != value)
                {
                    _clientConnectionType = value;
                    OnPropertyChanged(ClientConnectionTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the IP address of the service.
        /// </summary>
        [DataMember]
        public string ServerHost
        {
            get
            {
                return _serverHost;
            }

            set
            {
                if (_serverHost != value)
                {
                    _serverHost = value;
                    OnPropertyChanged(ServerHostPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the port of the service.
        /// </summary>
        [DataMember]
        public UInt32 ServerPort
        {
            get
            {
                return _serverPort;
            }

            set
            {
                if (_serverPort != value)
                {
                    _serverPort = value;
                    OnPropertyChanged(ServerPortPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the serverMac address.
        /// </summary>
        [DataMember]
        public byte[] ServerMacAddress
        {
            get
            {
                return _serverMacAddress;
            }

            set
            {
                // The address is compared by content rather than by reference. The setter stores
                // its own copy, so later edits to the caller's array do not alter this setting.
                if (!LantavoNewToolsPortable.ArraysEqual(_serverMacAddress, value))
                {
                    _serverMacAddress = value != null ? LantavoNewToolsPortable.ArrayCopy(value) : null;
                    OnPropertyChanged(ServerMacAddressPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use a secured connection or not.
        /// </summary>
        [DataMember]
        public bool UseSecuredConnection
        {
            get
            {
                return _useSecuredConnection;
            }

            set
            {
                if (_useSecuredConnection != value)
                {
                    _useSecuredConnection = value;
                    OnPropertyChanged(UseSecuredConnectionPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode for accessing local files.
        /// </summary>
        [DataMember]
        public LantavoLocalFileTransmissionMode LocalFileTransmissionMode
        {
            get
            {
                return _localFileTransmissionMode;
            }

            set
            {
                if (_localFileTransmissionMode != value)
                {
                    _localFileTransmissionMode = value;
                    OnPropertyChanged(LocalFileTransmissionModePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the settings for template creation.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ObservableCollection<LantavoClientTemplateSetting> TemplateSettings
        {
            get
            {
                return _templateSettings;
            }

            // Only the constructor assigns the collection. UpdateTemplateSettingFrom refills the
            // existing instance, so handlers attached to the collection stay attached.
            private set
            {
                if (_templateSettings != value)
                {
                    _templateSettings = value;
                    OnPropertyChanged(TemplateSettingsPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this client is working offline, i.e. it tries to communicate via the most local connection type possible (PIPE) even with the settings for an online client (localhost:[standard port])
        /// </summary>
        [IgnoreDataMember]
        public bool WorkingOffline
        {
            // This value is not serialized. DataContract deserialization runs no constructor, so a
            // deserialized instance starts with false here.
            get
            {
                return _workingOffline;
            }

            set
            {
                if (_workingOffline != value)
                {
                    _workingOffline = value;
                    OnPropertyChanged(WorkingOfflinePropertyName);
                }
            }
        }

        #endregion

        #region Constructors & Cloning

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoClientConnectionSetting"/> class.
        /// </summary>
        public LantavoClientConnectionSetting()
        {
            // The properties are assigned through their setters. Any change from the field
            // defaults raises PropertyChanged, but no handler can be attached yet.
            // TemplateSettings must exist before any UpdateFrom call, which clears and refills it.
            DisplayName = string.Empty;
            ClientId = Guid.Empty;
            ClientType = LantavoClientTypes.None;
            ClientConnectionType = LantavoClientConnectionType.None;
            ServerHost = null;
            ServerPort = NoServerPort;
            ServerMacAddress = null;
            UseSecuredConnection = false;
            LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.Unspecified;
            TemplateSettings = new ObservableCollection<LantavoClientTemplateSetting>();
            WorkingOffline = false;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoClientConnectionSetting"/> class based on an existing instance.
        /// </summary>
        /// <param name="other">The other instance of this class for initialization.</param>
        public LantavoClientConnectionSetting(LantavoClientConnectionSetting other)
            : this()
        {
            // The chained default constructor runs first, so TemplateSettings already exists when
            // it is refilled here.
            UpdateFrom(other);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="LantavoClientConnectionSetting"/> class based on an existing instance.
        /// </summary>
        /// <param name="other">The other instance of this class for initialization.</param>
        public LantavoClientConnectionSetting(ILantavoClientConnectionSettingReadOnly other)
            : this()
        {
            UpdateFrom(other);
        }

        /// <summary>
        /// Updates all members from another setting.
        /// </summary>
        /// <param name="other">The other setting.</param>
        public void UpdateFrom(LantavoClientConnectionSetting other)
        {
            if (other == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => other));

            // The cast selects the interface overload. Without it this call would resolve to this
            // same method and recurse.
            UpdateFrom((ILantavoClientConnectionSettingReadOnly)other);
        }

        /// <summary>
        /// Updates all members from another setting.
        /// </summary>
        /// <param name="other">The other setting.</param>
        public void UpdateFrom(ILantavoClientConnectionSettingReadOnly other)
        {
            if (other == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => other));

            // Each assignment raises PropertyChanged only for members that actually differ, so
            // listeners see just the real differences.
            DisplayName = other.DisplayName;
            ClientId = other.ClientId;
            ClientType = other.ClientType;
            ClientConnectionType = other.ClientConnectionType;
            ServerHost = other.ServerHost;
            ServerPort = other.ServerPort;
            // The setter copies the array, so the two settings never share the same address bytes.
            ServerMacAddress = other.ServerMacAddress;
            UseSecuredConnection = other.UseSecuredConnection;

            LocalFileTransmissionMode = other.LocalFileTransmissionMode;
            // Template entries are copied one by one rather than shared, so later edits on either
            // side stay separate.
            UpdateTemplateSettingFrom(other);

            // WorkingOffline is copied even though it is not serialized, because it is part of the
            // read-only interface.
            WorkingOffline = other.WorkingOffline;
        }

        /// <summary>
        /// Updates the template settings from another setting.
        /// </summary>
        /// <param name="other">The other setting.</param>
        public void UpdateTemplateSettingFrom(ILantavoClientConnectionSettingReadOnly other)
        {
            if (other == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => other));

            // Clear raises a Reset notification and every Add raises its own notification. A null
            // source list leaves the collection empty.
            TemplateSettings.Clear();
            if (other.TemplateSettings != null)
            {
                foreach (var setting in other.TemplateSettings)
                {
                    // The copy constructor throws on a null entry in the source list.
                    TemplateSettings.Add(new LantavoClientTemplateSetting(setting));
                }
            }
        }
        #endregion

        #region Misc
        #region ToString()

        /// <summary>
        /// A string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} ({1}:{2}:{3}{4})", DisplayName, ClientConnectionType, ServerHost, ServerPort, WorkingOffline ? " Offline" : "");
        }

        #endregion

        #region ValueEquals
        /// <summary>
        /// Determines whether two settings are equal on all members.
        /// </summary>
        /// <param name="setting1">The setting1.</param>
        /// <param name="setting2">The setting2.</param>
        /// <returns><c>true</c> if the settings are equal; otherwise, <c>false</c>.</returns>
        public static bool ValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, connectionOnly: false, relevantOnly: false);
        }

        /// <summary>
        /// Determines whether two settings are equal on relevant members.
        /// </summary>
        /// <param name="setting1">The setting1.</param>
        /// <param name="setting2">The setting2.</param>
        /// <returns><c>true</c> if the settings are equal; otherwise, <c>false</c>.</returns>
        public static bool RelevantValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, connectionOnly: false, relevantOnly: true);
        }

        /// <summary>
        /// Determines whether two settings are equal on members that are used to establish a connection.
        /// </summary>
        /// <param name="setting1">The setting1.</param>
        /// <param name="setting2">The setting2.</param>
        /// <returns><c>true</c> if the settings are equal; otherwise, <c>false</c>.</returns>
        public static bool ConnectionValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
        {
            return ValueEquals(setting1, setting2, connectionOnly: true, relevantOnly: false);
        }

        /// <summary>
        /// With connectionOnly set, DisplayName, UseSecuredConnection and LocalFileTransmissionMode
        /// are ignored. WorkingOffline takes part in no comparison.
        /// </summary>
        private static bool ValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2, bool connectionOnly, bool relevantOnly)
        {
            // Two null settings compare as equal, and a single null setting compares as unequal.
            if (ReferenceEquals(setting1, setting2))
                return true;

            if (setting1 == null || setting2 == null)
                return false;

            bool valueEquals = true;
            valueEquals = valueEquals && (setting1.DisplayName == setting2.DisplayName || connectionOnly);
            valueEquals = valueEquals && (setting1.ClientId == setting2.ClientId);
            valueEquals = valueEquals && (setting1.ClientType == setting2.ClientType);
            valueEquals = valueEquals && (setting1.ClientConnectionType == setting2.ClientConnectionType);
            // String equality is ordinal and case-sensitive, so "Host" and "host" differ.
            valueEquals = valueEquals && (setting1.ServerHost == setting2.ServerHost);
            valueEquals = valueEquals && (setting1.ServerPort == setting2.ServerPort);
            // Two null addresses go through the same array comparison as the setter uses.
            valueEquals = valueEquals && LantavoNewToolsPortable.ArraysEqual(setting1.ServerMacAddress, setting2.ServerMacAddress);
            valueEquals = valueEquals && (setting1.UseSecuredConnection == setting2.UseSecuredConnection || connectionOnly);
            valueEquals = valueEquals && (setting1.LocalFileTransmissionMode == setting2.LocalFileTransmissionMode || connectionOnly);

            // Template lists are compared only when all scalar members already match. The
            // comparison goes by position, so the same entries in a different order count as
            // unequal.
            if (valueEquals)
            {
                if (setting1.TemplateSettings != null && setting2.TemplateSettings != null)
                {
                    if (setting1.TemplateSettings.Count == setting2.TemplateSettings.Count)
                    {
                        for (int i = 0; valueEquals && i < setting1.TemplateSettings.Count; i++)
                        {
                            // The loop stops at the first mismatch. A null entry in the second
                            // list makes the entry comparison throw.
                            valueEquals = valueEquals && setting1.TemplateSettings.ElementAt(i).ValueEquals(setting2.TemplateSettings.ElementAt(i));
                        }
                    }
                    else
                    {
                        valueEquals = false;
                    }
                }
                else
                {
                    // Reaching this point with both lists null leaves the result true.
                    if (setting1.TemplateSettings != null && setting2.TemplateSettings == null || setting1.TemplateSettings == null && setting2.TemplateSettings != null)
                    {
                        valueEquals = false;
                    }
                }
            }

            return valueEquals;
        }

        #endregion
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
