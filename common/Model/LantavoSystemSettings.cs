using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The server's settings that a client may change.
    /// </summary>
    public class LantavoSystemSetting : LantavoModelBase
    {
        public LantavoSmtpSetting SmtpSetting { get; set; } = new LantavoSmtpSetting();

        public LantavoWorkflowSetting WorkflowSetting { get; set; } = new LantavoWorkflowSetting();

        public LantavoScannerSetting ScannerSetting { get; set; } = new LantavoScannerSetting();

        public LantavoFileFormatSetting FileFormatSetting { get; set; } = new LantavoFileFormatSetting();

        public LantavoHistoryQueueSetting HistoryQueueSetting { get; set; } = new LantavoHistoryQueueSetting();

        /// <summary>
        /// Takes the values of other into this object; the scanner setting keeps its instance,
        /// which the scanner controller watches.
        /// </summary>
        public void Merge(LantavoSystemSetting other)
        {
            CopyMembersFrom(other, nameof(ScannerSetting));
            ScannerSetting.Merge(other.ScannerSetting ?? new LantavoScannerSetting());
        }
    }

    /// <summary>
    /// Facts about the server that clients only read.
    /// </summary>
    public class LantavoSystemSettingStatic : LantavoModelBase
    {
        public string ServerVersion { get; set; }

        public void Merge(LantavoSystemSettingStatic other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// The mail server the server sends its e-mails through.
    /// </summary>
    public class LantavoSmtpSetting
    {
        public string Host { get; set; }

        public int Port { get; set; } = 25;

        public string Sender { get; set; }
    }

    /// <summary>
    /// The settings of the server's job workflow.
    /// </summary>
    public class LantavoWorkflowSetting
    {
    }

    public class LantavoTimeSetting
    {
        public DateTime CurrentTime { get; set; }

        public string TimeZoneId { get; set; }
    }

    public class LantavoNetworkSetting
    {
        public string HostName { get; set; }

        public bool UseDhcp { get; set; }

        public string IpAddress { get; set; }
    }

    public enum LantavoSystemSettingResult
    {
        Ok,
        RebootRequired
    }

    /// <summary>
    /// The licence of the server: its level (0 unlicensed), the features with whether each is
    /// licensed, and the key code.
    /// </summary>
    public class LantavoKeyCodeData : LantavoModelBase
    {
        public const string KeyCodePropertyName = nameof(KeyCode);

        public LantavoKeyCodeData()
        {
        }

        public LantavoKeyCodeData(int licenseLevel, Tuple<bool, string>[] features, string keyCode)
        {
            LicenseLevel = licenseLevel;
            Features = features;
            KeyCode = keyCode;
        }

        public int LicenseLevel { get; set; }

        public Tuple<bool, string>[] Features { get; set; }

        public string KeyCode { get; set; }

        public void Merge(LantavoKeyCodeData other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// An e-mail notification the server sends on an event.
    /// </summary>
    public class LantavoNotificationEntry : LantavoListEntry
    {
    }

    /// <summary>
    /// A placeholder the text of a notification may hold.
    /// </summary>
    public class LantavoNotificationPlaceholder : LantavoModelBase
    {
        public static IEqualityComparer<LantavoNotificationPlaceholder> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoNotificationPlaceholder, int>(x => x.Id);

        public int Id { get; set; }

        public string DisplayName { get; set; }

        public void CopyContentFrom(LantavoNotificationPlaceholder other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// A placeholder the text of a stamp may hold.
    /// </summary>
    public class LantavoPlaceholder : LantavoModelBase
    {
        public static IEqualityComparer<LantavoPlaceholder> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoPlaceholder, int>(x => x.Id);

        public int Id { get; set; }

        public string DisplayName { get; set; }

        public void CopyContentFrom(LantavoPlaceholder other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// Which files jobs take: extensions (".exe") that are left out, and whether colour is detected.
    /// </summary>
    public class LantavoFileFormatSetting : LantavoModelBase
    {
        public List<string> ExcludedFileExtensions { get; set; } = new List<string>();

        public bool DetectColor { get; set; }
    }

    /// <summary>
    /// How the server keeps finished jobs: with secure shredding their files are overwritten when removed.
    /// </summary>
    public class LantavoHistoryQueueSetting : LantavoModelBase
    {
        public bool SecureFileShredding { get; set; }
    }
}
