using System;

namespace De.Lantavo.Common.Model
{
    public enum LantavoTagType
    {
        Common,
        Custom,
        PaperType,
        User
    }

    public enum LantavoTemplateType
    {
        Undefined,
        Template,
        PredefinedTemplate,
        WorkingTemplate
    }

    [Flags]
    public enum LantavoJobTypes
    {
        Undefined = 0,
        PrintMono = 1,
        PrintColor = 2,
        CopyMono = 4,
        CopyColor = 8,
        ScanMono = 16,
        ScanColor = 32,
        JustWaitAndForget = 64,
        PerformCopying = CopyMono | CopyColor,
        PerformScanning = ScanMono | ScanColor
    }
}
