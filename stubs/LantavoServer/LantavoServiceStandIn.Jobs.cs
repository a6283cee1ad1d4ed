// Stand-in for the Lantavo server: the jobs clients work on and the job templates. It builds a
// job on request from a template, makes a job file of each file a client adds (its pages found
// by a plain count, the graphics engine is not there; every area goes to the host printer),
// queues a submitted job as pending and, as its plain stand-in for printing, moves it to the
// finished queue a second later unless the queue is paused or the job is held.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.StandIn
{
    public sealed partial class LantavoServiceStandIn
    {
        private static readonly Guid DefaultTemplateId = new Guid("00000000-0000-0000-0000-000000000001");
        private static readonly Dictionary<long, LantavoJobItem> Jobs = new Dictionary<long, LantavoJobItem>();
        private static readonly Dictionary<Guid, LantavoJobTemplateSubset> TemplateSubsets = new Dictionary<Guid, LantavoJobTemplateSubset>
        {
            { DefaultTemplateId, new LantavoJobTemplateSubset { Id = DefaultTemplateId, DisplayName = "Default", TemplateType = LantavoTemplateType.PredefinedTemplate } }
        };
        private static readonly Dictionary<Guid, LantavoJobItem> TemplateJobs = new Dictionary<Guid, LantavoJobItem> { { DefaultTemplateId, NewJob(LantavoJobTypes.PrintMono, 1) } };
        private static long _lastJobId;

        public void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions)
        {
            var templateId = templateOptions.RequestedTemplateType == LantavoTemplateType.Template && TemplateJobs.ContainsKey(templateOptions.TemplateId) ? templateOptions.TemplateId : DefaultTemplateId;
            var template = ServiceGetTemplate(templateId, templateOptions.CreateWorkingTemplate || templateOptions.RequestedTemplateType == LantavoTemplateType.WorkingTemplate);
            var job = NewJob(templateOptions.JobType, 0);
            job.JobTitle = template.JobItem.JobTitle;
            ReplyJob(LantavoJobItemResult.NoError, customId, job, template);
        }

        public void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool createWorkingTemplate, string securityToken, bool getLastJobTemplate)
        {
            var job = Copy(FindJob(jobItemId, securityToken));
            if (job != null)
            {
                job.Id = 0;
            }
            ReplyJob(job == null ? LantavoJobItemResult.NotFound : LantavoJobItemResult.NoError, customId, job, job == null ? null : ServiceGetTemplate(DefaultTemplateId, createWorkingTemplate));
        }

        public void ServiceOpenJobItem(Guid customId, long jobItemId, bool createWorkingTemplate, string securityToken)
        {
            var job = FindJob(jobItemId, securityToken);
            ReplyJob(job == null ? LantavoJobItemResult.NotFound : LantavoJobItemResult.NoError, customId, job, job == null ? null : ServiceGetTemplate(DefaultTemplateId, createWorkingTemplate));
        }

        public void ServiceUndoOpenJobItem(long jobItemId)
        {
            Console.WriteLine($"Job {jobItemId} is no longer open.");
        }

        /// <summary>
        /// Keeps the job and queues it: as pending to print, or stored.
        /// </summary>
        public void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken)
        {
            lock (Sync)
            {
                jobItem.Id = jobItem.Id > 0 ? jobItem.Id : ++_lastJobId;
                Jobs[jobItem.Id] = jobItem;
                foreach (var queue in Queues.Values)
                {
                    queue.RemoveAll(x => x.Id == jobItem.Id);
                }
                var subset = new LantavoJobItemSubset
                {
                    Id = jobItem.Id,
                    JobFileSubsets = jobItem.JobFiles.Select(f => new LantavoJobFileSubset
                    {
                        JobPageSubsets = f.JobPages.Select(p => new LantavoJobPageSubset
                        {
                            JobAreaSubsets = p.JobAreas.Select(a => new LantavoJobAreaSubset { TargetId = a.TargetId, MediaIdentifier = a.MediaIdentifier }).ToList()
                        }).ToList()
                    }).ToList()
                };
                Queues[submissionMode == LantavoSubmissionMode.StoreInQueue ? LantavoJobQueue.StoredJobs : LantavoJobQueue.PendingJobs].Add(subset);
            }
            Console.WriteLine($"Job {jobItem.Id} \"{jobItem.JobTitle}\" submitted ({submissionMode}): {jobItem.JobFiles.Count} file(s), {jobItem.JobFiles.Sum(x => x.JobPages.Count)} page(s)");
            InformChanges(submissionMode == LantavoSubmissionMode.StoreInQueue
                ? LantavoChanges.JobQueueStatusOfStoredJobsQueue
                : LantavoChanges.JobsOnPendingJobsQueue | LantavoChanges.JobQueueStatusOfPendingJobsQueue);
            PrintPendingJobsLater();
        }

        public void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers) => Console.WriteLine("No detections to cancel: " + string.Join(", ", fileIdentifiers ?? new string[0]));

        public void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail) => Console.WriteLine($"Client detects {fileDetail?.OriginalFileName}");

        public void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail) => Console.WriteLine($"Client detected {fileDetail?.OriginalFileName}");

        public void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails) => Console.WriteLine($"Client detected page {indexWithinPageDetails}");

        public IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets()
        {
            lock (Sync)
            {
                return TemplateSubsets.Values.Where(x => x.TemplateType != LantavoTemplateType.WorkingTemplate).ToList();
            }
        }

        /// <summary>
        /// The template, or, when asked for, a working template made from it for one job.
        /// </summary>
        public LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate)
        {
            lock (Sync)
            {
                if (!TemplateJobs.TryGetValue(templateId, out var job))
                {
                    return null;
                }
                if (!createWorkingTemplate)
                {
                    return new LantavoJobTemplate { Id = templateId, JobItem = job };
                }
                var id = Guid.NewGuid();
                TemplateJobs[id] = job;
                TemplateSubsets[id] = new LantavoJobTemplateSubset { Id = id, DisplayName = TemplateSubsets[templateId].DisplayName, TemplateType = LantavoTemplateType.WorkingTemplate };
                return new LantavoJobTemplate { Id = id, JobItem = job };
            }
        }

        public bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob)
        {
            lock (Sync)
            {
                if (!TemplateJobs.ContainsKey(templateId))
                {
                    return false;
                }
                TemplateJobs[templateId] = templateJob;
            }
            InformChanges(LantavoChanges.UpdateTemplateSubsets);
            return true;
        }

        /// <summary>
        /// A template of the job's settings: the file that holds the page, with that page only.
        /// </summary>
        public Guid ServiceCreateTemplate(LantavoJobItem jobItem, int pageIndex, string displayName, int userId, bool isPrivate)
        {
            var id = Guid.NewGuid();
            var file = jobItem.JobFiles.FirstOrDefault(f => f.JobPages.Any(p => p.OrderIndex == pageIndex)) ?? jobItem.JobFiles.FirstOrDefault();
            var template = NewJob(jobItem.JobType, 0);
            template.JobTitle = displayName;
            if (file != null)
            {
                file.JobPages = file.JobPages.Where(p => p.OrderIndex == pageIndex).DefaultIfEmpty(file.JobPages.FirstOrDefault()).Where(p => p != null).ToList();
                template.JobFiles = new List<LantavoJobFile> { file };
            }
            lock (Sync)
            {
                TemplateJobs[id] = template;
                TemplateSubsets[id] = new LantavoJobTemplateSubset { Id = id, DisplayName = displayName, TemplateType = LantavoTemplateType.Template, UserId = userId, IsPrivate = isPrivate };
            }
            InformChanges(LantavoChanges.UpdateTemplateSubsets);
            return id;
        }

        public void ServiceDeleteTemplate(Guid templateId) => ChangeTemplate(templateId, x => { TemplateSubsets.Remove(templateId); TemplateJobs.Remove(templateId); });

        public void ServiceRenameTemplate(Guid templateId, string newName) => ChangeTemplate(templateId, x => x.DisplayName = newName);

        public void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate) => ChangeTemplate(templateId, x => x.IsPrivate = isPrivate);

        public void ServiceRetireWorkingTemplate(Guid templateId)
        {
            lock (Sync)
            {
                if (TemplateSubsets.TryGetValue(templateId, out var template) && template.TemplateType == LantavoTemplateType.WorkingTemplate)
                {
                    TemplateSubsets.Remove(templateId);
                    TemplateJobs.Remove(templateId);
                }
            }
        }

        /// <summary>
        /// Detects the pages of a file that a client added to the job with key customId, and
        /// reports the job file with them.
        /// </summary>
        private void SendJobFileDetail(Guid interactionId, Guid? customId, string path, ILantavoFileInfoBasic fileInfo)
        {
            var name = fileInfo.DisplayFullPath ?? fileInfo.FullPath;
            var extension = Path.GetExtension(name).ToLowerInvariant();
            var type = extension == ".pdf" ? LantavoFileType.Pdf : extension == ".txt" ? LantavoFileType.Text
                : new[] { ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".pnm" }.Contains(extension) ? LantavoFileType.Image : LantavoFileType.Unknown;
            var pages = type == LantavoFileType.Pdf ? Math.Max(1, Regex.Matches(File.ReadAllText(path), @"/Type\s*/Page\b(?!s)").Count) : 1;
            var job = NewJob(LantavoJobTypes.PrintMono, pages);
            var file = job.JobFiles[0];
            file.OriginalFileName = name;
            file.HashCode = fileInfo.Fingerprint;
            file.FileDetail = new LantavoFileDetail
            {
                OriginalFileName = name,
                FileType = type,
                HashCode = fileInfo.Fingerprint,
                FileSizeInBytes = fileInfo.Size,
                TotalNumberOfPages = pages,
                PageDetails = Enumerable.Range(0, pages).Select(i => new LantavoPageDetail { PageIndex = i }).ToList()
            };
            var callback = _callback;
            Task.Run(() => callback.ServiceCallbackHandleFileDetailFinished(interactionId, customId, file));
        }

        /// <summary>
        /// A job with one file of the given pages, each page one area on the host printer; no file for no pages.
        /// </summary>
        private static LantavoJobItem NewJob(LantavoJobTypes jobType, int pages)
        {
            var job = new LantavoJobItem { JobType = jobType, AccountingSetting = new LantavoAccountingSetting(), SecurePrintingMode = LantavoSecurePrintingMode.AccountInfoAndId };
            if (pages > 0)
            {
                job.JobFiles.Add(new LantavoJobFile
                {
                    JobPages = Enumerable.Range(0, pages).Select(i => new LantavoJobPage
                    {
                        PageIndex = i,
                        OrderIndex = i,
                        JobAreas = { new LantavoJobArea { TargetId = HostPrinterId, JobPanels = { new LantavoJobPanel { JobObjects = { new LantavoJobObject() } } } } }
                    }).ToList()
                });
            }
            return job;
        }

        private LantavoJobItem FindJob(long jobItemId, string securityToken)
        {
            lock (Sync)
            {
                return Jobs.TryGetValue(jobItemId, out var job) && (!JobSecurityTokens.TryGetValue(jobItemId, out var token) || token == securityToken) ? job : null;
            }
        }

        private static T Copy<T>(T value) where T : class
        {
            if (value == null)
            {
                return null;
            }
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private void ReplyJob(LantavoJobItemResult result, Guid customId, LantavoJobItem job, LantavoJobTemplate template)
        {
            var callback = _callback;
            Task.Run(() => callback.ServiceCallbackHandleJobItemResult(result, customId, job, template?.Id ?? Guid.Empty, template?.JobItem));
        }

        private static void ChangeTemplate(Guid templateId, Action<LantavoJobTemplateSubset> change)
        {
            lock (Sync)
            {
                if (TemplateSubsets.TryGetValue(templateId, out var template))
                {
                    change(template);
                }
            }
            InformChanges(LantavoChanges.UpdateTemplateSubsets);
        }

        /// <summary>
        /// The pending jobs that are not held are printed a second later, unless the
        /// queue is paused.
        /// </summary>
        private static void PrintPendingJobsLater()
        {
            Task.Delay(1000).ContinueWith(t =>
            {
                List<LantavoJobItemSubset> printed;
                lock (Sync)
                {
                    if (_pendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Paused))
                    {
                        return;
                    }
                    printed = Queues[LantavoJobQueue.PendingJobs].Where(x => !x.IsOnHold).ToList();
                    Queues[LantavoJobQueue.PendingJobs].RemoveAll(printed.Contains);
                    Queues[LantavoJobQueue.FinishedJobs].AddRange(printed);
                }
                if (printed.Count > 0)
                {
                    Console.WriteLine("Printed job(s) " + string.Join(", ", printed.Select(x => x.Id)));
                    InformChanges(LantavoChanges.JobsOnPendingJobsQueue | LantavoChanges.JobsOnFinishedJobsQueue | LantavoChanges.JobQueueStatusOfPendingJobsQueue);
                }
            });
        }
    }
}
