using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The kind of server a client context talks to.
    /// </summary>
    public enum LantavoServerType
    {
        None,
        Service,
        Full,
        Scan,
        SharePoint
    }

    public enum LantavoClientConnectionType
    {
        None,
        NetTcp,
        NamedPipe,
        NetTcpLocalMachineSecured
    }

    [Flags]
    public enum LantavoClientTypes
    {
        None = 0,
        Windows = 1,
        ManagedClient = 2,
        Scanner = 4,
        SharePoint = 8,
        Distverter = 16,
        WriteXmlFiles = 32
    }

    /// <summary>
    /// Whether and how files go to the server through the local transfer directory.
    /// </summary>
    public enum LantavoLocalFileTransmissionMode
    {
        Unspecified,
        NoLocalFileAccess,
        UploadAll,
        UploadRemovable
    }

    public enum LantavoShutdownReason
    {
        Undefined,
        ServiceStop,
        Reboot
    }

    /// <summary>
    /// The parts of the server state that a change notification names; one value a part.
    /// </summary>
    [Flags]
    public enum LantavoChanges : long
    {
        None = 0,
        UpdateView = 1L << 0,
        UserAccounting = 1L << 1,
        SessionSalts = 1L << 2,
        SmtpSetting = 1L << 3,
        LicenseData = 1L << 4,
        LanguageContent = 1L << 5,
        PrintServices = 1L << 6,
        Targets = 1L << 7,
        MediaInfo = 1L << 8,
        MediaTagsChanged = 1L << 9,
        PrintModeTagsChanged = 1L << 10,
        ListPageSizeUpdated = 1L << 11,
        ListPageSizeGroupUpdated = 1L << 12,
        ListPageSizeMainGroupUpdated = 1L << 13,
        ColorProfiles = 1L << 14,
        EmailPrintPresets = 1L << 15,
        FileFormatOutputPresets = 1L << 16,
        FoldingPresets = 1L << 17,
        FontPreset = 1L << 18,
        HotFolderPresets = 1L << 19,
        HpglPresets = 1L << 20,
        ImagePresets = 1L << 21,
        MsLantavoStampPreset = 1L << 22,
        PrintQualityPresetChanged = 1L << 23,
        PsPresets = 1L << 24,
        ScalingPlacementPresetChanged = 1L << 25,
        ScanQualityPresetChanged = 1L << 26,
        JobsOnPendingJobsQueue = 1L << 27,
        JobsOnFinishedJobsQueue = 1L << 28,
        JobQueueStatusOfPendingJobsQueue = 1L << 29,
        JobQueueStatusOfStoredJobsQueue = 1L << 30,
        UpdateTemplateSubsets = 1L << 31,
        ScannerFirmwareAndSerialNumber = 1L << 32,
        ScannerScannerStatsision = 1L << 33,
        Mailboxes = 1L << 34
    }

    /// <summary>
    /// What a file transfer between client and server is for.
    /// </summary>
    public enum LantavoInteractionCategory
    {
        Undefined,
        JobTransfer,
        JobPrinting,
        ScanJobTransfer,
        MailboxTransfer,
        Preview,
        StampPreview,
        GraphicsEngineManagement,
        AddInitialData,
        AddExtendedData,
        AddExtendedInitialData,
        AddInitialExtendedData
    }
}
