/*
 * Declares the server settings, notification, e-mail test, time, network, reboot and licence
 * operations, and the one callback this part adds. Every call except that callback is
 * request-reply. The two test e-mail calls take an interactionId that the caller chooses, and the
 * callback carries an interactionId back with the result.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Server settings, notifications, time, network and licence.
    /// </summary>
    public partial interface ILantavoService
    {
        [OperationContract]
        IEnumerable<LantavoNotificationEntry> ServiceGetNotifications();

        [OperationContract]
        void ServiceAddUpdateNotifications(IEnumerable<LantavoNotificationEntry> entries);

        /// <summary>
        /// Returns the editable settings, the type that ServiceUpdateServerSetting sends back;
        /// LantavoSystemSettingStatic has no update call.
        /// </summary>
        [OperationContract]
        LantavoSystemSetting ServiceGetServerSetting();

        [OperationContract]
        LantavoSystemSettingStatic ServiceGetServerSettingStatic();

        [OperationContract]
        void ServiceUpdateServerSetting(LantavoSystemSetting setting);

        /// <summary>
        /// The result comes back through ServiceCallbackReportTestEmailResult.
        /// </summary>
        [OperationContract]
        void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid interactionId, string recipient, string subject, string emailBody);

        /// <summary>
        /// Tests with one notification entry instead of a full SMTP setting, recipient and text.
        /// </summary>
        [OperationContract]
        void ServiceSendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry);

        [OperationContract]
        LantavoTimeSetting ServiceGetCurrentTimeSetting();

        /// <summary>
        /// timeZoneId is a string that travels together with the DateTime.
        /// </summary>
        [OperationContract]
        void ServiceSetServerTime(DateTime time, string timeZoneId);

        [OperationContract]
        LantavoNetworkSetting ServiceGetCurrentNetworkSetting();

        /// <summary>
        /// Unlike the other setters in this part, it returns a LantavoSystemSettingResult.
        /// </summary>
        [OperationContract]
        LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting);

        [OperationContract]
        void ServiceDoReboot(bool doCleanQueue);

        /// <summary>
        /// The key code is sent as a string; ServiceGetLicenseData reads the resulting
        /// LantavoKeyCodeData.
        /// </summary>
        [OperationContract]
        void ServiceSetKeyCode(string keyCode);

        [OperationContract]
        LantavoKeyCodeData ServiceGetLicenseData();

        [OperationContract]
        IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders();

        [OperationContract]
        IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders();
    }

    public partial interface ILantavoServiceCallback : ILantavoServiceCallbackSetting
    {
        /// <summary>
        /// One-way, like every callback declared in this contract. new hides the identical member
        /// of ILantavoServiceCallbackSetting.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult);
    }

    /// <summary>
    /// The callbacks of the settings part.
    /// </summary>
    public interface ILantavoServiceCallbackSetting
    {
        /// <summary>
        /// smtpResult is 0 when the e-mail was sent, else the SMTP status code of the failure.
        /// </summary>
        void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult);
    }
}
