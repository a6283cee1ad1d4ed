using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// This interface defines readonly properties for one connection setting.
    /// </summary>
    public interface ILantavoClientConnectionSettingReadOnly : INotifyPropertyChanged
    {
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Identifies the client that this connection setting belongs to.
        /// </summary>
        Guid ClientId
        {
            get;
        }

        LantavoClientTypes ClientType
        {
            get;
        }

        /// <summary>
        /// The connection type of this setting.
        /// </summary>
        LantavoClientConnectionType ClientConnectionType
        {
            get;
        }

        string ServerHost
        {
            get;
        }

        /// <summary>
        /// Unsigned, so a negative port cannot be stored.
        /// </summary>
        uint ServerPort
        {
            get;
        }

        /// <summary>
        /// Raw hardware address of the server, as a byte array.
        /// </summary>
        byte[] ServerMacAddress
        {
            get;
        }

        /// <summary>
        /// Configures whether a secured connection or an anonymous connection to the server shall be established.
        /// </summary>
        bool UseSecuredConnection
        {
            get;
        }

        /// <summary>
        /// Determines if and how files shall be transmitted via the local transfer directory
        /// </summary>
        LantavoLocalFileTransmissionMode LocalFileTransmissionMode
        {
            get;
        }

        /// <summary>
        /// Returned as an observable collection, so the templates of a setting can change without a
        /// new setting object being created.
        /// </summary>
        ObservableCollection<LantavoClientTemplateSetting> TemplateSettings
        {
            get;
        }

        /// <summary>
        /// True when this setting targets the local offline server instead of a remote one.
        /// </summary>
        bool WorkingOffline
        {
            get;
        }
    }
}
