/*
 * Enumerations for file picking, file import order, picker type and metered notification kinds.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public enum LantavoFileSelectionMode
    {
        Single,
        Multiple
    }

    /// <summary>
    /// This is a bit set. Normal (0) means no flag, and Reverse | NumericalOrder gives 3.
    /// </summary>
    [Flags]
    public enum LantavoFileImportMode
    {
        Normal = 0,
        Reverse = 1,
        NumericalOrder = 1 << 1
    }

    public enum LantavoFilePickerType
    {
        KipFilePicker,
        WindowsFilePicker
    }

    public enum LantavoMeteredNotificationType
    {
        Unknown,
        MaintenanceReport,
        MonthlyReport,
        WeeklyReport
    }
}
