// Stand-in for the Lantavo server: server settings, notifications, time, network and licence,
// kept in memory. It never accepts a key code, so its licence data stays unlicensed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly List<LantavoNotificationEntry> Notifications = new List<LantavoNotificationEntry>();
        private static LantavoSystemSetting _systemSetting = new LantavoSystemSetting();
        private static LantavoNetworkSetting _networkSetting = new LantavoNetworkSetting { HostName = Environment.MachineName, UseDhcp = true };
        private static TimeSpan _timeOffset = TimeSpan.Zero;
        private static string _timeZoneId = TimeZoneInfo.Local.Id;

        public IEnumerable<LantavoNotificationEntry> ServiceGetNotifications()
        {
            lock (Sync)
            {
                return Notifications.ToList();
            }
        }

        public void ServiceAddUpdateNotifications(IEnumerable<LantavoNotificationEntry> entries)
        {
            lock (Sync)
            {
                foreach (var entry in entries)
                {
                    Save(Notifications, entry, x => x.Id, (x, id) => x.Id = id);
                }
            }
            InformChanges(LantavoChanges.LanguageContent);
        }

        public LantavoSystemSetting ServiceGetServerSetting()
        {
            lock (Sync)
            {
                return _systemSetting;
            }
        }

        public LantavoSystemSettingStatic ServiceGetServerSettingStatic()
        {
            return new LantavoSystemSettingStatic { ServerVersion = typeof(LantavoServiceStandIn).Assembly.GetName().Version.ToString() };
        }

        public void ServiceUpdateServerSetting(LantavoSystemSetting setting)
        {
            lock (Sync)
            {
                _systemSetting = setting;
            }
            InformChanges(LantavoChanges.SmtpSetting);
        }

        public void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid interactionId, string recipient, string subject, string emailBody)
        {
            var callback = _callback;
            Task.Run(() => callback.ServiceCallbackReportTestEmailResult(interactionId, SendEmail(setting, recipient, subject, emailBody)));
        }

        public void ServiceSendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry)
        {
            var setting = ServiceGetServerSetting().SmtpSetting;
            ServiceSendTestEmail(setting, interactionId, setting.Sender, notificationEntry.DisplayName, notificationEntry.DisplayName);
        }

        public LantavoTimeSetting ServiceGetCurrentTimeSetting()
        {
            lock (Sync)
            {
                return new LantavoTimeSetting { CurrentTime = DateTime.Now + _timeOffset, TimeZoneId = _timeZoneId };
            }
        }

        /// <summary>
        /// The stand-in keeps the time as an offset to this machine's clock.
        /// </summary>
        public void ServiceSetServerTime(DateTime time, string timeZoneId)
        {
            lock (Sync)
            {
                _timeOffset = time - DateTime.Now;
                _timeZoneId = timeZoneId;
            }
        }

        public LantavoNetworkSetting ServiceGetCurrentNetworkSetting()
        {
            lock (Sync)
            {
                return _networkSetting;
            }
        }

        public LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting)
        {
            lock (Sync)
            {
                var changed = setting.HostName != _networkSetting.HostName || setting.UseDhcp != _networkSetting.UseDhcp || setting.IpAddress != _networkSetting.IpAddress;
                _networkSetting = setting;
                return changed ? LantavoSystemSettingResult.RebootRequired : LantavoSystemSettingResult.Ok;
            }
        }

        /// <summary>
        /// The stand-in tells its clients that it goes down and is back at once.
        /// </summary>
        public void ServiceDoReboot(bool doCleanQueue)
        {
            Task.Run(() => InformShutdown(LantavoShutdownReason.Reboot));
        }

        public void ServiceSetKeyCode(string keyCode)
        {
            throw new FaultException<LantavoServiceFaultDetail>(
                new LantavoServiceFaultDetail { TypeFullName = typeof(ArgumentException).FullName, Message = "The key code is not valid." }, "key code refused");
        }

        public LantavoKeyCodeData ServiceGetLicenseData()
        {
            return new LantavoKeyCodeData(0, Features.Select(f => Tuple.Create(false, f.DisplayName)).ToArray(), string.Empty);
        }

        public IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders()
        {
            return new[] { "JobName", "UserName", "PrinterName" }.Select((name, i) => new LantavoNotificationPlaceholder { Id = i + 1, DisplayName = name }).ToList();
        }

        public IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders()
        {
            return new[] { "Date", "Time", "UserName" }.Select((name, i) => new LantavoPlaceholder { Id = i + 1, DisplayName = name }).ToList();
        }

        /// <summary>
        /// Sends the e-mail through the given SMTP server; 0 when sent, else the SMTP status
        /// code of the failure.
        /// </summary>
        private static int SendEmail(LantavoSmtpSetting setting, string recipient, string subject, string body)
        {
            try
            {
                using (var client = new SmtpClient(setting.Host, setting.Port) { Timeout = 5000 })
                {
                    client.Send(setting.Sender, recipient, subject ?? string.Empty, body ?? string.Empty);
                }
                return 0;
            }
            catch (SmtpException ex)
            {
                return (int)ex.StatusCode;
            }
            catch (Exception)
            {
                return (int)SmtpStatusCode.GeneralFailure;
            }
        }
    }
}
