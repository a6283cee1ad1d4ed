using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    public enum LantavoCopyContentMode
    {
        ExceptJobPages,
        AlsoJobPages,
        Reconstruction
    }

    [Flags]
    public enum LantavoPreparationStatuses
    {
        Undefined = 0,
        Initial = 1,
        Transfering = 2,
        PreviewAvailable = 4,
        QualificationDone = 8,
        Finished = 16
    }

    public enum LantavoProcessStatus
    {
        Inactive,
        Active
    }

    public enum LantavoPlaceholderStatus
    {
        Waiting,
        Failed
    }

    public enum LantavoPlaceholderError
    {
        None,
        FileTypeNotSupportedByEngine
    }

    public enum LantavoFileType
    {
        Unknown,
        Pdf,
        Image,
        Text
    }

    public enum LantavoCorner
    {
        Undefined,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum LantavoScanFileType
    {
        Internal,
        External
    }

    public enum LantavoSubmissionMode
    {
        Print,
        StoreInQueue
    }

    public enum LantavoJobItemResult
    {
        NoError,
        NotFound,
        NotAuthorized
    }

    /// <summary>
    /// A job: its files, and the pages of all files in the order they are printed. The job's page
    /// list is not sent; a job that arrives builds it from its files' pages by their order index.
    /// </summary>
    public class LantavoJobItem : LantavoModelBase
    {
        private IList<LantavoJobFile> _jobFiles;
        private IList<LantavoJobPage> _jobPages;
        private LantavoPreparationStatuses _preparationStatus;
        private LantavoProcessStatus _unitaryActive;
        private LantavoSecurePrintingMode _securePrintingMode;

        public LantavoJobItem()
        {
            JobFiles = new List<LantavoJobFile>();
        }

        public long Id { get; set; }

        public LantavoJobTypes JobType { get; set; }

        public string JobTitle { get; set; }

        public LantavoClientTypes JobCreatorType { get; set; }

        public int ExcludedCount { get; set; }

        public bool ReverseImportOrder { get; set; }

        public LantavoAccountingSetting AccountingSetting { get; set; }

        public LantavoSecurePrintingMode SecurePrintingMode { get => _securePrintingMode; set => Set(ref _securePrintingMode, value); }

        /// <summary>
        /// The files of the job; a file added or removed here gets or loses this job.
        /// </summary>
        public IList<LantavoJobFile> JobFiles
        {
            get => _jobFiles;
            set
            {
                var files = new ObservableCollection<LantavoJobFile>(value ?? Enumerable.Empty<LantavoJobFile>());
                files.CollectionChanged += (s, e) =>
                {
                    foreach (var file in e.OldItems?.OfType<LantavoJobFile>() ?? Enumerable.Empty<LantavoJobFile>())
                    {
                        file.DetachFrom(this);
                    }
                    foreach (var file in e.NewItems?.OfType<LantavoJobFile>() ?? Enumerable.Empty<LantavoJobFile>())
                    {
                        file.AttachTo(this);
                    }
                    RefreshUnitaryStatus();
                };
                _jobFiles = files;
                foreach (var file in files)
                {
                    file.AttachTo(this);
                }
                RefreshUnitaryStatus();
            }
        }

        [IgnoreDataMember]
        public IList<LantavoJobPage> JobPages
        {
            get => _jobPages ?? (_jobPages = new List<LantavoJobPage>(JobFiles.SelectMany(x => x.JobPages).OrderBy(x => x.OrderIndex)));
            set => _jobPages = value;
        }

        [IgnoreDataMember]
        public bool HasChildren => JobFiles.Any();

        /// <summary>
        /// Finished when all files are; else the least advanced status of the files.
        /// </summary>
        [IgnoreDataMember]
        public LantavoPreparationStatuses PreparationStatus { get => _preparationStatus; set => Set(ref _preparationStatus, value); }

        [IgnoreDataMember]
        public bool UnitaryIsOversized { get; set; }

        /// <summary>
        /// Active when the job has files and each of its areas has a target.
        /// </summary>
        [IgnoreDataMember]
        public LantavoProcessStatus UnitaryActive { get => _unitaryActive; set => Set(ref _unitaryActive, value); }

        internal void RefreshUnitaryStatus()
        {
            PreparationStatus = JobFiles.Count == 0 ? LantavoPreparationStatuses.Undefined : JobFiles.Select(x => x.PreparationStatus).Min();
            UnitaryActive = JobFiles.Count > 0 && AllJobAreas().All(x => x.TargetId != 0) ? LantavoProcessStatus.Active : LantavoProcessStatus.Inactive;
        }

        public IEnumerable<LantavoJobPage> AllJobPages() => JobPages;

        public IEnumerable<LantavoJobArea> AllJobAreas() => JobFiles.SelectMany(x => x.AllJobAreas());

        /// <summary>
        /// The statuses of all objects of the job together.
        /// </summary>
        public LantavoProcessingStatuses GetStatuses()
        {
            return JobFiles.SelectMany(x => x.AllJobObjects()).Aggregate(LantavoProcessingStatuses.None, (all, x) => all | x.Status);
        }

        /// <summary>
        /// Takes the other job's values; its files and pages only with AlsoJobPages or
        /// Reconstruction. With keepId the job keeps its id.
        /// </summary>
        public void CopyContentFrom(LantavoJobItem other, LantavoCopyContentMode mode, bool keepId)
        {
            var except = new List<string> { nameof(JobFiles) };
            if (keepId)
            {
                except.Add(nameof(Id));
            }
            CopyMembersFrom(other, except.ToArray());
            if (mode != LantavoCopyContentMode.ExceptJobPages)
            {
                JobFiles = other.JobFiles.ToList();
                _jobPages = other.JobPages.ToList();
            }
        }

        /// <summary>
        /// A job without title takes the name of its first file, or of its job type when it has none.
        /// </summary>
        public void CalculateDefaultJobTitle()
        {
            if (string.IsNullOrEmpty(JobTitle))
            {
                var name = JobFiles.Select(x => x.OriginalFileName).FirstOrDefault(x => !string.IsNullOrEmpty(x));
                JobTitle = name == null ? JobType.ToString() : System.IO.Path.GetFileNameWithoutExtension(name);
            }
        }

        /// <summary>
        /// Orders the files by index and the pages by their order index.
        /// </summary>
        public void Reorder()
        {
            JobFiles = JobFiles.OrderBy(x => x.FileIndex).ToList();
            _jobPages = JobPages.OrderBy(x => x.OrderIndex).ToList();
        }

        /// <summary>
        /// Numbers the pages in the order they stand.
        /// </summary>
        public void AdjustOrderIndexes()
        {
            for (var index = 0; index < JobPages.Count; index++)
            {
                JobPages[index].OrderIndex = index;
            }
        }

        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            if (AccountingSetting != null)
            {
                AccountingSetting.Providers = providers;
            }
            foreach (var file in JobFiles)
            {
                file.SetProvidersRecursively(providers);
            }
        }

        /// <summary>
        /// Joins the parts of a job that arrived: each part knows its parent.
        /// </summary>
        public void InitializeManuallyRecursively()
        {
            JobFiles = JobFiles.ToList();
            foreach (var file in JobFiles)
            {
                file.InitializeManuallyRecursively();
            }
        }
    }

    /// <summary>
    /// A file of a job with its pages.
    /// </summary>
    public class LantavoJobFile : LantavoModelBase
    {
        private LantavoJobItem _jobItem;
        private LantavoPreparationStatuses _preparationStatus;

        public short FileIndex { get; set; }

        public double PreparationProgress { get; set; }

        /// <summary>
        /// Its job's status follows it.
        /// </summary>
        public LantavoPreparationStatuses PreparationStatus
        {
            get => _preparationStatus;
            set
            {
                Set(ref _preparationStatus, value);
                _jobItem?.RefreshUnitaryStatus();
            }
        }

        public LantavoFileDetail FileDetail { get; set; }

        public string OriginalFileName { get; set; }

        public string HashCode { get; set; }

        public LantavoScanSetting ScanSetting { get; set; }

        public List<LantavoJobPage> JobPages { get; set; } = new List<LantavoJobPage>();

        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// The job of the file; null takes the file out of its job.
        /// </summary>
        [IgnoreDataMember]
        public LantavoJobItem JobItem
        {
            get => _jobItem;
            set
            {
                if (value == null)
                {
                    _jobItem?.JobFiles.Remove(this);
                    _jobItem = null;
                }
                else if (!value.JobFiles.Contains(this))
                {
                    value.JobFiles.Add(this);
                }
            }
        }

        internal void AttachTo(LantavoJobItem jobItem) => _jobItem = jobItem;

        internal void DetachFrom(LantavoJobItem jobItem)
        {
            if (_jobItem == jobItem)
            {
                _jobItem = null;
            }
        }

        public IEnumerable<LantavoJobArea> AllJobAreas() => JobPages.SelectMany(x => x.JobAreas);

        public IEnumerable<LantavoJobObject> AllJobObjects() => AllJobAreas().SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects);

        /// <summary>
        /// Sets the file finished; false for a file whose adding was canceled (Undefined).
        /// </summary>
        public bool SetPreparationStatusFinished()
        {
            if (PreparationStatus == LantavoPreparationStatuses.Undefined)
            {
                return false;
            }
            PreparationStatus = LantavoPreparationStatuses.Finished;
            PreparationProgress = 100;
            return true;
        }

        /// <summary>
        /// A file whose pages are all detected is qualified.
        /// </summary>
        public void AdjustPreparationProgressRelatedPropertiesFromFileDetail()
        {
            if (FileDetail != null && FileDetail.PageDetails.Count >= FileDetail.TotalNumberOfPages && PreparationStatus != LantavoPreparationStatuses.Finished)
            {
                PreparationStatus = LantavoPreparationStatuses.QualificationDone;
            }
        }

        /// <summary>
        /// A placeholder page becomes this file's page; a detected page is taken into the file
        /// and into the job in place of the file's placeholder, or after the file's last page.
        /// </summary>
        public void MergeJobPageIntoJobFile(LantavoJobPage jobPage, LantavoPageDetail pageDetail)
        {
            jobPage.JobFile = this;
            if (jobPage.PlaceholderSetting != null)
            {
                return;
            }
            jobPage.PageDetail = pageDetail ?? jobPage.PageDetail;
            var index = JobPages.FindIndex(x => x.PageIndex == jobPage.PageIndex);
            if (index < 0)
            {
                JobPages.Add(jobPage);
            }
            else
            {
                JobPages[index] = jobPage;
            }
            var pages = JobItem?.JobPages;
            if (pages == null || pages.Contains(jobPage))
            {
                return;
            }
            var replaced = pages.FirstOrDefault(x => x.JobFile == this && (x.PlaceholderSetting != null || x.PageIndex == jobPage.PageIndex));
            if (replaced != null)
            {
                pages[pages.IndexOf(replaced)] = jobPage;
            }
            else
            {
                var last = pages.LastOrDefault(x => x.JobFile == this);
                pages.Insert(last == null ? pages.Count : pages.IndexOf(last) + 1, jobPage);
            }
        }

        /// <summary>
        /// Takes the other file's values and pages.
        /// </summary>
        public void MergeJobFileIntoJobFile(LantavoJobFile other)
        {
            CopyContentFrom(other, LantavoCopyContentMode.ExceptJobPages);
            foreach (var page in other.JobPages.ToList())
            {
                MergeJobPageIntoJobFile(page, page.PageDetail);
            }
        }

        public void CopyContentFrom(LantavoJobFile other, LantavoCopyContentMode mode)
        {
            CopyMembersFrom(other, nameof(JobPages), nameof(FileIndex), nameof(PreparationStatus), nameof(PreparationProgress));
            if (mode != LantavoCopyContentMode.ExceptJobPages)
            {
                JobPages = other.JobPages.ToList();
            }
        }

        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            Providers = providers;
            foreach (var page in JobPages)
            {
                page.SetProvidersRecursively(providers);
            }
        }

        public void InitializeManuallyRecursively()
        {
            foreach (var page in JobPages)
            {
                page.JobFile = this;
                page.InitializeManuallyRecursively();
            }
        }
    }

    /// <summary>
    /// A page of a job. A placeholder page stands for a file that is still being added.
    /// </summary>
    public class LantavoJobPage : LantavoModelBase
    {
        public int PageIndex { get; set; }

        public int OrderIndex { get; set; }

        public LantavoPageDetail PageDetail { get; set; }

        public LantavoJobPagePlaceholderSetting PlaceholderSetting { get; set; }

        public List<LantavoJobArea> JobAreas { get; set; } = new List<LantavoJobArea>();

        [IgnoreDataMember]
        public LantavoJobFile JobFile { get; set; }

        [IgnoreDataMember]
        public bool IsInkedArea => PageDetail?.InkedArea != null;

        /// <summary>
        /// A placeholder page for the file at displayPath.
        /// </summary>
        public static LantavoJobPage CreatePlaceholderJobPage(string displayPath, int orderIndex, ILantavoProviders providers)
        {
            var page = new LantavoJobPage { OrderIndex = orderIndex, PlaceholderSetting = new LantavoJobPagePlaceholderSetting { DisplayPath = displayPath } };
            page.SetProvidersRecursively(providers);
            return page;
        }

        /// <summary>
        /// Takes the page's detail from its file's detail.
        /// </summary>
        public void RefreshPageDetail()
        {
            PageDetail = JobFile?.FileDetail?.PageDetails.FirstOrDefault(x => x.PageIndex == PageIndex) ?? PageDetail;
        }

        public void CopyContentFrom(LantavoJobPage other, LantavoCopyContentMode mode)
        {
            CopyMembersFrom(other, nameof(JobAreas), nameof(PageIndex), nameof(OrderIndex));
            if (mode != LantavoCopyContentMode.ExceptJobPages)
            {
                JobAreas = other.JobAreas.ToList();
            }
        }

        /// <summary>
        /// Gives each area of the page the target of the file's first area.
        /// </summary>
        public void CopyUnitaryContentFrom(LantavoJobFile jobFile)
        {
            var first = jobFile.AllJobAreas().FirstOrDefault();
            foreach (var area in JobAreas.Where(x => first != null))
            {
                area.TargetId = first.TargetId;
            }
        }

        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            foreach (var area in JobAreas)
            {
                area.Providers = providers;
            }
        }

        public void InitializeManuallyRecursively()
        {
        }
    }

    public class LantavoJobPagePlaceholderSetting : LantavoModelBase
    {
        public int FileIndex { get; set; }

        public string DisplayPath { get; set; }

        public LantavoPlaceholderStatus Status { get; set; }

        public LantavoPlaceholderError Error { get; set; }

        public void SetStatus(LantavoPlaceholderStatus status)
        {
            SetStatus(status, LantavoPlaceholderError.None);
        }

        public void SetStatus(LantavoPlaceholderStatus status, LantavoPlaceholderError error)
        {
            Status = status;
            Error = error;
        }
    }

    /// <summary>
    /// The part of a page that goes to one target, with its medium and print settings.
    /// </summary>
    public class LantavoJobArea : LantavoModelBase
    {
        public long TargetId { get; set; }

        public int StampId { get; set; }

        public int RequestedFeederMediaSizeId { get; set; }

        public De.Lantavo.Printer.LantavoFeederType RequestedFeederType { get; set; }

        public LantavoJobFinishing Finishing { get; set; } = new LantavoJobFinishing();

        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        public LantavoMediaPrintModeIdentifier PrintModeIdentifier { get; set; }

        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        public List<LantavoJobPanel> JobPanels { get; set; } = new List<LantavoJobPanel>();

        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// The print-quality preset that fits the area's setting; null without providers.
        /// </summary>
        [IgnoreDataMember]
        public LantavoPrintQualityPreset UnitaryPrintQualityPreset { get; private set; }

        [IgnoreDataMember]
        public LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; private set; }

        public void UpdateUnitaryPrintQualitySetting()
        {
            UnitaryPrintQualityPreset = PrintQualitySetting == null ? null
                : Providers?.PrintQualityPresetProvider?.ActiveListEntries.FirstOrDefault(x => x.IsFitting(PrintQualitySetting, PrintModeIdentifier?.PrintModeId ?? 0));
        }

        public void UpdateUnitaryMediaInfoSubsets()
        {
            UnitaryMediaInfoSubset = MediaIdentifier == null ? null : Providers?.MediaInfoSubsetProvider?.GetMediaInfoSubsetForTargetByIdentifier(TargetId, MediaIdentifier);
        }

        /// <summary>
        /// The scaling/placement preset that fits the area's setting; null without providers.
        /// </summary>
        [IgnoreDataMember]
        public LantavoScalingPlacementPreset EffectiveScalingPlacementPreset { get; private set; }

        public LantavoScalingPlacementSetting ScalingPlacementSetting { get; set; }

        /// <summary>
        /// Looks up the preset of the area's scaling and placement, once or, with force, again.
        /// </summary>
        public void CalculateEffectiveScalingPlacement(bool force)
        {
            if ((force || EffectiveScalingPlacementPreset == null) && ScalingPlacementSetting != null)
            {
                EffectiveScalingPlacementPreset = Providers?.ScalingPlacementPresetProvider?.ActiveListEntries.FirstOrDefault(x => x.Setting != null && x.Setting.ValueEquals(ScalingPlacementSetting, true));
            }
        }

        public void CopyContentFrom(LantavoJobArea other, LantavoCopyContentMode mode)
        {
            CopyMembersFrom(other, nameof(JobPanels));
            if (mode != LantavoCopyContentMode.ExceptJobPages)
            {
                JobPanels = other.JobPanels.ToList();
            }
        }
    }

    public class LantavoJobFinishing : LantavoModelBase
    {
        public int FoldingId { get; set; }

        public int ExitTray { get; set; }
    }

    public class LantavoJobPanel : LantavoModelBase
    {
        public List<LantavoJobObject> JobObjects { get; set; } = new List<LantavoJobObject>();

        public void CopyContentFrom(LantavoJobPanel other, LantavoCopyContentMode mode)
        {
            CopyMembersFrom(other, nameof(JobObjects));
        }
    }

    public class LantavoJobObject : LantavoModelBase
    {
        public LantavoProcessingStatuses Status { get; set; }

        public void CopyContentFrom(LantavoJobObject other, LantavoCopyContentMode mode)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// A job template as the template lists show it.
    /// </summary>
    public class LantavoJobTemplateSubset : LantavoModelBase
    {
        public static IEqualityComparer<LantavoJobTemplateSubset> IdComparer { get; } = LantavoTransformationComparer.Create<LantavoJobTemplateSubset, Guid>(x => x.Id);

        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        public LantavoTemplateType TemplateType { get; set; }

        public bool IsPrivate { get; set; }

        public int UserId { get; set; }

        public void CopyContentFrom(LantavoJobTemplateSubset other)
        {
            CopyMembersFrom(other);
        }
    }

    /// <summary>
    /// A job template: the job whose settings new jobs take.
    /// </summary>
    public class LantavoJobTemplate
    {
        public Guid Id { get; set; }

        public LantavoJobItem JobItem { get; set; }
    }

    /// <summary>
    /// Which template a new job is to be made from.
    /// </summary>
    public class LantavoTemplateRequestOption
    {
        public LantavoTemplateType RequestedTemplateType { get; set; }

        public Guid TemplateId { get; set; }

        public LantavoJobTypes JobType { get; set; }

        public bool CreateWorkingTemplate { get; set; }
    }

    /// <summary>
    /// The job templates a user may use.
    /// </summary>
    public interface ILantavoJobTemplateSubsetProvider
    {
        System.Collections.ObjectModel.ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; }

        event EventHandler<EventArgs> JobTemplateSubsetsChanged;
    }

    /// <summary>
    /// The accounting values of a job, by accounting tag. It is valid when the accounting
    /// validation provider accepts each value.
    /// </summary>
    public class LantavoAccountingSetting : LantavoModelBase
    {
        public static string ValidPropertyName => nameof(Valid);

        private bool _valid = true;

        public Dictionary<int, string> Values { get; set; } = new Dictionary<int, string>();

        [IgnoreDataMember]
        public ILantavoProviders Providers { get; set; }

        [IgnoreDataMember]
        public bool Valid { get => _valid; private set => Set(ref _valid, value); }

        public void CopyContentFrom(LantavoAccountingSetting other)
        {
            Values = new Dictionary<int, string>(other.Values);
            Refresh();
        }

        public void ClearContent()
        {
            Values = new Dictionary<int, string>();
            Refresh();
        }

        public void Refresh()
        {
            var validation = Providers?.AccountingValidationProvider;
            Valid = validation == null || Values.All(x => validation.AccountingValueValid(x.Value, x.Key));
        }
    }

    /// <summary>
    /// The details the graphics engine detects in a file.
    /// </summary>
    public class LantavoFileDetail
    {
        public string OriginalFileName { get; set; }

        public LantavoFileType FileType { get; set; }

        public string HashCode { get; set; }

        public long FileSizeInBytes { get; set; }

        public int TotalNumberOfPages { get; set; }

        public List<LantavoPageDetail> PageDetails { get; set; } = new List<LantavoPageDetail>();
    }

    public class LantavoPageDetail
    {
        public int PageIndex { get; set; }

        public LantavoInkedArea InkedArea { get; set; }

        public LantavoCorner LegendLocation { get; set; }
    }

    /// <summary>
    /// The part of a page that holds ink, in square millimetres.
    /// </summary>
    public class LantavoInkedArea
    {
        public double Area { get; set; }

        public void CopyContent(LantavoInkedArea other)
        {
            Area = other.Area;
        }
    }

    /// <summary>
    /// A set of jobs that a printing client is to print.
    /// </summary>
    public class LantavoPrintSet
    {
    }

    public class LantavoCostTrackingData
    {
    }

    public enum LantavoCancelType
    {
        Cancel,
        Abort
    }

    [Flags]
    public enum LantavoProcessingStatuses
    {
        None = 0,
        DataInitialized = 1
    }
}
