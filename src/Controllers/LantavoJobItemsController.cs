/*
 * Keeps one catalog entry per job key, holding the job item, working template, template id, target
 * id and the pending request id, and drives every change to those entries through the remote
 * service. A job is requested first: the entry is created with no job item and stamped with a
 * fresh CustomId, and the service's reply callback finds the entry by that id and fills it. Adding
 * files inserts placeholder pages, starts a file interaction per file and creates an interaction
 * card for it. Later service and engine callbacks attach numbered sub-steps to that card, which
 * run against the card's job file and file index. Host printer changes and log-off hand print jobs
 * to the job transfer manager as backups and rebuild them from those backups, while submitted jobs
 * leave their accounting values behind for the next job under the same key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoJobItemsController : LantavoController, ILantavoJobItemsController, ILantavoFileDetailsProvider
	{
		#region Variables

		private readonly ILantavoGraphicsEngineController _graphicsEngineController;

		private readonly ILantavoFileTransferController _fileTransferController;

		private readonly ILantavoUserAccountingController _userAccountingController;

		private readonly ILantavoSettingController _settingController;

		private readonly ILantavoFileSystemFactory _fileSystemFactory;

		private readonly ILantavoTargetController _targetController;

		private readonly ILantavoJobTransferManager _jobTransferManager;

		/// <summary>
		/// When true, the file-detail callbacks register a merge step at order 3, one step per page
		/// at order 4 + page index, and a final step at 4 + TotalNumberOfPages. When false, a
		/// single final step at order 3 merges the whole file at once.
		/// </summary>
		private readonly bool _addPagesSuccessively;

		/// <summary>
		/// Host printer as last seen by TargetController_PropertyChanged. It decides which jobs are
		/// backed up before a printer switch and on log-off, and which print type a job gets when
		/// none is given.
		/// </summary>
		private LantavoInstalledPrinter _hostPrinter;

		/// <summary>
		/// Main state, keyed by job key. _jobItemCatalog mirrors each entry's JobItem under the
		/// same key. AddOrUpdateJobInfo and RemoveJobInfo change both under _jobCatalogLock and
		/// trace when they find the two out of step.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo> _jobInfoCatalog;

		/// <summary>
		/// Copies of the accounting values of the last job submitted under each key.
		/// ApplyAccountingSetting puts them into the next empty job item built for that key.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, LantavoAccountingSetting> _accountingSettingCatalog;

		/// <summary>
		/// Backing store of JobItems, which wraps it read-only.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, LantavoJobItem> _jobItemCatalog;

		/// <summary>
		/// Interaction cards keyed by interaction id, one per running file interaction. A card is
		/// removed when its process completes, when its transfer is canceled or when its file is
		/// removed.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard> _interactionCatalog;

		/// <summary>
		/// Tail of the chain of file-adding batches. Each new batch is continued from it, so
		/// batches run one after another in call order.
		/// </summary>
		private Task _filesAddingTask;

		private readonly object _filesAddingTaskLock;

		private readonly object _jobCatalogLock;

		/// <summary>
		/// Guards the ordered insert of a constructed job file into its job item's JobFiles.
		/// </summary>
		private readonly object _jobFilesIndexLock;

		/// <summary>
		/// Runs the template subset refresh when the changes manager reports UpdateTemplateSubsets.
		/// The mapping is registered in the constructor's FinalizeConstructor call.
		/// </summary>
		private readonly LantavoTaskExecutionHelper _executorUpdateTemplateSubsets;

		private ILantavoMediaInfoController _mediaInfoController;

		private ILantavoScanAccountingController _scanAccountingController;

		private ILantavoProviders _providers;

		#endregion

		#region GraphicsEngineProvider

		private ILantavoGraphicsEngineProvider _graphicsEngineProvider;

		/// <summary>
		/// The setter unhooks the three handlers from the old provider before it hooks them to the
		/// new one. Assigning the same provider again therefore leaves exactly one subscription,
		/// and a replaced provider no longer reaches this controller.
		/// </summary>
		private ILantavoGraphicsEngineProvider GraphicsEngineProvider
		{
			get
			{
				return _graphicsEngineProvider;
			}
			set
			{
				if (_graphicsEngineProvider != null)
				{
					_graphicsEngineProvider.FileDetailsDone -= GraphicsEngineProvider_FileDetailsDone;
					_graphicsEngineProvider.FileDetailsInitialized -= GraphicsEngineProvider_FileDetailsInitialized;
					_graphicsEngineProvider.PageDetailAvailable -= GraphicsEngineProvider_PageDetailAvailable;
				}

				_graphicsEngineProvider = value;

				if (_graphicsEngineProvider != null)
				{
					_graphicsEngineProvider.FileDetailsDone += GraphicsEngineProvider_FileDetailsDone;
					_graphicsEngineProvider.FileDetailsInitialized += GraphicsEngineProvider_FileDetailsInitialized;
					_graphicsEngineProvider.PageDetailAvailable += GraphicsEngineProvider_PageDetailAvailable;
				}
			}
		}

		#endregion

		#region Events

		public event EventHandler<LantavoJobInfoChangedEventArgs> JobInfoChanged;

		private void OnJobInfoChanged(LantavoJobInfoChangedEventArgs e)
		{
			LantavoNewToolsPortable.Raise(JobInfoChanged, this, e);
		}

		public event EventHandler<LantavoJobItemChangedEventArgs> JobItemChanged;

		private void OnJobItemChanged(LantavoJobItemChangedEventArgs e)
		{
			LantavoNewToolsPortable.Raise(JobItemChanged, this, e);
		}

		public event EventHandler<EventArgs> JobTemplateSubsetsChanged;

		private void OnJobTemplateSubsetsChanged()
		{
			LantavoNewToolsPortable.Raise(JobTemplateSubsetsChanged, this, new EventArgs());
		}

		#endregion

		#region Constructor

		/// <summary>
		/// graphicsEngineController and jobTransferManager may be null. Without a transfer manager,
		/// every backup, restore and reconstruction step below is skipped.
		/// </summary>
		public LantavoJobItemsController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager,
			ILantavoConnectionController connectionController, ILantavoSettingController settingController,
			ILantavoTargetController targetController, ILantavoFileTransferController fileTransferController,
			ILantavoUserAccountingController userAccountingController, ILantavoMediaInfoController mediaInfoController, ILantavoFileSystemFactory fileSystemFactory,
			ILantavoGraphicsEngineController graphicsEngineController, ILantavoJobTransferManager jobTransferManager, ILantavoScanAccountingController scanAccountingController,
			bool addPagesSuccessively, ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController)
		{
			if (settingController == null)
			{
				throw new ArgumentNullException("settingController");
			}

			if (targetController == null)
			{
				throw new ArgumentNullException("targetController");
			}

			if (fileTransferController == null)
			{
				throw new ArgumentNullException("fileTransferController");
			}

			if (userAccountingController == null)
			{
				throw new ArgumentNullException("userAccountingController");
			}

			if (fileSystemFactory == null)
			{
				throw new ArgumentNullException("fileSystemFactory");
			}

			if (mediaInfoController == null)
			{
				throw new ArgumentNullException("mediaInfoController");
			}

			if (scanAccountingController == null)
			{
				throw new ArgumentNullException("scanAccountingController");
			}

			if (providers == null)
			{
				throw new ArgumentNullException("providers");
			}

			_settingController = settingController;
			_targetController = targetController;
			_fileTransferController = fileTransferController;
			_userAccountingController = userAccountingController;
			_fileSystemFactory = fileSystemFactory;
			_addPagesSuccessively = addPagesSuccessively;
			_mediaInfoController = mediaInfoController;
			_jobTransferManager = jobTransferManager;
			_scanAccountingController = scanAccountingController;
			_hostPrinter = null;
			_jobInfoCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerJobInfo>();
			_accountingSettingCatalog = new ConcurrentDictionary<Guid, LantavoAccountingSetting>();
			_jobItemCatalog = new ConcurrentDictionary<Guid, LantavoJobItem>();
			_interactionCatalog = new ConcurrentDictionary<Guid, LantavoJobItemsControllerInteractionCard>();

			_filesAddingTask = null;
			_filesAddingTaskLock = new object();
			_jobCatalogLock = new object();
			_jobFilesIndexLock = new object();

			// A live read-only view over _jobItemCatalog, so JobItems reflects later additions and
			// removals without copying.
			_jobItems = new ReadOnlyDictionary<Guid, LantavoJobItem>(_jobItemCatalog);

			_jobTemplates = new ObservableCollection<LantavoJobTemplateSubset>();

			// Upload events move a job file's PreparationStatus and PreparationProgress. The
			// transfer fills 0 to 50 percent, and the detail steps that follow finish the rest.
			_fileTransferController.FileInteractionReplyProcessed += FileTransferController_FileInteractionReplyProcessed;

			_fileTransferController.FileUploadSenderEvents.FileTransferInitiated += FileUploadSenderEvents_FileTransferInitiated;

			_fileTransferController.FileUploadSenderEvents.FileTransferBegun += FileUploadSenderEvents_FileTransferBegun;

			_fileTransferController.FileUploadSenderEvents.FileTransferEnded += FileUploadSenderEvents_FileTransferEnded;

			_fileTransferController.FileUploadSenderEvents.FileTransferProgressChanged += FileUploadSenderEvents_FileTransferProgressChanged;

			_targetController.TargetsChanged += TargetController_TargetsChanged;

			_targetController.PropertyChanged += TargetController_PropertyChanged;

			// HandleLogOffPending runs before log-off, to back up and drop the catalog while the
			// service is still reachable.
			ConnectionController.RegisterPreviewLogOffCallback(HandleLogOffPending);

			_mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

			_userAccountingController.AccountingFields.CollectionChanged += AccountingFields_CollectionChanged;

			_userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;

			// Newly added template settings can rebuild job items or apply templates to them; see
			// TemplateSettings_CollectionChanged.
			ConnectionController.ConnectionSetting.TemplateSettings.CollectionChanged += TemplateSettings_CollectionChanged;

			_providers = providers;

			// Registers this controller as the file details provider in the shared providers
			// bundle.
			_providers.FileDetailsProvider = this;

			_executorUpdateTemplateSubsets = new LantavoTaskExecutionHelper("JobItemsController-UpdateTemplateSubsets")
				.SetWorker(UpdateTemplatesViaExecutionHelperAsync);

			// The graphics engine is optional. When present, its provider is followed through
			// PropertyChanged, because the controller can swap it later.
			if (graphicsEngineController != null)
			{
				_graphicsEngineController = graphicsEngineController;
				_graphicsEngineController.PropertyChanged += GraphicsEngineController_PropertyChanged;
				GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
			}

			FinalizeConstructor(null,
				new ChangeDictionary
				{
					{ LantavoChanges.UpdateTemplateSubsets, _executorUpdateTemplateSubsets }
				});
		}

		#endregion

		#region Properties

		private readonly IReadOnlyDictionary<Guid, LantavoJobItem> _jobItems;

		public IReadOnlyDictionary<Guid, LantavoJobItem> JobItems
		{
			get
			{
				return _jobItems;
			}
		}

		private readonly ObservableCollection<LantavoJobTemplateSubset> _jobTemplates;

		public ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets
		{
			get
			{
				return _jobTemplates;
			}
		}

		#endregion

		#region Members

		#region JobInfo

		/// <summary>
		/// Returns the catalog entry through its read-only interface, or null for an unknown key.
		/// </summary>
		public ILantavoClientJobInfoReadOnly GetJobInfoOrNullByKey(Guid jobKey)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			if (!_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
			{
				return null;
			}

			return jobInfo;
		}

		public LantavoJobItem GetJobItemOrNullByKey(Guid jobKey)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			if (!_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
			{
				return null;
			}

			return jobInfo.JobItem;
		}

		#endregion

		#region JobItem: Construct

		/// <summary>
		/// Goes through RequestJobItemAsync, so the task completes only when the service reply has
		/// filled the entry, or with null after 30 seconds.
		/// </summary>
		public Task<LantavoJobItem> ConstructNewJobItemAsync(Guid jobKey, LantavoJobTypes jobType)
		{
			return RequestJobItemAsync(jobKey, jobType, null, null, LantavoTemplateType.Undefined, Guid.Empty, string.Empty);
		}

		/// <summary>
		/// Returns as soon as the request is sent. Until the reply arrives, the catalog holds an
		/// entry for the key whose JobItem is null.
		/// </summary>
		public void ConstructNewJobItem(Guid jobKey, LantavoJobTypes jobType)
		{
			RequestJobItem(jobKey, jobType, null, null, LantavoTemplateType.Undefined, Guid.Empty, string.Empty);
		}

		/// <summary>
		/// PrintMono plus a job item id makes RequestJobItem skip the new-job branch. The non-null
		/// onlyNotPrintedItems then selects the construct-from-existing call, and WorkingTemplate
		/// as the override type becomes that call's last flag.
		/// </summary>
		public void ConstructNewJobItemFromExisting(Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate)
		{
			RequestJobItem(jobKey, LantavoJobTypes.PrintMono, jobItemId, onlyNotPrintedItems, getLastJobTemplate == true ? LantavoTemplateType.WorkingTemplate : LantavoTemplateType.Undefined, Guid.Empty, securityToken);
		}

		#endregion

		#region JobItem: Open

		/// <summary>
		/// onlyNotPrintedItems is null here, so RequestJobItem takes its ServiceOpenJobItem branch.
		/// </summary>
		public void OpenJobItem(Guid jobKey, long jobItemId, string securityToken)
		{
			RequestJobItem(jobKey, LantavoJobTypes.PrintMono, jobItemId, null, LantavoTemplateType.Undefined, Guid.Empty, securityToken);
		}

		#endregion

		#region JobItem: Reset

		/// <summary>
		/// With no template id, the job restarts from the predefined template with Guid.Empty. With
		/// an id, that template is requested. Both are override types, so they win over the
		/// template settings RequestJobItem would otherwise use.
		/// </summary>
		public void ResetJobItem(Guid jobKey, LantavoJobTypes jobType, Guid? templateId)
		{
			var templateType = LantavoTemplateType.PredefinedTemplate;
			var templateGuid = Guid.Empty;
			if (templateId != null)
			{
				templateType = LantavoTemplateType.Template;
				templateGuid = templateId.Value;
			}

			RequestJobItem(jobKey, jobType, null, null, templateType, templateGuid, string.Empty);
		}

		#endregion

		#region JobItem: Remove

		/// <summary>
		/// Also deletes the key's backup and, if the item was reopened from the server, undoes that
		/// open.
		/// </summary>
		public void RemoveJobItemByKey(Guid jobKey)
		{
			RemoveJobInfo(jobKey, true, true);
		}

		#endregion

		#region JobItem: Target

		/// <summary>
		/// Setting TargetId on the entry also covers areas that arrive later, because
		/// SetTargetToJobAreas copies it from there. The working template is updated only when the
		/// entry already has a job item. An unknown key changes nothing.
		/// </summary>
		public void SetTargetForJobItemByKey(Guid jobKey, long targetId)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
			{
				jobInfo.TargetId = targetId;

				if (jobInfo.JobItem != null)
				{
					foreach (var jobArea in jobInfo.JobItem.AllJobAreas())
					{
						jobArea.TargetId = targetId;
					}

					if (jobInfo.WorkingTemplate != null)
					{
						foreach (var jobArea in jobInfo.WorkingTemplate.AllJobAreas())
						{
							jobArea.TargetId = targetId;
						}
					}
				}
			}
		}

		#endregion

		#region JobItem: Submit

		public bool SubmitJobItem(Guid jobKey, LantavoSubmissionMode submissionMode, Guid authenticationToken)
		{
			var submittedSuccessfully = false;
			// Storing in the queue is refused while secure file shredding is set.
			if (submissionMode == LantavoSubmissionMode.StoreInQueue && _settingController.Setting.HistoryQueueSetting.SecureFileShredding)
			{
				LantavoTracer.TraceWarning("Trying to store job while secure file shredding is active");

				return false;
			}

			LantavoJobItem jobItem;
			if (TryGetJobItemNotNull(jobKey, out jobItem))
			{
				// A job needs at least one page and one file before it is sent.
				if (jobItem.JobPages.Any() && jobItem.JobFiles.Any())
				{
					submittedSuccessfully = SubmitJobItem(jobItem, submissionMode, authenticationToken);

					if (submittedSuccessfully)
					{
						// Accounting is stored before RemoveJobInfo drops the entry, while the job
						// item is still reachable. The removal deletes the backup but does not
						// undo a reopen, since the submitted job replaces it.
						StoreAccountingSetting(jobKey, jobItem);
						RemoveJobInfo(jobKey, true, false);
					}

					LantavoTracer.TraceInfo("SubmitJob={0}, submitted={1}.", jobItem, submittedSuccessfully);
				}
				else
				{
					LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobPages/JobFiles)", jobItem, submittedSuccessfully);
				}
			}
			else
			{
				LantavoTracer.TraceWarning("SubmitJob={0}, submitted={1}. (no JobItem for JobKey={2})", jobItem, submittedSuccessfully, jobKey);
			}

			return submittedSuccessfully;
		}

		#endregion
		#region JobItem: Triggers

		/// <summary>
		/// Returns true once the files are queued, not when they are added. A job whose files were
		/// all excluded by extension still returns true. It returns false only when no job item
		/// exists and none could be built within the wait in RequestJobItemAsync.
		/// </summary>
		public async Task<bool> TriggerAddFilesToJobItemAsync(Guid jobKey, LantavoJobTypes jobType, IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobPage neighborJobPage)
		{
			LantavoJobItem jobItem;
			if (!TryGetJobItemNotNull(jobKey, out jobItem))
			{
				LantavoTracer.TraceWarning("JobItem not found, using new Print-job instead. JobKey = {0}", jobKey);
				// For an unspecified type, a color-capable host printer gives PrintColor and a
				// mono one PrintMono. Without a host printer the type stays Undefined.
				if (jobType == LantavoJobTypes.Undefined)
				{
					jobType = _hostPrinter == null ? LantavoJobTypes.Undefined :
						(_hostPrinter.PrinterDescription.SupportsColor ? LantavoJobTypes.PrintColor : LantavoJobTypes.PrintMono);
					LantavoTracer.TraceWarning("the job type of the new job was not specified. Derived type {0} from the host printer color capabilities. This selection might not reflect the restrictions set by RBAC!",
						jobType);
				}

				jobItem = await ConstructNewJobItemAsync(jobKey, jobType);
				if (jobItem == null)
				{
					LantavoTracer.TraceWarning("No new JobItem could be constructed. JobKey = {0}", jobKey);
					return false;
				}
			}

			if (fileInfos != null)
			{
				// Drops files whose extensions are in the exclusion list, matching on FullPath.
				var filteredFileInfos = LantavoSettingController.FilterAccordingFileExclusions(_settingController.Setting.FileFormatSetting.ExcludedFileExtensions, fileInfos, f => f.FullPath, false);

				if (filteredFileInfos.Any())
				{
					Guid templateId;
					LantavoJobItemsControllerJobInfo catalogJobInfo;
					// The entry's current TemplateId goes into the detection options of every file
					// in the batch.
					if (_jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo))
					{
						templateId = catalogJobInfo.TemplateId;
					}
					else
					{
						templateId = Guid.Empty;
						LantavoTracer.TraceWarning("TemplateId not found, using {1} instead. JobKey = {0}", jobKey, templateId);
					}

					// The lock makes reading and replacing _filesAddingTask one step for
					// concurrent callers. ContinueWith starts the next batch after the previous
					// one ends, even if it faulted, and Unwrap turns the task-returning
					// continuation into a task for the batch itself.
					lock (_filesAddingTaskLock)
					{
						if (_filesAddingTask == null)
						{
							_filesAddingTask = InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage);
						}
						else
						{
							_filesAddingTask = _filesAddingTask.ContinueWith(completedTask =>
								InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage)).Unwrap();
						}
					}
				}

				// Counts excluded files on the job item; for example, 5 files with 2 excluded add
				// 2.
				jobItem.ExcludedCount += fileInfos.Count() - filteredFileInfos.Count();
			}

			return true;
		}

		#endregion
		#region JobItem: Delete

		/// <summary>
		/// Only files whose JobItem has this job's Id are detached. JobItem is cleared under the
		/// file's own lock, the same lock the interaction sub-steps take. All passed files then go
		/// to HandleJobFilesRemoval, not only the matching ones. Returns true whenever the job key
		/// has a job item.
		/// </summary>
		public bool DeleteJobFilesFromJobItem(Guid jobKey, IEnumerable<LantavoJobFile> jobFiles)
		{
			LantavoJobItem jobItem;
			if (TryGetJobItemNotNull(jobKey, out jobItem))
			{
				if (jobFiles != null)
				{
					foreach (var jobFile in jobFiles.Where(jf => jf != null && jf.JobItem != null && jf.JobItem.Id == jobItem.Id))
					{
						lock (jobFile)
						{
							jobFile.JobItem = null;
						}
					}

					HandleJobFilesRemoval(jobFiles);
				}

				return true;
			}

			return false;
		}
		#endregion

		#region Service Callback: JobItem

		/// <summary>
		/// Reply to RequestJobItem. The work runs on the dispatcher, and the call waits for it.
		/// </summary>
		public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
		{
			if (templateId == Guid.Empty)
			{
				LantavoTracer.TraceError("The templateId of the requested job with the customId {0} is Guid.Empty.", customId);
			}

			if (templateJob != null)
			{
				if ((templateJob.JobFiles == null) || (templateJob.JobFiles.Count != 1))
				{
					LantavoTracer.TraceError("A template must have exactly one file but has {0}.", templateJob.JobFiles == null ? 0 : templateJob.JobFiles.Count);
				}
			}

			LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
			{
				lock (_jobCatalogLock)
				{
					// The entry is found by the CustomId stamped by the newest request. Clearing
					// it means a repeated reply finds nothing. A reply to an older request, whose
					// id was overwritten by a newer one, is dropped because no entry matches.
					var guids = _jobInfoCatalog.GetKeys(x => x.CustomId == customId);
					foreach (var guid in guids)
					{
						_jobInfoCatalog[guid].CustomId = null;
					}

					var keyCount = guids.Count();
					if (keyCount > 0)
					{
						if (keyCount > 1)
						{
							LantavoTracer.TraceThisCannotHappen("{1} jobs found for CustomId '{0}'. (Taking first.)", customId, keyCount);
						}

						var jobKey = guids.First();

						// Stored accounting is applied only to a job item without pages. The job
						// item's resulting accounting is then copied into the template job.
						if (jobItem != null && !jobItem.JobPages.Any())
						{
							ApplyAccountingSetting(jobKey, jobItem);

							if ((templateJob != null) && (jobItem.AccountingSetting != null))
							{
								ApplyAccountingSetting(jobItem.AccountingSetting, templateJob);
								jobItem.AccountingSetting.Refresh();
							}
						}

						// While secured print is enforced, an Undefined secure printing mode
						// becomes Password on both the job item and the template job.
						if (_userAccountingController.EnforceSecuredPrint)
						{
							if (jobItem != null && jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Undefined)
							{
								jobItem.SecurePrintingMode = LantavoSecurePrintingMode.Password;
							}
							if (templateJob != null && templateJob.SecurePrintingMode == LantavoSecurePrintingMode.Undefined)
							{
								templateJob.SecurePrintingMode = LantavoSecurePrintingMode.Password;
							}
						}

						// Adding the item before the loops below means files are marked finished
						// only on items that are in the catalog.
						AddOrUpdateJobInfo(jobKey, jobItem, templateId, templateJob, result);

						if (jobItem != null)
						{
							foreach (var jobFile in jobItem.JobFiles)
							{
								jobFile.SetPreparationStatusFinished();
							}

							foreach (var jobArea in jobItem.AllJobAreas())
							{
								jobArea.UpdateUnitaryPrintQualitySetting();
							}
						}
					}
				}
			}).WaitNotWithoutTracing();
		}

		/// <summary>
		/// Called when the service has built the job file for an interaction. Its step at order 1
		/// gives the file the card's file index, restores backup values and inserts the file in
		/// index order.
		/// </summary>
		public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
		{
			var errorString = string.Empty;
			errorString += customId.HasValue ? string.Empty :
				LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => customId));
			errorString += jobFile != null ? string.Empty :
				LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => jobFile));
			if (!string.IsNullOrEmpty(errorString))
			{
				LantavoTracer.TraceThisCannotHappen(errorString.FlatLine());

				return;
			}

			#region jobKey

			var jobKey = customId.Value;
			#endregion

			#region interaction

			// Binds the file to the card once, so the card's later steps all act on this file.
			SetJobFileForFileInteraction(interactionId, jobFile);

			#endregion

			#region SubProcess

			AddSubProcessForFileInteraction(interactionId, false, 1, (jf, fi) =>
			{
				jf.FileIndex = (short)fi;
				jf.PreparationProgress = 0;
				jf.PreparationStatus = LantavoPreparationStatuses.Initial;

				LantavoJobItem jobItem;
				if (TryGetJobItemNotNull(jobKey, out jobItem))
				{
					var gotBackup = CopyContentFromBackup(jobKey, fi, jf, null);
					SetTargetToJobAreas(jobKey, jf.AllJobAreas());

					lock (_jobFilesIndexLock)
					{
						// Inserting before the first file with a larger FileIndex keeps JobFiles
						// sorted even when interactions finish out of order. For example, with
						// indexes 0 and 2 present, file 1 goes where 2 was.
						var jobFileAfterThis = jobItem.JobFiles.FirstOrDefault(x => x.FileIndex > jf.FileIndex);
						if (jobFileAfterThis != null)
						{
							var jobFileAfterThisIndex = jobItem.JobFiles.IndexOf(jobFileAfterThis);
							jobItem.JobFiles.Insert(jobFileAfterThisIndex, jf);
						}
						else
						{
							jobItem.JobFiles.Add(jf);
						}
					}

					ReorderDuringReconstruction(jf.JobItem, gotBackup);

					lock (jf)
					{
						// The placeholder page inserted for this file index is merged into the
						// file. If no page carries that index, the file is detached by clearing
						// JobItem.
						if (jf.JobItem != null && jf.JobItem.JobPages != null)
						{
							var jobPage = jf.JobItem
								.JobPages.FirstOrDefault(x => x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);
							if (jobPage != null)
							{
								jf.MergeJobPageIntoJobFile(jobPage, null);
							}
							else
							{
								jf.JobItem = null;
							}
						}
					}
				}
				else
				{
					LantavoTracer.TraceInfo("Couldn't find the JobItem for job key {0}", jobKey);
				}
			});

			#endregion
		}

		public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
		{
			var errorString = string.Empty;
			errorString += customId.HasValue ? string.Empty :
				LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => customId));
			errorString += jobFile != null ? string.Empty :
				LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => jobFile));
			if (!string.IsNullOrEmpty(errorString))
			{
				LantavoTracer.TraceThisCannotHappen(errorString.FlatLine());

				return;
			}

			#region jobKey

			var jobKey = customId.Value;

			#endregion

			#region SubProcess

			// Without successive page adding there is nothing to do here; the whole file is merged
			// at the final step.
			if (_addPagesSuccessively)
			{
				AddSubProcessForFileInteraction(interactionId, false, 3, (jf, fi) =>
				{
					lock (jf)
					{
						if (jf.JobItem != null)
						{
							// Backup values are copied into the service-supplied file and its
							// pages before the merge, so the merge carries them over.
							var gotBackup = CopyContentFromBackup(jobKey, fi, jobFile, jobFile.JobPages);
							SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

							jf.MergeJobFileIntoJobFile(jobFile);

							ReorderDuringReconstruction(jf.JobItem, gotBackup);
						}
					}
				});

				// Registers an empty step at each page's order number 4 + i. For example, three
				// page details give steps 4, 5 and 6.
				for (var i = 0; i < jobFile.FileDetail.PageDetails.Count; i++)
				{
					AddSubProcessForFileInteraction(interactionId, false, 4 + i, (jf, fi) =>
					{
					});
				}
			}

			#endregion
		}

		public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile)
		{
			try
			{
				var errorString = string.Empty;
				errorString += customId.HasValue ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => customId));
				errorString += jobFile != null ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => jobFile));
				if (!string.IsNullOrEmpty(errorString))
				{
					LantavoTracer.TraceThisCannotHappen(errorString.FlatLine());

					return;
				}

				#region jobKey

				var jobKey = customId.Value;

				#endregion

				// Areas of the service-supplied file get the entry's target before any step merges
				// them.
				SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

				#region SubProcess

				if (_addPagesSuccessively)
				{
					// The final step follows all page steps; for example, 5 pages put it at 9,
					// after 4 to 8.
					AddSubProcessForFileInteraction(interactionId, true, 4 + jobFile.FileDetail.TotalNumberOfPages, (jf, fi) =>
					{
						lock (jf)
						{
							if (jf.JobItem != null)
							{
								// Reconstruction values already on the local file are copied into
								// the incoming detail: the original file name, and the inked area
								// and legend location of each page. The incoming detail then
								// replaces the local one, so these values survive.
								CopyFileDetailPropertiesForJobReconstruction(jobFile, jf);
								jf.FileDetail = jobFile.FileDetail;
								foreach (var jobPage in jf.JobPages)
								{
									jobPage.RefreshPageDetail();
								}
								foreach (var jobArea in jf.AllJobAreas())
								{
									jobArea.Providers = _providers;
									jobArea.UpdateUnitaryPrintQualitySetting();
								}

								if (!jf.SetPreparationStatusFinished())
								{
									LantavoTracer.TraceThisCannotHappen("PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
										LantavoPreparationStatuses.Finished, jf.PreparationStatus, jf.PreparationProgress, jf);
								}

								// A page with an inked area of zero triggers the extended size
								// detection.
								if (jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
								{
									RequestExtendedFileSizeDetection(jf);
								}
							}
							else
							{
								jf.SetProvidersRecursively(_providers);
								jf.InitializeManuallyRecursively();
							}
						}

						// A file type the engine cannot handle either marks the file's placeholder
						// page as failed or, with no placeholder, detaches the file.
						if (jf.FileDetail != null && jf.FileDetail.FileType == LantavoFileType.Unknown)
						{
							lock (jf)
							{
								var jobPage = jf.JobItem?.JobPages.FirstOrDefault(x => x.PlaceholderSetting != null && x.PlaceholderSetting.FileIndex == jf.FileIndex);
								if (jobPage == null)
								{
									jf.JobItem = null;
								}
								else
								{
									jobPage.PlaceholderSetting.SetStatus(LantavoPlaceholderStatus.Failed, LantavoPlaceholderError.FileTypeNotSupportedByEngine);
									jf.PreparationStatus = LantavoPreparationStatuses.QualificationDone;
								}
							}
						}
					});
				}
				else
				{
					// Whole-file mode: one final step at order 3 gives the item its providers,
					// restores backup values into the incoming pages, merges the file and finishes
					// it.
					AddSubProcessForFileInteraction(interactionId, true, 3, (jf, fi) =>
					{
						lock (jf)
						{
							if (jf.JobItem != null)
							{
								// In this mode providers are set on the whole job item, not only
								// on the file.
								jf.JobItem.SetProvidersRecursively(_providers);
								jf.JobItem.InitializeManuallyRecursively();

								var gotBackup = CopyContentFromBackup(jobKey, fi, null, jobFile.JobPages);
								SetTargetToJobAreas(jobKey, jobFile.AllJobAreas());

								jf.MergeJobFileIntoJobFile(jobFile);

								ReorderDuringReconstruction(jf.JobItem, gotBackup);

								if (!jf.SetPreparationStatusFinished())
								{
									LantavoTracer.TraceThisCannotHappen("PreparationStatus cannot be set to {0} from {1}/{2}. file: {3}",
										LantavoPreparationStatuses.Finished, jf.PreparationStatus, jf.PreparationProgress, jf);
								}

								if (jf.JobPages.Any(x => x.IsInkedArea && x.PageDetail.InkedArea.Area == 0))
								{
									RequestExtendedFileSizeDetection(jf);
								}
							}
							else
							{
								jf.SetProvidersRecursively(_providers);
								jf.InitializeManuallyRecursively();
							}
						}
					});
				}

				#endregion
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// One page of a file in successive mode. The step's order number 4 +
		/// indexWithinPageDetails matches the slot registered by
		/// ServiceCallbackHandleFileDetailInitialized.
		/// </summary>
		public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails)
		{
			try
			{
				var errorString = string.Empty;
				errorString += customId.HasValue ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => customId));
				errorString += jobPage != null ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => jobPage));
				errorString += pageDetail != null ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => pageDetail));
				if (!string.IsNullOrEmpty(errorString))
				{
					LantavoTracer.TraceThisCannotHappen(errorString.FlatLine());

					return;
				}

				#region SubProcess

				if (_addPagesSuccessively)
				{
					AddSubProcessForFileInteraction(interactionId, false, 4 + indexWithinPageDetails, (jf, fi) =>
					{
						if (jobPage != null)
						{
							jobPage.SetProvidersRecursively(_providers);
							jobPage.InitializeManuallyRecursively();
						}

						lock (jf)
						{
							if (jf.JobItem != null)
							{
								jf.MergeJobPageIntoJobFile(jobPage, pageDetail);
								jobPage.RefreshPageDetail();

								// customId is the job key, used here to look up the backup and the
								// target.
								var gotBackup = CopyContentFromBackup(customId.Value, fi, null, new[] { jobPage });
								SetTargetToJobAreas(customId.Value, jobPage.JobAreas);
								ReorderDuringReconstruction(jf.JobItem, gotBackup);

								foreach (var jobArea in jobPage.JobAreas)
								{
									jobArea.CalculateEffectiveScalingPlacement(false);
								}
							}
						}
					});
				}

				#endregion
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Runs detection in the client engine for the service. Without an engine provider, the
		/// exception is traced rather than passed to the caller.
		/// </summary>
		public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor)
		{
			try
			{
				var errorString = string.Empty;
				errorString += customId.HasValue ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => customId));
				errorString += fileInfoBasic != null ? string.Empty :
					LantavoTracer.Format("'{0}' is null.\n", LantavoNewToolsPortable.GetMemberName(() => fileInfoBasic));
				if (!string.IsNullOrEmpty(errorString))
				{
					LantavoTracer.TraceThisCannotHappen(errorString.FlatLine());

					return;
				}

				if (GraphicsEngineProvider == null)
				{
					throw new InvalidOperationException("Graphics engine provider is null");
				}

				GraphicsEngineProvider.CalculateFileDetails(interactionId, customId, fileInfoBasic, isExtended, detectColor);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds)
		{
			try
			{
				if (GraphicsEngineProvider == null)
				{
					throw new InvalidOperationException("Graphics engine provider is null");
				}

				// A null or empty id list sends no cancel.
				if (interactionIds != null && interactionIds.Any())
				{
					GraphicsEngineProvider.CancelFileDetailCalculation(interactionIds);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		#region JobItem: Inquiry

		/// <summary>
		/// Adapts the query of a job item subset over a call of the ( WCF ) service and will adapt the return for a job item subset with the right providers.
		/// </summary>
		/// <param name="jobId">The job id the query will use for its query.</param>
		/// <returns>The job item subset.</returns>
		public LantavoJobItemSubset GetJobItemSubset(long jobId)
		{
			return CommunicationContext.Execute(service =>
			{
				var retValue = service.ServiceGetJobItemSubset(jobId);

				if (_providers != null)
				{
					retValue.SetProvidersRecursively(_providers);
					retValue.InitializeManuallyRecursively();
				}
				else
				{
					LantavoTracer.TraceWarning("Providers are not set!");
				}

				return retValue;
			}, "service.ServiceGetJobItemSubset(jobId)", "GetJobItemSubset");
		}

		#endregion

		#region Template

		/// <summary>
		/// Returns the service's result unchanged.
		/// </summary>
		public bool UpdateTemplate(Guid templateId, LantavoJobItem templateJob)
		{
			return CommunicationContext.Execute(service =>
				service.ServiceUpdateTemplate(templateId, templateJob), "service.ServiceUpdateTemplate(templateId, jobTemplate)", "UpdateTemplate");
		}

		/// <summary>
		/// pageIndex stays -1 when no reference page is given or the page is not in this job
		/// (IndexOf gives -1). Returns Guid.Empty when the key has no job item or the call fails
		/// with a CommunicationException.
		/// </summary>
		public Guid CreateTemplateFromJob(Guid jobKey, string displayName, LantavoJobPage referencePage, int userId, bool isPrivate)
		{
			LantavoJobItem jobItem;
			var result = Guid.Empty;
			if (TryGetJobItemNotNull(jobKey, out jobItem))
			{
				try
				{
					var pageIndex = -1;
					if (referencePage != null)
					{
						pageIndex = jobItem.JobPages.IndexOf(referencePage);
					}

					result = CommunicationContext.ExecuteNoCatch(service =>
						service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userId, isPrivate),
						"service.ServiceCreateTemplate(jobItem, pageIndex, displayName, userId, isPrivate)", "CreateTemplateFromJob");
				}
				catch (CommunicationException e)
				{
					LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");
				}
			}

			return result;
		}

		public Guid CreateTemplateFromWorkingTemplate(Guid jobKey, string displayName, int userId, bool isPrivate)
		{
			LantavoJobItemsControllerJobInfo catalogJobInfo;
			var result = Guid.Empty;
			if (_jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo) && catalogJobInfo.WorkingTemplate != null)
			{
				// The job's current settings, pages excepted, are copied into the working template
				// first, so the new template reflects the job as edited.
				catalogJobInfo.WorkingTemplate.CopyContentFrom(catalogJobInfo.JobItem, LantavoCopyContentMode.ExceptJobPages, true);

				try
				{
					result = CommunicationContext.ExecuteNoCatch(service =>
						service.ServiceCreateTemplate(catalogJobInfo.WorkingTemplate, -1, displayName, userId, isPrivate),
						"service.ServiceCreateTemplate(catalogJobInfo.WorkingTemplate, -1, displayName, userId, isPrivate)", "CreateTemplateFromWorkingTemplate");
				}
				catch (CommunicationException e)
				{
					LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");
				}
			}

			return result;
		}

		public void DeleteTemplate(Guid templateId)
		{
			CommunicationContext.ExecuteNoCatch(service => service.ServiceDeleteTemplate(templateId), "service.ServiceDeleteTemplate(templateId)", "DeleteTemplate");
		}

		public void RenameTemplate(Guid templateId, string newName)
		{
			CommunicationContext.ExecuteNoCatch(service => service.ServiceRenameTemplate(templateId, newName), "service.ServiceRenameTemplate(templateId, newName)", "RenameTemplate");
		}

		public void SetTemplatePrivacy(Guid templateId, bool isPrivate)
		{
			CommunicationContext.ExecuteNoCatch(service => service.ServiceSetTemplatePrivacy(templateId, isPrivate), "service.ServiceSetTemplatePrivacy(templateId, isPrivate)", "SetTemplatePrivacy");
		}

		public void RequestExtendedFileDetails(LantavoJobFile jobFile)
		{
			if (jobFile == null)
			{
				throw new ArgumentNullException("jobFile");
			}

			RequestExtendedFileSizeDetection(jobFile);
		}

		public void RequestExtendedFileDetails(LantavoJobPage jobPage)
		{
			if (jobPage == null)
			{
				throw new ArgumentNullException("jobPage");
			}

			if (jobPage.JobFile == null)
			{
				throw new ArgumentException("JobFile cannot be null.", "jobPage");
			}

			RequestExtendedFileSizeDetection(jobPage.JobFile);
		}



		/// <summary>
		/// With modifyExistingPages false the page list is empty. Only job-level settings and the
		/// working template change, and existing pages keep their content.
		/// </summary>
		public void ApplyTemplate(Guid jobKey, Guid templateId, bool modifyExistingPages, bool createWorkingTemplate)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			bool contains;
			lock (_jobCatalogLock)
			{
				contains = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo);
			}

			if (contains)
			{
				var pages = new List<LantavoJobPage>();
				if (modifyExistingPages)
				{
					pages.AddRange(jobInfo.JobItem.AllJobPages());
				}

				ApplyTemplate(jobKey, templateId, pages, createWorkingTemplate);
			}
		}

		/// <summary>
		/// Fetches the template, with providers set, and applies it to the entry for jobKey. A
		/// missing template leaves the job unchanged.
		/// </summary>
		public void ApplyTemplate(Guid jobKey, Guid templateId, IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate)
		{
			if (pagesToModify == null)
			{
				throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => pagesToModify));
			}

			LantavoJobItemsControllerJobInfo catalogJobInfo;
			bool contains;
			lock (_jobCatalogLock)
			{
				contains = _jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo);
			}

			if (contains)
			{
				var jobTemplate =
					CommunicationContext.Execute(service =>
					{
						var template = service.ServiceGetTemplate(templateId, createWorkingTemplate);
						var templateItem = template == null ? null : template.JobItem;
						if (_providers != null && templateItem != null)
						{
							templateItem.SetProvidersRecursively(_providers);
							templateItem.InitializeManuallyRecursively();
						}
						else
						{
							LantavoTracer.TraceWarning("Providers are not set!");
						}

						return template;
					}, "service.ServiceGetTemplate(templateId, createWorkingTemplate)", "ApplyTemplate");

				if (jobTemplate == null)
				{
					LantavoTracer.TraceWarning("Template {0} not found, the job keeps its template. JobKey = {1}", templateId, jobKey);
					return;
				}

				// The old working template is retired on the server before TemplateId switches to
				// the new template.
				CommunicationContext.Execute(service => service.ServiceRetireWorkingTemplate(catalogJobInfo.TemplateId), "service.ServiceRetireWorkingTemplate(catalogJobInfo.TemplateId)", "ApplyTemplate");

				catalogJobInfo.TemplateId = jobTemplate.Id;

				// The template's first file supplies page content; the job reply callback traces
				// templates that do not have exactly one file.
				var templateJobFile = jobTemplate.JobItem.JobFiles.First();

				foreach (var jobPage in pagesToModify)
				{
					jobPage.CopyUnitaryContentFrom(templateJobFile);

					foreach (var jobArea in jobPage.JobAreas)
					{
						jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
					}
				}

				// CopyContentFrom overwrites JobType, so the original type is put back: applying a
				// template never changes the job's type.
				var originalJobType = catalogJobInfo.JobItem.JobType;

				catalogJobInfo.JobItem.CopyContentFrom(jobTemplate.JobItem, LantavoCopyContentMode.ExceptJobPages, true);
				catalogJobInfo.JobItem.JobType = originalJobType;

				// Unlike the job item, the working template takes the template's pages too. Its
				// scan settings and page content then come from the template file, with calculated
				// adaptive values cleared.
				catalogJobInfo.WorkingTemplate.CopyContentFrom(jobTemplate.JobItem, LantavoCopyContentMode.AlsoJobPages, true);

				foreach (var jobFile in catalogJobInfo.WorkingTemplate.JobFiles)
				{
					if (jobFile.ScanSetting != null && templateJobFile.ScanSetting != null)
					{
						jobFile.ScanSetting.CopyContentFrom(templateJobFile.ScanSetting);
						jobFile.ScanSetting.ClearCalculatedAdaptiveValues();
					}

					foreach (var jobPage in jobFile.JobPages)
					{
						jobPage.CopyUnitaryContentFrom(templateJobFile);
					}

					foreach (var jobArea in jobFile.AllJobAreas())
					{
						jobArea.PrintQualitySetting.ClearCalculatedAdaptiveValues();
					}
				}
			}
		}

		#endregion

		#region AccountingSetting

		/// <summary>
		/// The next job items built start without reused accounting values.
		/// </summary>
		public void ResetAccountingSetting()
		{
			lock (_jobCatalogLock)
			{
				_accountingSettingCatalog.Clear();
			}
		}

		#endregion

		#region FileList

		/// <summary>
		/// A null input gives null, which TriggerAddFilesToJobItemAsync treats as no files.
		/// </summary>
		public List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths)
		{
			if (filePaths != null)
			{
				return filePaths
					.Select(x => _fileSystemFactory.CreateFileInfo(x))
					.ToList();
			}
			else
			{
				return null;
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Copies from source into target. A null source file name never overwrites the target's,
		/// and a missing target name becomes an empty string. Page details are matched by
		/// PageIndex. The job file's OriginalFileName is copied in every case where both files
		/// exist, null included.
		/// </summary>
		private static void CopyFileDetailPropertiesForJobReconstruction(LantavoJobFile target, LantavoJobFile source)
		{
			if (source == null || target == null)
			{
				return;
			}

			var sourceFileDetail = source.FileDetail;
			var targetFileDetail = target.FileDetail;

			if (sourceFileDetail != null && targetFileDetail != null)
			{
				var originalFileName = sourceFileDetail.OriginalFileName;
				if (originalFileName != null)
				{
					targetFileDetail.OriginalFileName = originalFileName;
				}
				else
				{
					LantavoTracer.TraceWarning("'sourceFileDetail.OriginalFileName' is null. Does not get applied to 'targetFileDetail.OriginalFileName'.");

					if (targetFileDetail.OriginalFileName == null)
					{
						targetFileDetail.OriginalFileName = string.Empty;
						LantavoTracer.TraceWarning("'targetFileDetail.OriginalFileName' is null. Set to String.Empty now.");
					}
				}

				foreach (var targetPage in targetFileDetail.PageDetails)
				{
					var sourcePage = sourceFileDetail.PageDetails.FirstOrDefault(x => x.PageIndex == targetPage.PageIndex);

					CopyPageDetailPropertiesForJobReconstruction(targetPage, sourcePage);
				}
			}

			target.OriginalFileName = source.OriginalFileName;
		}

		private static void CopyPageDetailPropertiesForJobReconstruction(LantavoPageDetail target, LantavoPageDetail source)
		{
			if (source == null || target == null)
			{
				return;
			}

			// Only set values are copied: an inked area above zero and a defined legend corner.
			// Unset source values never overwrite target values.
			if (source.InkedArea.Area > 0)
			{
				target.InkedArea.CopyContent(source.InkedArea);
			}

			if (source.LegendLocation != LantavoCorner.Undefined)
			{
				target.LegendLocation = source.LegendLocation;
			}
		}

		/// <summary>
		/// Returns whether the transfer manager holds a backup job for the key. It stays true even
		/// when no backup file has the index, so callers still reorder. The backup file is matched
		/// by FileIndex and each page by PageIndex.
		/// </summary>
		private bool CopyContentFromBackup(Guid jobKey, int fileIndex, LantavoJobFile jobFile, IEnumerable<LantavoJobPage> jobPages)
		{
			bool gotBackup;
			LantavoJobItem backupJob = null;

			gotBackup = _jobTransferManager != null && _jobTransferManager.TryGetJobForBackup(jobKey, out backupJob);

			if (gotBackup)
			{
				var backupFile = backupJob.JobFiles.SingleOrFirstOrDefault(f => f.FileIndex == fileIndex
					, f => LantavoTracer.TraceThisCannotHappen("More than one file has {0}.", f.GetMemberNameAndValue(x => x.FileIndex)));
				if (backupFile == null)
				{
					LantavoTracer.TraceThisCannotHappen("No file has FileIndex {0}.", fileIndex);

					return gotBackup;
				}

				if (jobFile != null)
				{
					jobFile.CopyContentFrom(backupFile, LantavoCopyContentMode.Reconstruction);
					CopyFileDetailPropertiesForJobReconstruction(jobFile, backupFile);
				}

				if (jobPages != null)
				{
					foreach (var jobPage in jobPages)
					{
						var backupPage = backupFile.JobPages.SingleOrFirstOrDefault(p => p.PageIndex == jobPage.PageIndex
							, p => LantavoTracer.TraceThisCannotHappen("More than one page has {0}.", p.GetMemberNameAndValue(x => x.PageIndex)));
						if (backupPage != null)
						{
							// Only the first area, panel and object of each page are restored.
							// Each page and its backup need at least one of each, or the indexing
							// throws.
							var jobArea = jobPage.JobAreas[0];
							var backupJobArea = backupPage.JobAreas[0];
							var jobPanel = jobArea.JobPanels[0];
							var backupJobPanel = backupJobArea.JobPanels[0];
							var jobObject = jobPanel.JobObjects[0];
							var backupJobObject = backupJobPanel.JobObjects[0];

							jobPage.CopyContentFrom(backupPage, LantavoCopyContentMode.Reconstruction);
							CopyPageDetailPropertiesForJobReconstruction(jobPage.PageDetail, backupPage.PageDetail);

							jobArea.CopyContentFrom(backupJobArea, LantavoCopyContentMode.Reconstruction);
							jobPanel.CopyContentFrom(backupJobPanel, LantavoCopyContentMode.Reconstruction);
							jobObject.CopyContentFrom(backupJobObject, LantavoCopyContentMode.Reconstruction);

							CopyContentFromBackup(jobArea, backupJobArea);
						}
					}
				}
			}

			return gotBackup;
		}

		/// <summary>
		/// Copies the area settings that reconstruction keeps: media, print mode, stamp, requested
		/// feeder, folding and exit tray.
		/// </summary>
		private static void CopyContentFromBackup(LantavoJobArea jobArea, LantavoJobArea backupJobArea)
		{
			jobArea.MediaIdentifier.UpdateFrom(backupJobArea.MediaIdentifier);
			jobArea.PrintModeIdentifier.UpdateFrom(backupJobArea.PrintModeIdentifier);

			jobArea.StampId = backupJobArea.StampId;
			jobArea.RequestedFeederMediaSizeId = backupJobArea.RequestedFeederMediaSizeId;
			jobArea.RequestedFeederType = backupJobArea.RequestedFeederType;
			jobArea.Finishing.FoldingId = backupJobArea.Finishing.FoldingId;
			jobArea.Finishing.ExitTray = backupJobArea.Finishing.ExitTray;
		}

		/// <summary>
		/// Gives each area the entry's TargetId. An unknown key leaves the areas unchanged.
		/// </summary>
		private void SetTargetToJobAreas(Guid jobKey, IEnumerable<LantavoJobArea> jobAreas)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
			{
				foreach (var jobArea in jobAreas)
				{
					jobArea.TargetId = jobInfo.TargetId;
				}
			}
		}

		private bool SubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
		{
			if (jobItem != null)
			{
				jobItem.CalculateDefaultJobTitle();
				var jobFiles = jobItem.JobFiles.ToArray();
				// Files are renumbered 0..n-1 in list order before sending; for example, indexes
				// 0, 3 and 5 become 0, 1 and 2.
				for (short i = 0; i < jobFiles.Length; i++)
				{
					jobFiles[i].FileIndex = i;
				}

				return DoSubmitJob(jobItem, submissionMode, authenticationToken);
			}

			LantavoTracer.TraceWarning("Could not submit the job, because the job item was null.");

			return false;
		}

		/// <summary>
		/// Copy jobs go through scan accounting before submission. Returns false when the service
		/// call fails with a CommunicationException, so SubmitJobItem keeps the entry.
		/// </summary>
		protected virtual bool DoSubmitJob(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
		{
			if (jobItem != null)
			{
				if (jobItem != null && jobItem.JobType.HasAny(LantavoJobTypes.PerformCopying))
				{
					_scanAccountingController.DoScanAccounting(jobItem);
				}

				try
				{
					CommunicationContext.ExecuteNoCatch(
						service => service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken),
						"service.ServiceSubmitJobItem(jobItem, submissionMode, authenticationToken)", "DoSubmitJob");

					LantavoTracer.TraceInfo("Successfully submitted the job \"{0}\" with id {1} ({2} pages).", jobItem.JobTitle, jobItem.Id, jobItem.JobPages.Count);
				}
				catch (CommunicationException e)
				{
					LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");

					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Undoes a server-side open of a reopened job. Returns false for null or on a
		/// CommunicationException.
		/// </summary>
		private bool CloseJobItem(LantavoJobItem jobItem)
		{
			if (jobItem != null)
			{
				try
				{
					CommunicationContext.ExecuteNoCatch(service => service.ServiceUndoOpenJobItem(jobItem.Id), "service.ServiceUndoOpenJobItem(jobItem.Id)", "CloseJobItem");
				}
				catch (CommunicationException e)
				{
					LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");

					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Resets or creates the entry with no job item, which drops and cleans up any previous
		/// item at once, and stamps it with a new CustomId for the reply to match. Returns false
		/// when logged off or when the call fails; the entry then stays without a job item.
		/// </summary>
		private bool RequestJobItem(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken)
		{
			var newCustomId = Guid.NewGuid();

			lock (_jobCatalogLock)
			{
				AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.NoError);

				_jobInfoCatalog[jobKey].CustomId = newCustomId;
			}

			bool requested;

			if (ConnectionController.IsLoggedOn)
			{
				try
				{
					// A new job is built when there is no job item id or the type lacks the
					// PrintMono flag. Otherwise the existing job is rebuilt or opened.
					if (!jobItemId.HasValue || !jobType.HasFlag(LantavoJobTypes.PrintMono))
					{
						var templateOptions = new LantavoTemplateRequestOption();

						// The template type is resolved in order of precedence. The first template
						// setting covering the type is used, with PredefinedTemplate when there is
						// none or it is Undefined. Any server type other than the one checked
						// forces WorkingTemplate, and an explicit override beats all of these.
						var templateSetting = ConnectionController.ConnectionSetting.TemplateSettings.FirstOrDefault(x => x.JobTypes.HasFlag(jobType));

						if (templateSetting == null)
						{
							templateOptions.RequestedTemplateType = LantavoTemplateType.PredefinedTemplate;
						}
						else
						{
							templateOptions.RequestedTemplateType = templateSetting.NewJobTemplateType;
							if (templateOptions.RequestedTemplateType == LantavoTemplateType.Undefined)
							{
								templateOptions.RequestedTemplateType = LantavoTemplateType.PredefinedTemplate;
							}
							templateOptions.TemplateId = templateSetting.NewJobTemplateId;
						}

						if (ConnectionController.ServerType != LantavoServerType.SharePoint)
						{
							templateOptions.RequestedTemplateType = LantavoTemplateType.WorkingTemplate;
						}

						if (overrideTemplateType != LantavoTemplateType.Undefined)
						{
							templateOptions.RequestedTemplateType = overrideTemplateType;
							templateOptions.TemplateId = overrideTemplateId;
						}

						templateOptions.JobType = jobType;
						templateOptions.CreateWorkingTemplate = true;

						CommunicationContext.ExecuteNoCatch(service => service.ServiceConstructNewJobItem(newCustomId, templateOptions), "service.ServiceConstructNewJobItem(newCustomId, templateOptions)", "RequestJobItem");

						requested = true;
					}
					else if (onlyNotPrintedItems != null)
					{
						CommunicationContext.ExecuteNoCatch(
							service => service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, overrideTemplateType == LantavoTemplateType.WorkingTemplate),
							"service.ServiceConstructNewJobItemFromExisting(newCustomId, jobItemId.Value, onlyNotPrintedItems.Value, true, securityToken, templateOptions)", "RequestJobItem");

						requested = true;
					}
					else
					{
						CommunicationContext.ExecuteNoCatch(
							service => service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken),
							"service.ServiceOpenJobItem(newCustomId, jobItemId.Value, true, securityToken)", "RequestJobItem");

						requested = true;
					}
				}
				catch (CommunicationException e)
				{
					LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");

					requested = false;
				}
			}
			else
			{
				requested = false;
			}

			return requested;
		}

		/// <summary>
		/// Polls every 100 ms until both catalogs hold the same non-null item for the key and
		/// TemplateId is no longer empty, for at most 30000 ms. The single &amp; runs both lookups,
		/// so both out values are always assigned. The wait blocks a pool thread, and the task
		/// gives null on timeout or when the request was not sent.
		/// </summary>
		private Task<LantavoJobItem> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType, long? jobItemId, bool? onlyNotPrintedItems, LantavoTemplateType overrideTemplateType, Guid overrideTemplateId, string securityToken)
		{
			return Task.Run(
				() =>
				{
					LantavoJobItem jobItem;
					if (RequestJobItem(jobKey, jobType, jobItemId, onlyNotPrintedItems, overrideTemplateType, overrideTemplateId, securityToken))
					{
						LantavoTracer.TraceInfo("waiting for JobItem ...");

						LantavoJobItemsControllerJobInfo jobInfo;
						const double timeOutLimit = 30000d;
						double waitingMilliseconds = 0;
						var startingTime = DateTime.Now;

						bool jobKeyFound, hasJobItem, hasTemplateId, everythingIsInPlace;
						do
						{
							jobKeyFound = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo) & JobItems.TryGetValue(jobKey, out jobItem);
							if (jobKeyFound)
							{
								hasJobItem = jobInfo.JobItem == jobItem && jobItem != null;
								// A reply with an empty template id never satisfies the wait, so
								// the caller times out even though the item arrived.
								hasTemplateId = jobInfo.TemplateId != Guid.Empty;
							}
							else
							{
								hasJobItem = false;
								hasTemplateId = false;
							}
							LantavoTracer.TraceDebug("waiting for JobItem ... waitingMilliseconds={0}, jobKeyFound={1}, hasJobItem={2}, hasTemplateId={3}",
								waitingMilliseconds, jobKeyFound, hasJobItem, hasTemplateId);

							everythingIsInPlace = hasJobItem && hasTemplateId;
							if (!everythingIsInPlace)
							{
								Task.Delay(100).Wait();
								waitingMilliseconds = (DateTime.Now - startingTime).TotalMilliseconds;
							}
						} while ((waitingMilliseconds < timeOutLimit) && !everythingIsInPlace);

						if (everythingIsInPlace)
						{
							LantavoTracer.TraceInfo("JobItem available [ms]: {0}", waitingMilliseconds);
						}
						else
						{
							LantavoTracer.TraceError("TimeOut while waiting! (TimeOut [ms]: {0})", timeOutLimit);
							jobItem = null;
						}
					}
					else
					{
						jobItem = null;
					}

					return jobItem;
				});
		}

		/// <summary>
		/// True only when the key has an entry and that entry has a job item.
		/// </summary>
		private bool TryGetJobItemNotNull(Guid jobKey, out LantavoJobItem jobItem)
		{
			LantavoJobItemsControllerJobInfo jobInfo;
			jobItem = _jobInfoCatalog.TryGetValue(jobKey, out jobInfo) ? jobInfo.JobItem : null;

			return jobItem != null;
		}

		/// <summary>
		/// Creates or updates the entry for jobKey and keeps the JobItems mirror equal to it.
		/// Change events are raised after the lock is released.
		/// </summary>
		private void AddOrUpdateJobInfo(Guid jobKey, LantavoJobItem jobItem, Guid templateId, LantavoJobItem workingTemplate, LantavoJobItemResult result)
		{
			bool addingJobInfo;
			LantavoJobItemsControllerJobInfo jobInfo;
			LantavoJobItem oldJobItem;

			lock (_jobCatalogLock)
			{
				addingJobInfo = !_jobInfoCatalog.TryGetValue(jobKey, out jobInfo);

				if (addingJobInfo != !_jobItemCatalog.TryGetValue(jobKey, out oldJobItem))
				{
					LantavoTracer.TraceThisCannotHappen("JobKey key '{0}' was found {1}in JobInfos but {2}in JobItems.",
						jobKey, addingJobInfo ? "not " : "", addingJobInfo ? "" : "not ");
				}

				if (addingJobInfo)
				{
					jobInfo = new LantavoJobItemsControllerJobInfo(jobKey, _providers.SecurePrintingValidationProvider);

					try
					{
						_jobInfoCatalog.TryAdd(jobKey, jobInfo);
					}
					catch (OverflowException)
					{
						throw;
					}
				}
				else if (!ReferenceEquals(jobInfo.JobItem, jobItem))
				{
					if (jobInfo.WasReopened)
					{
						var closedSuccessfully = CloseJobItem(jobInfo.JobItem);
						LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", jobInfo.JobItem, closedSuccessfully);
					}

					if (jobInfo.JobItem != null)
					{
						HandleJobFilesRemoval(jobInfo.JobItem.JobFiles);
					}
				}

				if (workingTemplate != null && workingTemplate.JobFiles.Any())
				{
					try
					{
						// The target comes from the first area of the first page of the first
						// working template file. A missing page or area in that chain ends in a
						// NullReferenceException and sets -1.
						jobInfo.TargetId = workingTemplate.JobFiles.FirstOrDefault()
							.JobPages.FirstOrDefault()
							.JobAreas.FirstOrDefault()
							.TargetId;
					}
					catch (NullReferenceException)
					{
						jobInfo.TargetId = -1;
					}
				}

				if (jobItem != null && !ReferenceEquals(jobInfo.JobItem, jobItem))
				{
					foreach (var jobFile in jobItem.JobFiles)
					{
						jobFile.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
					}
				}

				if (workingTemplate != null)
				{
					foreach (var jobFile in workingTemplate.JobFiles)
					{
						jobFile.AdjustPreparationProgressRelatedPropertiesFromFileDetail();
					}
				}

				// Result, TemplateId and WorkingTemplate are always overwritten. RequestJobItem
				// passes Guid.Empty here, which clears TemplateId until the reply sets it again.
				jobInfo.Result = result;
				jobInfo.TemplateId = templateId;
				jobInfo.WorkingTemplate = workingTemplate;
				if (jobItem != null && jobItem.AccountingSetting != null)
				{
					jobItem.AccountingSetting.Providers = _providers;
				}
				// The setter moves subscriptions and recomputes WasReopened, NextFileIndex and
				// IsSubmittable.
				jobInfo.JobItem = jobItem;
				_jobItemCatalog[jobKey] = jobInfo.JobItem;
			}

			if (addingJobInfo)
			{
				OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Add, jobKey, jobInfo));
				OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Add, jobKey, jobInfo.JobItem, result));
			}
			else if (!ReferenceEquals(oldJobItem, jobInfo.JobItem) || result != LantavoJobItemResult.NoError)
			{
				OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Replace, jobKey, oldJobItem, jobInfo.JobItem, result));
			}
		}

		/// <summary>
		/// Retires the entry's working template on the server when logged on, optionally undoes a
		/// reopen, cleans up its files and keeps the mirror in step. The backup is deleted only
		/// when an entry was really removed and removeBackup is set.
		/// </summary>
		private void RemoveJobInfo(Guid jobKey, bool removeBackup, bool closeJobItemIfReopened)
		{
			LantavoJobItemsControllerJobInfo removedJobInfo;
			bool removedJobInfoFromCatalog;
			LantavoJobItem removedJobItem = null;

			lock (_jobCatalogLock)
			{
				removedJobInfoFromCatalog = _jobInfoCatalog.TryRemove(jobKey, out removedJobInfo);

				if (removedJobInfoFromCatalog)
				{
					// Unhooks the entry from the job item and the secure mode collection so it no
					// longer recalculates.
					removedJobInfo.Retire();

					if (ConnectionController.IsLoggedOn)
					{
						try
						{
							CommunicationContext.Execute(service => service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId), "service.ServiceRetireWorkingTemplate(removedJobInfo.TemplateId)", "RemoveJobInfo");
						}
						catch (Exception e)
						{
							LantavoTracer.TraceException(e);
						}
					}

					if (closeJobItemIfReopened && removedJobInfo.WasReopened)
					{
						var undone = CloseJobItem(removedJobInfo.JobItem);
						LantavoTracer.TraceInfo("CloseJob={0}, closed={1}.", removedJobInfo.JobItem, undone);
					}

					if (removedJobInfo.JobItem != null)
					{
						HandleJobFilesRemoval(removedJobInfo.JobItem.JobFiles);
					}
				}

				if (removedJobInfoFromCatalog != _jobItemCatalog.TryRemove(jobKey, out removedJobItem))
				{
					LantavoTracer.TraceThisCannotHappen("JobKey key '{0}' was removed {1}from JobInfos but {2}from JobItems.",
						jobKey, removedJobInfoFromCatalog ? "" : "not ", removedJobInfoFromCatalog ? "not " : "");
				}

				if (removedJobInfoFromCatalog && removeBackup && _jobTransferManager != null)
				{
					_jobTransferManager.TryRemoveJobFromBackup(jobKey);
				}
			}

			if (removedJobInfoFromCatalog)
			{
				OnJobInfoChanged(new LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction.Remove, jobKey, removedJobInfo));
				OnJobItemChanged(new LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction.Remove, jobKey, removedJobItem, LantavoJobItemResult.NoError));
			}
		}

		/// <summary>
		/// Stops work for files that are gone. Preview requests are canceled for finished files by
		/// their detail hash, server size detections for unfinished files by the file hash, and the
		/// files' interaction cards are removed.
		/// </summary>
		private void HandleJobFilesRemoval(IEnumerable<LantavoJobFile> removedJobFiles)
		{
			var removedCardCount = 0;
			var affectedCardCount = 0;

			if (removedJobFiles != null && removedJobFiles.Any())
			{
				if (_providers?.PreviewProvider != null)
				{
					var previewHashCodesCancel = removedJobFiles.Where(x => x.FileDetail != null && x.PreparationStatus.HasFlag(LantavoPreparationStatuses.Finished))
					.Select(x => x.FileDetail.HashCode)
					.Distinct();

					_providers.PreviewProvider.CancelPreviewRequest(previewHashCodesCancel);
				}

				var fileIdentifiersPendingDetection = removedJobFiles.Where(x => !x.PreparationStatus.HasFlag(LantavoPreparationStatuses.Finished)).Select(x => x.HashCode).Distinct();
				try
				{
					CommunicationContext.Execute(service =>
						service.ServiceCancelFileSizeDetections(fileIdentifiersPendingDetection), "service.ServiceCancelFileSizeDetections(fileIdentifiersPendingDetection)", "HandleJobFilesRemoval");
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}

				var cardsAffected = GetInteractionCards(c => removedJobFiles.Contains(c.JobFile)).ToList();
				affectedCardCount = cardsAffected.Count;

				foreach (var card in cardsAffected)
				{
					if (RemoveInteractionCard(card.InteractionId))
					{
						LantavoTracer.TraceInfo("Removed InteractionCard with Id {0} (File: {1}) from catalog.", card.InteractionId, card.JobFile);
						removedCardCount++;
					}
				}
			}

			LantavoTracer.TraceInfo("Removed {0} out of {1} InteractionCards from catalog.", removedCardCount, affectedCardCount);
		}

		/// <summary>
		/// A null printer means no backup, and every entry is removed. With a printer, its jobs are
		/// backed up first.
		/// </summary>
		private void RemoveAllJobInfos(ILantavoTarget printer)
		{
			var backupJobs = false;
			long? printerId = null;
			if (printer != null)
			{
				backupJobs = true;
				printerId = printer.Id;
			}

			RemoveAllJobInfos(backupJobs, printerId);
		}

		/// <summary>
		/// Both branches remove the same entries: those whose TargetId differs from printerId, or
		/// all of them when printerId is null. For example, with printerId 7, an entry targeting 9
		/// goes and one targeting 7 stays.
		/// </summary>
		private void RemoveAllJobInfos(bool backupJobs, long? printerId)
		{
			lock (_jobCatalogLock)
			{
				var guidsToRemove = new List<Guid>();

				if (backupJobs && _jobTransferManager != null)
				{
					// The backup storage is cleared first, so it holds only this pass's jobs.
					_jobTransferManager.ClearBackupStorage();

					foreach (var kv in _jobInfoCatalog)
					{
						var jobInfoKey = kv.Key;
						var jobInfo = kv.Value;
						if (jobInfo != null &&
							jobInfo.JobItem != null &&
							jobInfo.JobItem.JobFiles.Any() &&
							jobInfo.JobItem.JobType.HasAny(LantavoJobTypes.JustWaitAndForget))
						{
							// Only print jobs with files are backed up, and with a printer only
							// when every area targets it. Order indexes are adjusted after the
							// hand-over.
							if (!printerId.HasValue || jobInfo.JobItem.AllJobAreas().All(ja => ja.TargetId == printerId.Value))
							{
								_jobTransferManager.AddJobForTransfer(jobInfoKey, jobInfo.JobItem);
								jobInfo.JobItem.AdjustOrderIndexes();
							}
						}

						if (!printerId.HasValue || jobInfo.TargetId != printerId.Value)
						{
							guidsToRemove.Add(jobInfoKey);
						}
					}
				}
				else
				{
					foreach (var kv in _jobInfoCatalog)
					{
						var jobInfoKey = kv.Key;
						var jobInfo = kv.Value;
						if (!printerId.HasValue || jobInfo.TargetId != printerId.Value)
						{
							guidsToRemove.Add(jobInfoKey);
						}
					}
				}

				foreach (var guid in guidsToRemove)
				{
					// Removal keeps the backup just made and undoes reopens. Re-entering
					// _jobCatalogLock here is allowed because Monitor locks are reentrant.
					RemoveJobInfo(guid, false, true);
				}
			}
		}

		private async Task WaitForJobTransferManager()
		{
			if (_jobTransferManager != null)
			{
				// Polls every 100 ms while the transfer manager reports a pending download.
				while (_jobTransferManager.DownloadPending)
				{
					await Task.Delay(100);
				}
			}
		}

		/// <summary>
		/// Rebuilds a job item for every backup. A true flag turns color print, copy and scan types
		/// into mono, false turns mono into color, and null keeps the type; for example, a
		/// CopyColor backup on a mono printer becomes CopyMono.
		/// </summary>
		private void ReconstructJobInfos(bool? changeColorToMono)
		{
			if (_jobTransferManager != null)
			{
				foreach (var kv in _jobTransferManager.GetAllBackupJobs())
				{
					var jobKey = kv.Key;
					var jobItem = kv.Value;
					var type = jobItem.JobType;
					if (changeColorToMono != null)
					{
						if (changeColorToMono.Value)
						{
							switch (jobItem.JobType)
							{
								case LantavoJobTypes.PrintColor:
									type = LantavoJobTypes.PrintMono;
									break;

								case LantavoJobTypes.CopyColor:
									type = LantavoJobTypes.CopyMono;
									break;

								case LantavoJobTypes.ScanColor:
									type = LantavoJobTypes.ScanMono;
									break;
							}
						}
						else
						{
							switch (jobItem.JobType)
							{
								case LantavoJobTypes.PrintMono:
									type = LantavoJobTypes.PrintColor;
									break;

								case LantavoJobTypes.CopyMono:
									type = LantavoJobTypes.CopyColor;
									break;

								case LantavoJobTypes.ScanMono:
									type = LantavoJobTypes.ScanColor;
									break;
							}
						}
					}


					// Waits synchronously for the new item, up to the 30-second limit of
					// RequestJobItemAsync.
					var newJobItem = ConstructNewJobItemAsync(jobKey, type).WaitSync();
					if (newJobItem == null)
					{
						LantavoTracer.TraceWarning("The backup job could not be reconstructed. JobKey = {0}", jobKey);
						continue;
					}
					newJobItem.CopyContentFrom(jobItem, LantavoCopyContentMode.Reconstruction, true);

					var filePaths = _jobTransferManager.GetFilesForUpload(jobKey);

					// The backup is still stored, so the file callbacks restore each file's and
					// page's values from it through CopyContentFromBackup.
					TriggerAddFilesToJobItemAsync(jobKey, type, CreateFileInfosFromFilePaths(filePaths), null).WaitSync();
				}
			}
		}

		/// <summary>
		/// Only when a backup was used: pages with a negative OrderIndex move to the end via
		/// Int32.MaxValue before Reorder.
		/// </summary>
		private static void ReorderDuringReconstruction(LantavoJobItem jobItem, bool gotBackup)
		{
			if (jobItem != null && gotBackup)
			{
				foreach (var jp in jobItem.JobPages.Where(jp => jp.OrderIndex < 0))
				{
					jp.OrderIndex = Int32.MaxValue;
				}
				jobItem.Reorder();
			}
		}

		private Task InitiateFilesAddingAsync(Guid jobKey, IEnumerable<ILantavoFileInfoBasic> fileInfos, Guid templateId, LantavoJobPage neighborJobPage)
		{
			return Task.Run(async () =>
			{
				if (fileInfos != null)
				{
					// One placeholder page is made per file. The files are started afterwards in
					// the same order, even when the key has no entry and the pages are not
					// inserted.
					var placeholderJobPages = fileInfos
						.Select(fi => new Tuple<ILantavoFileInfoBasic, LantavoJobPage>(fi, LantavoJobPage.CreatePlaceholderJobPage(fi.DisplayFullPath, -1, _providers)))
						.ToList();

					LantavoJobItemsControllerJobInfo catalogJobInfo;
					bool contains;
					lock (_jobCatalogLock)
					{
						contains = _jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo);
					}

					if (contains)
					{
						await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
						{
							var reversed = catalogJobInfo.JobItem.ReverseImportOrder;
							var index = catalogJobInfo.JobItem.JobPages.IndexOf(neighborJobPage);
							if (index < 0)
							{
								// without a neighbor the pages go to the end (or to the start when reversed)
								index = reversed ? 0 : catalogJobInfo.JobItem.JobPages.Count;
							}
							else
							{
								// With pages A, B, C and neighbor B, two files give A, P1, P2, B,
								// C. In reversed order, each placeholder goes right after B,
								// giving A, B, P2, P1, C.
								index += reversed ? 1 : 0;
							}
							foreach (var placeholder in placeholderJobPages)
							{
								catalogJobInfo.JobItem.JobPages.Insert(index, placeholder.Item2);
								index += reversed ? 0 : 1;
							}
						});
					}

					foreach (var placeholder in placeholderJobPages)
					{
						InitiateFileAdding(jobKey, placeholder.Item1, templateId, placeholder.Item2);
					}
				}
			});
		}


		/// <summary>
		/// Starts one file interaction. When the client engine can detect the file, the interaction
		/// asks for extended data. The card is created in the transfer controller's callback, with
		/// the job key as customId.
		/// </summary>
		private void InitiateFileAdding(Guid jobKey, ILantavoFileInfoBasic fileInfo, Guid templateId, LantavoJobPage placeholderJobPage)
		{
			if (templateId == Guid.Empty)
			{
				LantavoTracer.TraceError("The templateId for the FileInteraction with the jobKey {0} shouldn't be Guid.Empty.", jobKey);
			}

			try
			{
				var category = LantavoInteractionCategory.AddInitialData;
				if (GraphicsEngineProvider != null && GraphicsEngineProvider.CanDoDetectionInClient(fileInfo))
				{
					category = LantavoInteractionCategory.AddExtendedData;
				}

				var fileDetectionOption = new LantavoFileDetectionOption(templateId, GetDoDetectColor());

				_fileTransferController.InitiateFileInteraction(jobKey, category, fileInfo, fileDetectionOption, (customId, interactionId) =>
				CreateInteractionCardWithFileForAdd(customId, interactionId, placeholderJobPage));
			}
			catch (ArgumentNullException ex)
			{
				LantavoTracer.TraceExceptionMessageAndType(ex);
			}
			catch (OverflowException ex)
			{
				LantavoTracer.TraceExceptionMessageAndType(ex);
			}
		}

		/// <summary>
		/// No file index is passed, so CreateInteractionCard assigns the entry's next one.
		/// </summary>
		private void CreateInteractionCardWithFileForAdd(Guid? customId, Guid interactionId, LantavoJobPage placeholderJobPage)
		{
			CreateInteractionCard(customId, interactionId, LantavoInteractionCategory.AddInitialData, null, null, null, placeholderJobPage);
		}

		/// <summary>
		/// Creates a card only when customId names an existing entry. Otherwise it traces and
		/// creates nothing.
		/// </summary>
		private void CreateInteractionCard(Guid? customId, Guid interactionId, LantavoInteractionCategory interactionCategory,
			int? fileIndex, IEnumerable<Guid> blockingInteractions, Func<LantavoProcessSynchronizer<Guid>, Task> startingTask, LantavoJobPage placeholderJobPage)
		{
			if (customId != null)
			{
				var jobKey = customId.Value;

				var added = false;
				lock (_jobCatalogLock)
				{
					LantavoJobItemsControllerJobInfo jobInfo;
					if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
					{
						// Taking and incrementing NextFileIndex under the catalog lock gives each
						// concurrent add its own index; for example, 3 goes to this card and 4 to
						// the next. The placeholder gets the same index and Waiting status, so the
						// constructed file can find it.
						if (!fileIndex.HasValue)
						{
							fileIndex = jobInfo.NextFileIndex;
							jobInfo.IncrementNextFileIndex();
							if (placeholderJobPage != null)
							{
								if (placeholderJobPage.PlaceholderSetting == null)
								{
									LantavoTracer.TraceThisCannotHappen("No PlaceholderSetting within expected placeholder JobPage: {0}", placeholderJobPage);

									placeholderJobPage.PlaceholderSetting = new LantavoJobPagePlaceholderSetting();
								}

								placeholderJobPage.PlaceholderSetting.FileIndex = fileIndex.Value;
								placeholderJobPage.PlaceholderSetting.SetStatus(LantavoPlaceholderStatus.Waiting);
							}
						}

						added = true;
					}
				}

				if (added)
				{
					// When the card's process completes, any exception it recorded is traced and
					// the card removes itself from the catalog.
					var interactionCard = new LantavoJobItemsControllerInteractionCard(interactionId, interactionCategory, fileIndex.Value, blockingInteractions, startingTask, processSynchronizer =>
					{
						if (processSynchronizer.ProcessException != null)
						{
							LantavoTracer.TraceException(processSynchronizer.ProcessException,
								"Reported by the process synchronizer for InteractionID '{0}' subprocess '{1}'.",
								interactionId, processSynchronizer.ProcessExceptionOrderNumber);
						}

						RemoveInteractionCard(interactionId);

						return LantavoTaskExtensions.CreateCompletedTask();
					});

					AddInteractionCard(interactionCard);

					// Adding before unpausing means the card can be found by interaction id once
					// its processing starts.
					interactionCard.TrySetProcessPaused(false);
				}
				else
				{
					LantavoTracer.TraceThisCannotHappen("No JobInfo exists for JobKey '{0}'.", jobKey);
				}
			}
			else
			{
				LantavoTracer.TraceThisCannotHappen("There was an interaction without a JobKey, or more precisely with CustomID 'null'.");
			}
		}

		private void AddInteractionCard(LantavoJobItemsControllerInteractionCard interactionCard)
		{
			// A duplicate interaction id is traced and the new card is dropped.
			if (!_interactionCatalog.TryAdd(interactionCard.InteractionId, interactionCard))
			{
				LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be added.", interactionCard.InteractionId);
			}
		}

		private bool RemoveInteractionCard(Guid interactionId)
		{
			// A removal by another thread between this check and TryRemove returns false.
			if (!_interactionCatalog.ContainsKey(interactionId))
			{
				LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be found.", interactionId);

				return false;
			}

			LantavoJobItemsControllerInteractionCard interactionCard;
			if (!_interactionCatalog.TryRemove(interactionId, out interactionCard))
			{
				LantavoTracer.TraceWarning("The InteractionCard for InteractionID '{0}' could not be removed.", interactionId);

				return false;
			}

			// Every remaining card drops the removed interaction from its blockers.
			foreach (var c in GetInteractionCards(c => true))
			{
				c.RemoveBlocker(interactionId, true);
			}

			return true;
		}

		/// <summary>
		/// Only the first non-null file bound to a card is kept.
		/// </summary>
		private bool SetJobFileForFileInteraction(Guid interactionId, LantavoJobFile jobFile)
		{
			var interactionCard = GetInteractionCardByInteractionId(interactionId);
			if (interactionCard != null)
			{
				return interactionCard.SetJobFile(jobFile);
			}

			return false;
		}

		/// <summary>
		/// Returns false and drops the action when no card exists for the id, for example after the
		/// card was removed.
		/// </summary>
		private bool AddSubProcessForFileInteraction(Guid interactionId, bool isFinalSubProcess, int orderNumber, Action<LantavoJobFile, int> action)
		{
			var interactionCard = GetInteractionCardByInteractionId(interactionId);
			if (interactionCard != null)
			{
				return interactionCard.AddSubProcess(isFinalSubProcess, orderNumber, action);
			}

			return false;
		}

		private LantavoJobItemsControllerInteractionCard GetInteractionCardByInteractionId(Guid interactionId)
		{
			LantavoJobItemsControllerInteractionCard interactionCard;
			if (!_interactionCatalog.TryGetValue(interactionId, out interactionCard))
			{
				return null;
			}

			if (interactionCard == null)
			{
				LantavoTracer.TraceThisCannotHappen("InteractionCard for the InteractionId '{0}' is null.", interactionId);

				return null;
			}

			return interactionCard;
		}

		/// <summary>
		/// Returns a snapshot array, so callers may remove cards while iterating.
		/// </summary>
		private LantavoJobItemsControllerInteractionCard[] GetInteractionCards(Func<LantavoJobItemsControllerInteractionCard, bool> predicate)
		{
			return
				_interactionCatalog.Values.Where(c => predicate(c)).ToArray();
		}

		/// <summary>
		/// Asks the service again for a file's extended details through a new interaction that
		/// waits for the file's other cards.
		/// </summary>
		private void RequestExtendedFileSizeDetection(LantavoJobFile jobFile)
		{
			// With a client-capable engine and no object already data-initialized, the
			// initial-then-extended category is used instead.
			var category = LantavoInteractionCategory.AddExtendedInitialData;
			if (GraphicsEngineProvider != null && GraphicsEngineProvider.CanDoDetectionInClient(jobFile.FileDetail))
			{
				if (!jobFile.AllJobObjects().Any(x => x.Status.HasFlag(LantavoProcessingStatuses.DataInitialized)))
				{
					category = LantavoInteractionCategory.AddInitialExtendedData;
				}
			}

			jobFile.PreparationStatus = LantavoPreparationStatuses.Initial;

			var interactionCards = GetInteractionCards(c => c.JobFile == jobFile);

			// A card of the same category for this file means the request is already running, so
			// nothing is added.
			if (!interactionCards.Any(c => c.InteractionCategory == category))
			{
				var blockingInteractions = interactionCards.Select(c => c.InteractionId);

				Guid? customId = null;
				var templateId = Guid.Empty;

				lock (_jobCatalogLock)
				{
					// The job key is found by matching the job item reference. Without a match,
					// customId stays null, CreateInteractionCard creates nothing, and the step
					// registrations below return false.
					foreach (var kv in _jobInfoCatalog.Where(kv => kv.Value.JobItem == jobFile.JobItem))
					{
						customId = kv.Key;

						templateId = kv.Value.TemplateId;

						break;
					}
				}

				var fileDetectOptions = new LantavoFileDetectionOption(templateId, GetDoDetectColor());

				var interactionId = Guid.NewGuid();

				// The existing FileIndex is passed, so no new index is taken. The starting task
				// binds the file and asks the service to run the interaction from the file's
				// detail name, size and hash.
				CreateInteractionCard(customId, interactionId, category, jobFile.FileIndex, blockingInteractions, processSynchronizer =>
				{
					SetJobFileForFileInteraction(interactionId, jobFile);

					var fileInfo = new LantavoFileInfoBasic(LantavoScanFileType.Internal, jobFile.FileDetail.OriginalFileName, jobFile.FileDetail.FileSizeInBytes, jobFile.OriginalFileName);
					fileInfo.Fingerprint = jobFile.FileDetail.HashCode;
					CommunicationContext.Execute(service =>
						service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfo, fileDetectOptions), "service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfo, fileDetectOptions)", "RequestExtendedFileSizeDetection");

					return LantavoTaskExtensions.CreateCompletedTask();
				}, null);

				AddSubProcessForFileInteraction(interactionId, false, 1, (jf, fi) =>
				{
					jf.Providers = _providers;
					jf.PreparationProgress = 0;
					jf.PreparationStatus = LantavoPreparationStatuses.Initial;
				});

				AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) =>
				{
					jf.PreparationStatus = LantavoPreparationStatuses.PreviewAvailable;
				});
			}
		}

		/// <summary>
		/// False for the client types listed. Otherwise the color detection setting applies,
		/// limited to the host printer's color support when a host printer is known.
		/// </summary>
		private bool GetDoDetectColor()
		{
			var doDetectColor = false;
			if (!ConnectionController.ConnectionSetting.ClientType.HasAny(LantavoClientTypes.SharePoint | LantavoClientTypes.ManagedClient | LantavoClientTypes.Distverter | LantavoClientTypes.Windows))
			{
				doDetectColor = _settingController.Setting.FileFormatSetting.DetectColor;
				if (doDetectColor && _targetController.HostPrinter != null)
				{
					doDetectColor = _targetController.HostPrinter.PrinterDescription.SupportsColor;
				}
			}

			return doDetectColor;
		}

		private async Task UpdateTemplatesViaExecutionHelperAsync()
		{
			// When logged off, null is passed, which clears the list.
			var latestTemplates = ConnectionController.IsLoggedOn ? await GetLatestTemplatesAsync() : null;
			await LantavoDispatcherHelper.RunNormalPriorityAsync(() => MergeJobTemplateSubsetList(latestTemplates));
		}

		private void MergeJobTemplateSubsetList(IEnumerable<LantavoJobTemplateSubset> newTemplates)
		{
			if (newTemplates == null)
			{
				_jobTemplates.Clear();

				OnJobTemplateSubsetsChanged();

				return;
			}

			// Entries are matched by Id. Matches are updated in place, so the same collection and
			// entry objects stay bound.
			_jobTemplates.UpdateFrom(newTemplates, LantavoJobTemplateSubset.IdComparer, (entry, other) => entry.CopyContentFrom(other));

			OnJobTemplateSubsetsChanged();
		}

		private Task<IEnumerable<LantavoJobTemplateSubset>> GetLatestTemplatesAsync()
		{
			try
			{
				return CommunicationContext.ExecuteAsync(service => service.ServiceGetUserTemplateSubsets(), "service.ServiceGetUserTemplateSubsets()", "GetLatestTemplatesAsync");
			}
			catch (Exception)
			{
				// An exception while starting the call yields null, which clears the template
				// list.
				return LantavoTaskExtensions.CreateCompletedTask<IEnumerable<LantavoJobTemplateSubset>>(null);
			}
		}

		private void ApplyAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
		{
			LantavoAccountingSetting accountingData = null;

			var reuseStoredAccountingData = true;

			// The checks run in order print, copy, scan, and a later match wins; for example, a
			// type with copying and scanning uses the scan flag.
			if (jobItem.JobType.HasAny(LantavoJobTypes.JustWaitAndForget))
			{
				reuseStoredAccountingData = !_userAccountingController.ClearAccountingAfterSubmitPrint;
			}
			if (jobItem.JobType.HasAny(LantavoJobTypes.PerformCopying))
			{
				reuseStoredAccountingData = !_userAccountingController.ClearAccountingAfterSubmitCopy;
			}
			if (jobItem.JobType.HasAny(LantavoJobTypes.PerformScanning))
			{
				reuseStoredAccountingData = !_userAccountingController.ClearAccountingAfterSubmitScan;
			}

			if (reuseStoredAccountingData)
			{
				lock (_jobCatalogLock)
				{
					_accountingSettingCatalog.TryGetValue(jobKey, out accountingData);
				}
			}

			ApplyAccountingSetting(accountingData, jobItem);
		}

		/// <summary>
		/// Null data clears an existing setting; otherwise the data is copied into the item's
		/// setting, which is created if missing.
		/// </summary>
		private static void ApplyAccountingSetting(LantavoAccountingSetting accountingData, LantavoJobItem jobItem)
		{
			if (accountingData != null)
			{
				if (jobItem.AccountingSetting == null)
				{
					jobItem.AccountingSetting = new LantavoAccountingSetting();
				}

				jobItem.AccountingSetting.CopyContentFrom(accountingData);
			}
			else
			{
				if (jobItem.AccountingSetting != null)
				{
					jobItem.AccountingSetting.ClearContent();
				}
			}
		}

		private void StoreAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
		{
			if (jobItem.AccountingSetting != null)
			{
				// A copy is stored, so later edits to the submitted job do not change it.
				var accountingData = new LantavoAccountingSetting();

				accountingData.CopyContentFrom(jobItem.AccountingSetting);

				lock (_jobCatalogLock)
				{
					_accountingSettingCatalog[jobKey] = accountingData;
				}
			}
		}

		private void RefreshAccountingSetting()
		{
			// Refreshes the accounting of every job item and working template on the dispatcher.
			LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
			{
				lock (_jobCatalogLock)
				{
					foreach (var kv in _jobInfoCatalog)
					{
						if (kv.Value.JobItem != null)
						{
							kv.Value.JobItem.AccountingSetting?.Refresh();
						}

						if (kv.Value.WorkingTemplate != null)
						{
							kv.Value.WorkingTemplate.AccountingSetting?.Refresh();
						}
					}
				}
			});
		}

		#endregion

		#endregion

		#region Events Handler

		private void UserAccountingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Acts only when enforcement turns on: each Undefined mode becomes Password.
				// Turning it off changes nothing.
				if (e.PropertyName == LantavoUserAccountingController.EnforceSecuredPrintPropertyName && _userAccountingController.EnforceSecuredPrint)
				{
					lock (_jobCatalogLock)
					{
						foreach (var kv in _jobInfoCatalog)
						{
							var jobItem = kv.Value.JobItem;
							var template = kv.Value.WorkingTemplate;
							if (jobItem != null && jobItem.SecurePrintingMode == LantavoSecurePrintingMode.Undefined)
							{
								jobItem.SecurePrintingMode = LantavoSecurePrintingMode.Password;
							}
							if (template != null && template.SecurePrintingMode == LantavoSecurePrintingMode.Undefined)
							{
								template.SecurePrintingMode = LantavoSecurePrintingMode.Password;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void GraphicsEngineController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Any property change re-reads the provider. The setter rewires the engine events.
				GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void AccountingFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
					case NotifyCollectionChangedAction.Remove:
					case NotifyCollectionChangedAction.Replace:
						// Keeps item subscriptions equal to the collection's contents. A Reset
						// gives no old items, so they cannot be unhooked.
						if (e.OldItems != null)
						{
							foreach (var oldItem in e.OldItems)
							{
								LantavoAccountingFieldContainer accountingItem = oldItem as LantavoAccountingFieldContainer;
								if (accountingItem != null)
								{
									accountingItem.PropertyChanged -= AccountingItem_PropertyChanged;
								}
							}
						}
						if (e.NewItems != null)
						{
							foreach (var newItem in e.NewItems)
							{
								LantavoAccountingFieldContainer accountingItem = newItem as LantavoAccountingFieldContainer;
								if (accountingItem != null)
								{
									accountingItem.PropertyChanged += AccountingItem_PropertyChanged;
								}
							}
						}
						break;

					case NotifyCollectionChangedAction.Reset:
						LantavoTracer.TraceWarning("The AccountingFields collection was reset without being able to unregister the events.");
						break;
				}

				RefreshAccountingSetting();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void AccountingItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				RefreshAccountingSetting();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
		{
			try
			{
				// Refreshes the media info subsets of every area of all job items and working
				// templates on the dispatcher.
				LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
				{
					foreach (var jobInfoKV in _jobInfoCatalog)
					{
						if (jobInfoKV.Value.JobItem != null)
						{
							foreach (var jobArea in jobInfoKV.Value.JobItem.AllJobAreas())
							{
								jobArea.UpdateUnitaryMediaInfoSubsets();
							}
						}

						if (jobInfoKV.Value.WorkingTemplate != null)
						{
							foreach (var jobArea in jobInfoKV.Value.WorkingTemplate.AllJobAreas())
							{
								jobArea.UpdateUnitaryMediaInfoSubsets();
							}
						}
					}
				});
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void TargetController_TargetsChanged(object sender, EventArgs e)
		{
			lock (_jobCatalogLock)
			{
				try
				{
					// Recomputes scaling and placement for job items only, not working templates.
					foreach (var jobInfo in _jobInfoCatalog.Values)
					{
						if (jobInfo.JobItem != null)
						{
							foreach (var jobArea in jobInfo.JobItem.AllJobAreas())
							{
								jobArea.CalculateEffectiveScalingPlacement(false);
							}
						}
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}

			}
		}

		private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// When logged on, jobs for the previous host printer are backed up and other
				// entries removed. Jobs are then rebuilt for the new printer's color support on a
				// background task that is not awaited.
				if (e.PropertyName == LantavoTargetController.HostPrinterPropertyName)
				{
					if (ConnectionController.IsLoggedOn)
					{
						RemoveAllJobInfos(_hostPrinter);
					}

					_hostPrinter = _targetController.HostPrinter;

					if (_hostPrinter != null)
					{
						Task.Run(() => ReconstructJobInfos(!_hostPrinter.PrinterDescription.SupportsColor)).WaitNot("LantavoJobItemsController.TargetController_PropertyChanged: ReconstructJobInfos");
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private async Task HandleLogOffPending()
		{
			try
			{
				// Backs up and clears the catalog, then waits for pending downloads only when a
				// host printer and a transfer manager exist.
				RemoveAllJobInfos(_hostPrinter);
				if (_hostPrinter != null && _jobTransferManager != null)
				{
					await WaitForJobTransferManager();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void FileTransferController_FileInteractionReplyProcessed(object sender, LantavoFileInteractionReplyProcessedEventArgs e)
		{
			try
			{
				var interactionId = e.UploadId;
				// Step 2 of an add interaction. When no upload is needed, a file still in Initial
				// goes straight to PreviewAvailable at 50 percent.
				AddSubProcessForFileInteraction(interactionId, false, 2, (jf, fi) =>
				{
					if (!e.TransferNeeded)
					{
						if (jf.PreparationStatus == LantavoPreparationStatuses.Initial)
						{
							jf.PreparationProgress = 50;
							jf.PreparationStatus = LantavoPreparationStatuses.PreviewAvailable;
						}
					}
				});
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void FileUploadSenderEvents_FileTransferInitiated(object sender, LantavoFileTransferInitiatedEventArgs e)
		{
			// there is no need to do something when the transport has been prepared because the progress (%) is depending only to the transfer.
		}

		private void FileUploadSenderEvents_FileTransferBegun(object sender, LantavoFileTransferBegunEventArgs e)
		{
			try
			{
				var interactionId = e.UploadId;
				var interactionCard = GetInteractionCardByInteractionId(interactionId);
				if (interactionCard.JobFile != null)
				{
					interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.Transfering;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void FileUploadSenderEvents_FileTransferEnded(object sender, LantavoFileTransferEndedEventArgs e)
		{
			try
			{
				var interactionId = e.UploadId;
				var interactionCard = GetInteractionCardByInteractionId(interactionId);
				if (interactionCard.JobFile != null)
				{
					// A canceled upload resets the file, detaches it under its lock and removes
					// the card.
					if (e.Canceled)
					{
						interactionCard.JobFile.PreparationProgress = 0;
						interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.Undefined;

						lock (interactionCard.JobFile)
						{
							interactionCard.JobFile.JobItem = null;
							RemoveInteractionCard(interactionCard.InteractionId);
						}
					}
					else
					{
						if (interactionCard.JobFile.PreparationStatus == LantavoPreparationStatuses.Transfering)
						{
							interactionCard.JobFile.PreparationProgress = 50;
							interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.PreviewAvailable;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void FileUploadSenderEvents_FileTransferProgressChanged(object sender, LantavoFileTransferProgressChangedEventArgs e)
		{
			try
			{
				var interactionId = e.UploadId;
				var interactionCard = GetInteractionCardByInteractionId(interactionId);

				if (interactionCard.JobFile != null)
				{
					// The upload fills the first half of preparation; for example, 80 percent
					// transferred shows as 40.
					interactionCard.JobFile.PreparationProgress = (e.ProgressPercentage / 2);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void TemplateSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				// Only added settings are handled. A matching job with content gets the setting's
				// template applied to job-level settings only, when the setting is of Template
				// type. An empty job is requested again with its type.
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						if (e.NewItems != null)
						{
							foreach (var newItem in e.NewItems)
							{
								var templateSetting = (LantavoClientTemplateSetting)newItem;

								var jobInfoKVsToAddTemplate = new List<KeyValuePair<Guid, LantavoJobItemsControllerJobInfo>>();

								lock (_jobCatalogLock)
								{
									jobInfoKVsToAddTemplate.AddRange(_jobInfoCatalog.Where(x => x.Value.JobItem != null && templateSetting.JobTypes.HasFlag(x.Value.JobItem.JobType)));
								}

								foreach (var jobInfoKVToAddTemplate in jobInfoKVsToAddTemplate)
								{
									if (jobInfoKVToAddTemplate.Value.JobItem.HasChildren)
									{
										if (templateSetting.NewJobTemplateType == LantavoTemplateType.Template)
										{
											ApplyTemplate(jobInfoKVToAddTemplate.Key, templateSetting.NewJobTemplateId, false, false);
										}
									}
									else
									{
										ConstructNewJobItem(jobInfoKVToAddTemplate.Key, jobInfoKVToAddTemplate.Value.JobItem.JobType);
									}
								}
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void GraphicsEngineProvider_PageDetailAvailable(object sender, LantavoGraphicsEngineProviderPageDetailEventArgs e)
		{
			try
			{
				CommunicationContext.Execute(service =>
					service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails), "service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails)", "GraphicsEngineProvider_PageDetailAvailable");
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void GraphicsEngineProvider_FileDetailsInitialized(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
		{
			try
			{
				CommunicationContext.Execute(service =>
					service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail), "service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail)", "GraphicsEngineProvider_FileDetailsInitialized");
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void GraphicsEngineProvider_FileDetailsDone(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
		{
			try
			{
				CommunicationContext.Execute(service =>
					service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail), "service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail)", "GraphicsEngineProvider_FileDetailsDone");
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Per-key state with change notification. IsSubmittable is recomputed whenever the job
		/// item, its accounting validity or the allowed secure modes change.
		/// </summary>
		private sealed class LantavoJobItemsControllerJobInfo : ILantavoClientJobInfoReadOnly, INotifyPropertyChanged
		{
			private readonly ILantavoSecurePrintingValidationProvider _securePrintingValidationProvider;

			public const string JobKeyPropertyName = "JobKey";
			public const string JobItemPropertyName = "JobItem";
			public const string WasReopenedPropertyName = "WasReopened";
			public const string NextFileIndexPropertyName = "NextFileIndex";
			public const string IsSubmittablePropertyName = "IsSubmittable";
			public const string ResultPropertyName = "Result";
			public const string TemplateIdPropertyName = "TemplateId";
			public const string WorkingTemplatePropertyName = "WorkingTemplate";
			public const string CustomIdPropertyName = "CustomId";
			public const string TargetIdPropertyName = "TargetId";

			private Guid? _jobKey;
			private LantavoJobItem _jobItem;
			private bool _wasReopened;
			private int _nextFileIndex;
			private bool _isSubmittable;
			private LantavoJobItemResult _result;
			private Guid _templateId;
			private LantavoJobItem _workingTemplate;
			private Guid? _customId;
			private long _targetId;

			public Guid? JobKey
			{
				get
				{
					return _jobKey;
				}
				set
				{
					if (_jobKey != value)
					{
						_jobKey = value;
						OnPropertyChanged(JobKeyPropertyName);
					}
				}
			}

			public LantavoJobItem JobItem
			{
				get
				{
					return _jobItem;
				}
				set
				{
					// Only the AccountingSetting present at assignment is watched for Valid
					// changes.
					if (!ReferenceEquals(_jobItem, value))
					{
						UnsubscribeEvents();
						_jobItem = value;
						SubscribeEvents();
						UpdateWasReopened();
						UpdateNextFileIndex();
						UpdateIsSubmittable();
						OnPropertyChanged(JobItemPropertyName);
					}
				}
			}

			public bool WasReopened
			{
				get
				{
					return _wasReopened;
				}
				private set
				{
					if (_wasReopened != value)
					{
						_wasReopened = value;
						OnPropertyChanged(WasReopenedPropertyName);
					}
				}
			}

			public int NextFileIndex
			{
				get
				{
					return _nextFileIndex;
				}
				private set
				{
					if (_nextFileIndex != value)
					{
						_nextFileIndex = value;
						OnPropertyChanged(NextFileIndexPropertyName);
					}
				}
			}

			public bool IsSubmittable
			{
				get
				{
					return _isSubmittable;
				}
				private set
				{
					if (_isSubmittable != value)
					{
						_isSubmittable = value;
						OnPropertyChanged(IsSubmittablePropertyName);
					}
				}
			}

			public LantavoJobItemResult Result
			{
				get
				{
					return _result;
				}
				set
				{
					if (_result != value)
					{
						_result = value;
						OnPropertyChanged(ResultPropertyName);
					}
				}
			}

			public Guid TemplateId
			{
				get
				{
					return _templateId;
				}
				set
				{
					if (_templateId != value)
					{
						_templateId = value;
						OnPropertyChanged(TemplateIdPropertyName);
					}
				}
			}

			public LantavoJobItem WorkingTemplate
			{
				get
				{
					return _workingTemplate;
				}
				set
				{
					if (!ReferenceEquals(_workingTemplate, value))
					{
						_workingTemplate = value;
						OnPropertyChanged(WorkingTemplatePropertyName);
					}
				}
			}

			public Guid? CustomId
			{
				get
				{
					return _customId;
				}
				set
				{
					if (_customId != value)
					{
						_customId = value;
						OnPropertyChanged(CustomIdPropertyName);
					}
				}
			}

			public long TargetId
			{
				get
				{
					return _targetId;
				}
				set
				{
					if (_targetId != value)
					{
						_targetId = value;
						OnPropertyChanged(TargetIdPropertyName);
					}
				}
			}

			public LantavoJobItemsControllerJobInfo(Guid? jobKey, ILantavoSecurePrintingValidationProvider securePrintingValidationProvider)
			{
				JobKey = jobKey;
				// The value is already null, so the setter is skipped and nothing touches
				// _securePrintingValidationProvider before it is assigned below. The secure mode
				// collection is first watched when a job item is assigned.
				JobItem = null;
				TemplateId = Guid.Empty;
				WorkingTemplate = null;
				CustomId = null;
				_securePrintingValidationProvider = securePrintingValidationProvider;
			}

			public void IncrementNextFileIndex()
			{
				NextFileIndex++;
			}

			public void Retire()
			{
				UnsubscribeEvents();
			}

			private void SubscribeEvents()
			{
				if (_jobItem != null)
				{
					_jobItem.PropertyChanged += JobItem_PropertyChanged;
					if (_jobItem.AccountingSetting != null)
					{
						_jobItem.AccountingSetting.PropertyChanged += JobItem_AccountingSetting_PropertyChanged;
					}
				}

				_securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged += AllowedSecurePrintingModes_CollectionChanged;
			}

			private void UnsubscribeEvents()
			{
				if (_jobItem != null)
				{
					_jobItem.PropertyChanged -= JobItem_PropertyChanged;
					if (_jobItem.AccountingSetting != null)
					{
						_jobItem.AccountingSetting.PropertyChanged -= JobItem_AccountingSetting_PropertyChanged;
					}
				}

				_securePrintingValidationProvider.AllowedSecurePrintingModes.CollectionChanged -= AllowedSecurePrintingModes_CollectionChanged;
			}

			private void UpdateWasReopened()
			{
				// True when any status of the item carries DataInitialized; RemoveJobInfo and
				// AddOrUpdateJobInfo then undo the server open.
				WasReopened = JobItem != null && JobItem.GetStatuses().HasAny(LantavoProcessingStatuses.DataInitialized);
			}

			private void UpdateNextFileIndex()
			{
				// Starts at the file count; for example, a reopened job with 3 files gives its
				// next file index 3.
				NextFileIndex = JobItem != null ? JobItem.JobFiles.Count : 0;
			}

			private void UpdateIsSubmittable()
			{
				if (JobItem == null)
				{
					IsSubmittable = false;

					return;
				}

				// Scan jobs created by the scanner client need only: finished, files, not
				// oversized. Accounting and secure mode are not checked for them.
				if (JobItem.JobCreatorType == LantavoClientTypes.Scanner && JobItem.JobType.HasAny(LantavoJobTypes.PerformScanning))
				{
					IsSubmittable = JobItem.PreparationStatus == LantavoPreparationStatuses.Finished
						&& JobItem.JobFiles.Any()
						&& JobItem.UnitaryIsOversized == false;

					return;
				}

				// All other jobs also need valid accounting, an allowed secure printing mode, and
				// either a scan type or an active unit.
				IsSubmittable = JobItem.PreparationStatus == LantavoPreparationStatuses.Finished
					&& (JobItem.JobType.HasAny(LantavoJobTypes.PerformScanning) || JobItem.UnitaryActive != LantavoProcessStatus.Inactive)
					&& JobItem.JobFiles.Any()
					&& JobItem.AccountingSetting != null
					&& JobItem.AccountingSetting.Valid
					&& _securePrintingValidationProvider.AllowedSecurePrintingModes.Contains(JobItem.SecurePrintingMode)
					&& JobItem.UnitaryIsOversized == false;
			}

			private void JobItem_AccountingSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				try
				{
					if (e.PropertyName == LantavoAccountingSetting.ValidPropertyName)
					{
						UpdateIsSubmittable();
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				try
				{
					// Only these four item properties trigger a recalculation.
					if (e.PropertyName == "PreparationStatus")
					{
						UpdateIsSubmittable();
					}
					else if (e.PropertyName == "UnitaryActive")
					{
						UpdateIsSubmittable();
					}
					else if (e.PropertyName == "UnitaryIsOversized")
					{
						UpdateIsSubmittable();
					}
					else if (e.PropertyName == "SecurePrintingMode")
					{
						UpdateIsSubmittable();
					}
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			private void AllowedSecurePrintingModes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				try
				{
					UpdateIsSubmittable();
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged(string propertyName)
			{
				LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// A process synchronizer for one file interaction, keyed by interaction id. Steps run
		/// through the dispatcher at low priority.
		/// </summary>
		private sealed class LantavoJobItemsControllerInteractionCard : LantavoProcessSynchronizer<Guid>
		{
			private int _fileIndex;

			public Guid InteractionId { get; private set; }

			public LantavoInteractionCategory InteractionCategory { get; private set; }

			public LantavoJobFile JobFile { get; private set; }

			public LantavoJobItemsControllerInteractionCard(Guid interactionId, LantavoInteractionCategory interactionCategory, int fileIndex,
				IEnumerable<Guid> blockingInteractions, Func<LantavoProcessSynchronizer<Guid>, Task> startingTask, Func<LantavoProcessSynchronizer<Guid>, Task> completingTask)
				: base(true, blockingInteractions, action => LantavoDispatcherHelper.RunLowPriorityAsync(action), startingTask, completingTask)
			{
				_fileIndex = fileIndex;
				InteractionId = interactionId;
				InteractionCategory = interactionCategory;
				JobFile = null;
			}

			public bool SetJobFile(LantavoJobFile jobFile)
			{
				if (JobFile == null && jobFile != null)
				{
					JobFile = jobFile;

					return true;
				}

				if (JobFile != null)
				{
					LantavoTracer.TraceWarning("JobFile already set.");
				}

				if (jobFile == null)
				{
					LantavoTracer.TraceWarning("JobFile must not be null.");
				}

				return false;
			}

			/// <summary>
			/// Each step is called with the bound file and the card's file index. It does nothing
			/// while no file is bound.
			/// </summary>
			public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action<LantavoJobFile, int> action)
			{
				return base.AddSubProcess(isFinalSubProcess, orderNumber, () =>
				{
					if (action != null && JobFile != null)
					{
						action(JobFile, _fileIndex);
					}
				});
			}
		}

		#endregion
	}
}
