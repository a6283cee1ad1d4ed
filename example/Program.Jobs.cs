/*
 * Carries out the job-queue and job commands: showing and reordering the server's queues, building
 * a job and submitting it, and listing and adding templates. A job can be built from files, from a
 * template, from an existing job or by opening one. Requests go out through the queues and job
 * items controllers, and results are read back by polling their lists until the change appears.
 * Each job being built lives under a fresh Guid key in the job items controller, which ties
 * together its creation, the wait for its files to be prepared and its submission. To find the new
 * job after submitting, the ids already in any queue are captured first, and the wait looks for an
 * id outside them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// Jobs 9 and 10: the server's job queues, and jobs made from files, from other jobs and from templates.
    /// </summary>
    public static partial class Program
    {
        private static async Task<int?> RunJobCommandAsync(LantavoExampleClient client, string command, string[] arguments)
        {
            var queues = client.JobQueuesController;
            var jobs = client.JobItemsController;
            switch (command)
            {
                case "queues":
                    // Describe marks jobs on hold. The stored queue also shows the job count taken
                    // from its queue status.
                    Console.WriteLine($"Pending ({queues.PendingJobsQueueStatus}): " + string.Join(", ", queues.PendingJobs.Select(Describe)));
                    Console.WriteLine("Finished: " + string.Join(", ", queues.FinishedJobs.Select(Describe)));
                    Console.WriteLine($"Stored ({queues.StoredJobQueueStatus.NumberOfJobs} jobs): " + string.Join(", ", queues.StoredJobs.Select(Describe)));
                    return 0;
                case "queue-pause":
                    var paused = bool.Parse(arguments[0]);
                    queues.SetPendingJobsQueueStatusPaused(paused);
                    // Done once the Paused flag in the status matches the request, whatever other
                    // flags are set.
                    return await WaitAndSayAsync(() => queues.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Paused) == paused, () => "Pending queue: " + queues.PendingJobsQueueStatus);
                case "jobs-move":
                    // The ids to move follow the position, and the word "relative" may appear
                    // anywhere among them. For example, "-1 7 9 relative" passes ids 7 and 9,
                    // position -1 and relative true.
                    var moved = arguments.Skip(1).Where(x => x != "relative").Select(long.Parse).ToList();
                    queues.MovePendingJobs(moved, int.Parse(arguments[0]), arguments.Contains("relative"));
                    // No condition marks the move as done, so the list is printed after a fixed
                    // second.
                    await Task.Delay(1000);
                    Console.WriteLine("Pending: " + string.Join(", ", queues.PendingJobs.Select(Describe)));
                    return 0;
                case "jobs-reverse":
                    // The expected order is the current ids reversed, taken before the request so
                    // the wait can compare against it.
                    var order = queues.PendingJobs.Select(x => x.Id).Reverse().ToList();
                    queues.ReversePendingJobsOrder();
                    return await WaitAndSayAsync(() => queues.PendingJobs.Select(x => x.Id).SequenceEqual(order), () => "Pending: " + string.Join(", ", queues.PendingJobs.Select(Describe)));
                case "jobs-modify":
                    // The modification name is matched ignoring case.
                    var modification = Enum.Parse<LantavoJobItemModification>(arguments[0], true);
                    queues.ModifyJobs(arguments.Skip(1).Select(long.Parse).ToList(), modification, Guid.Empty);
                    await Task.Delay(1000);
                    Console.WriteLine("Pending: " + string.Join(", ", queues.PendingJobs.Select(Describe)));
                    return 0;
                case "job":
                    var subset = queues.GetJobItemSubset(long.Parse(arguments[0]));
                    // A null subset, or one with id 0, counts as no job. Otherwise each file shows
                    // its page count and the distinct targets of its pages' areas, joined by '/'.
                    Console.WriteLine(subset == null || subset.Id == 0 ? "No job " + arguments[0] : "Job " + Describe(subset) + ": " + string.Join(", ", subset.JobFileSubsets.Select(f => f.JobPageSubsets.Count + " page(s) on target " + string.Join("/", f.JobPageSubsets.SelectMany(p => p.JobAreaSubsets).Select(a => a.TargetId).Distinct()))));
                    return 0;
                case "job-submit":
                case "job-template":
                case "job-from":
                case "job-open":
                    // One key serves all four ways of building a job, from creation through
                    // submission.
                    var jobKey = Guid.NewGuid();
                    if (command == "job-template")
                    {
                        // Templates may still be arriving, so the name is waited for before it is
                        // treated as unknown.
                        if (!await LantavoExampleClient.WaitForAsync(() => jobs.JobTemplateSubsets.Any(x => x.DisplayName == arguments[0])))
                        {
                            return Unknown("job template", arguments[0]);
                        }
                        // Starts the job under the key from the template's id. The job must exist
                        // before files are added to it, hence the wait that follows.
                        jobs.ResetJobItem(jobKey, LantavoJobTypes.PrintMono, jobs.JobTemplateSubsets.First(x => x.DisplayName == arguments[0]).Id);
                        await LantavoExampleClient.WaitForAsync(() => jobs.GetJobItemOrNullByKey(jobKey) != null);
                        // The template name is dropped so the remaining arguments read as they do
                        // for job-submit.
                        arguments = arguments.Skip(1).ToArray();
                    }
                    if (command == "job-submit" || command == "job-template")
                    {
                        // File paths run up to the word "store". Anything after it is not treated
                        // as a file.
                        await jobs.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(arguments.TakeWhile(x => x != "store")), null);
                    }
                    else if (command == "job-from")
                    {
                        jobs.ConstructNewJobItemFromExisting(jobKey, long.Parse(arguments[0]), false, null, false);
                    }
                    else
                    {
                        jobs.OpenJobItem(jobKey, long.Parse(arguments[0]), null);
                    }
                    // Ready when the job has at least as many files as paths given (one for
                    // job-from and job-open) and every file has finished preparation or
                    // qualification. For "job-submit a.pdf b.pdf store", two files are expected.
                    // 30 is passed as the wait's limit.
                    var ready = await LantavoExampleClient.WaitForAsync(() => jobs.GetJobInfoOrNullByKey(jobKey) is ILantavoClientJobInfoReadOnly info && info.JobItem != null
                        && info.JobItem.JobFiles.Count >= (command == "job-submit" || command == "job-template" ? arguments.TakeWhile(x => x != "store").Count() : 1)
                        && info.JobItem.JobFiles.All(f => f.PreparationStatus == LantavoPreparationStatuses.Finished || f.PreparationStatus == LantavoPreparationStatuses.QualificationDone), 30);
                    var jobInfo = jobs.GetJobInfoOrNullByKey(jobKey);
                    // If the wait ends without the job being ready, the job info's result, if any,
                    // is printed.
                    if (!ready)
                    {
                        Console.WriteLine("The job did not arrive: " + jobInfo?.Result);
                        return 1;
                    }
                    Console.WriteLine($"Job \"{jobInfo.JobItem.JobTitle}\" (id {jobInfo.JobItem.Id}, template {jobInfo.TemplateId}, reopened {jobInfo.WasReopened}): "
                        + string.Join(", ", jobInfo.JobItem.JobFiles.Select(f => $"{f.OriginalFileName} ({f.FileDetail?.FileType}, {f.JobPages.Count} page(s), {f.PreparationStatus})")) + $"; {jobInfo.JobItem.JobPages.Count} page(s), submittable {jobInfo.IsSubmittable}");
                    if (command == "job-open")
                    {
                        // Without a target id, an opened job is only shown and not submitted.
                        if (arguments.Length < 2)
                        {
                            return 0;
                        }
                        jobs.SetTargetForJobItemByKey(jobKey, long.Parse(arguments[1]));
                        // Reads the areas of the job item fetched before the target was set.
                        Console.WriteLine("Target of its areas: " + string.Join(", ", jobInfo.JobItem.AllJobAreas().Select(x => x.TargetId).Distinct()));
                    }
                    // Ids of every job already in a queue, taken before submission so the new job
                    // can be told apart. The job's own id is left out, so a reopened job counts as
                    // new once it appears again.
                    var pending = queues.PendingJobs.Concat(queues.StoredJobs).Concat(queues.FinishedJobs).Select(x => x.Id).Where(x => x != jobInfo.JobItem.Id).ToList();
                    // The word "store" anywhere in the arguments keeps the job in the stored queue
                    // instead of printing it.
                    var mode = arguments.Contains("store") ? LantavoSubmissionMode.StoreInQueue : LantavoSubmissionMode.Print;
                    if (!jobs.SubmitJobItem(jobKey, mode, Guid.Empty))
                    {
                        Console.WriteLine("The job was not submitted.");
                        return 1;
                    }
                    // Done when any queue holds an id that is not in the snapshot.
                    return await WaitAndSayAsync(() => queues.PendingJobs.Concat(queues.StoredJobs).Concat(queues.FinishedJobs).Any(x => !pending.Contains(x.Id)),
                        () => "Submitted as job " + string.Join(", ", queues.PendingJobs.Concat(queues.StoredJobs).Concat(queues.FinishedJobs).Where(x => !pending.Contains(x.Id)).Select(Describe)));
                case "templates":
                    // The provider filters the templates through the user accounting controller.
                    // The second line prints what it yields, under the label "For anonymous".
                    var provider = new LantavoJobTemplateSubsetProvider(jobs, client.UserAccountingController);
                    Console.WriteLine("Templates: " + string.Join(", ", jobs.JobTemplateSubsets.Select(x => $"{x.DisplayName} ({x.TemplateType}{(x.IsPrivate ? ", private to user " + x.UserId : "")})")));
                    Console.WriteLine("For anonymous: " + string.Join(", ", provider.JobTemplateSubsets.Select(x => x.DisplayName)));
                    return 0;
                case "template-add":
                    var templateKey = Guid.NewGuid();
                    jobs.OpenJobItem(templateKey, long.Parse(arguments[0]), null);
                    // The job's pages must have arrived, because the template is built from its
                    // first page.
                    await LantavoExampleClient.WaitForAsync(() => jobs.GetJobItemOrNullByKey(templateKey)?.JobPages.Count > 0);
                    var job = jobs.GetJobItemOrNullByKey(templateKey);
                    // A user id makes the template private to that user. A 0 or a missing id
                    // leaves it public.
                    var userId = arguments.Length > 2 ? int.Parse(arguments[2]) : 0;
                    var templateId = jobs.CreateTemplateFromJob(templateKey, arguments[1], job?.JobPages.FirstOrDefault(), userId, userId != 0);
                    // The message is fixed as soon as the template id is known. The wait ends when
                    // a template with that id is listed.
                    return await WaitAndSayAsync(() => jobs.JobTemplateSubsets.Any(x => x.Id == templateId), $"Template added: {arguments[1]} ({templateId})");
                default:
                    return null;
            }
        }

        private static string Describe(LantavoJobItemSubset job)
        {
            // The job's id, followed by " (held)" when the job is on hold.
            return job.Id + (job.IsOnHold ? " (held)" : "");
        }
    }
}
