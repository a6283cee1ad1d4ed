using System;
using De.Lantavo.Common.Model;
using System.ComponentModel;
using System.Collections.ObjectModel;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for system settings. It also receives setting callbacks from the server, so Setting
    /// can change outside the caller's own requests.
    /// </summary>
    public interface ILantavoSettingController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackSetting
    {
        /// <summary>
        /// The system setting.
        /// </summary>
        LantavoSystemSetting Setting
        {
            get;
        }

        /// <summary>
        /// Settings that the setting controller does not change through UpdateSetting.
        /// </summary>
        LantavoSystemSettingStatic StaticSetting
        {
            get;
        }

        /// <summary>
        /// Placeholders that can be used in notification texts.
        /// </summary>
        ObservableCollection<LantavoNotificationPlaceholder> NotificationPlaceholders
        {
            get;
        }

        /// <summary>
        /// Placeholders that can be used in stamps.
        /// </summary>
        ObservableCollection<LantavoPlaceholder> StampPlaceholders
        {
            get;
        }

        /// <summary>
        /// Key code data, set through SetKeyCode.
        /// </summary>
        LantavoKeyCodeData KeyCodeData
        {
            get;
        }

        /// <summary>
        /// True when a reboot is needed for applied changes to take effect; ServiceDoReboot
        /// performs it.
        /// </summary>
        bool RebootPending
        {
            get;
        }

        /// <summary>
        /// Occurs when TestEmail was sent to server.
        /// </summary>
        event EventHandler<LantavoEmailResultEventArgs> TestEmailSent;
        /// <summary>
        /// Sets the key code; the result is reported through KeyCodeData.
        /// </summary>
        void SetKeyCode(string keyCode);
        /// <summary>
        /// Updates the setting.
        /// </summary>
        /// <param name="setting">The setting which should be updated.</param>
        void UpdateSetting(LantavoSystemSetting setting);

        /// <summary>
        /// Informs server to send a test email with the given SMTP setting
        /// </summary>
        /// <param name="setting">The SMTP setting to use</param>
        /// <param name="interactionId">Interaction Id</param>
        void SendTestEmail(LantavoSmtpSetting setting,Guid interactionId,string recipient,string subject,string emailBody);


        /// <summary>
        /// Sends a test mail for the given notification entry; the interaction id identifies the
        /// request.
        /// </summary>
        void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry);

        /// <summary>
        /// Reads the current time setting from the server.
        /// </summary>
        LantavoTimeSetting RetrieveCurrentTimeSetting();
        /// <summary>
        /// Sets the server time together with a time zone id.
        /// </summary>
        void SetServerTime(DateTime time,string timeZoneId);

        /// <summary>
        /// Reads the current network setting from the server.
        /// </summary>
        LantavoNetworkSetting RetrieveCurrentNetworkSetting();
        /// <summary>
        /// Applies the given network setting on the server.
        /// </summary>
        void ServiceSetNetworkSetting(LantavoNetworkSetting setting);

        /// <summary>
        /// Reboots the server; when doCleanQueue is true the queue is cleaned as part of the
        /// reboot.
        /// </summary>
        void ServiceDoReboot(bool doCleanQueue);
    }
}
