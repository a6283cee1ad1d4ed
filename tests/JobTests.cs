/*
 * Tests the job controllers against the fixture's server. It covers the job queues with pause,
 * order, hold and delete, and job items built from files, from templates and from stored jobs.
 * Each test instance writes small text files into its own temporary folder, each ending in a new
 * guid. JobWithFilesAsync polls until a job item has the expected number of files and is
 * submittable. SubmitNewJobAsync builds a one-file job, submits it, and finds its queue id as the
 * only id that was in no queue before.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Example;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.Lantavo.Client.Tests
{
    /// <summary>
    /// Jobs 9 and 10: the job queues, and jobs made from files, from other jobs and from templates.
    /// </summary>
    public sealed class JobTests : IClassFixture<LantavoServerFixture>, IDisposable
    {
        private readonly LantavoServerFixture _server;
        /// <summary>
        /// This folder belongs to one instance; the constructor creates it and Dispose removes it
        /// with its contents.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-jobs-" + Guid.NewGuid().ToString("N"));

        public JobTests(LantavoServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string NewFile(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            // The appended guid makes every file's content different, even when the same name and
            // text are used again.
            File.WriteAllText(path, content + Guid.NewGuid());
            return path;
        }

        private static async Task<ILantavoClientJobInfoReadOnly> JobWithFilesAsync(LantavoExampleClient client, Guid jobKey, int files)
        {
            // Both conditions must hold within 30 seconds: the expected file count alone does not
            // mean the job can already be submitted.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => client.JobItemsController.GetJobInfoOrNullByKey(jobKey)?.JobItem?.JobFiles.Count == files
                && client.JobItemsController.GetJobInfoOrNullByKey(jobKey).IsSubmittable, 30));
            return client.JobItemsController.GetJobInfoOrNullByKey(jobKey);
        }

        private async Task<long> SubmitNewJobAsync(LantavoExampleClient client, LantavoSubmissionMode mode)
        {
            var jobKey = Guid.NewGuid();
            var queues = client.JobQueuesController;
            // Collects the ids of all jobs in any of the three queues. The new job is then the one
            // id outside this list, whichever queue the server put it in.
            var known = queues.PendingJobs.Concat(queues.FinishedJobs).Concat(queues.StoredJobs).Select(x => x.Id).ToList();
            await client.JobItemsController.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, client.JobItemsController.CreateFileInfosFromFilePaths(new[] { NewFile("page.txt", "page") }), null);
            await JobWithFilesAsync(client, jobKey, 1);
            Assert.True(client.JobItemsController.SubmitJobItem(jobKey, mode, Guid.Empty));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Concat(queues.FinishedJobs).Concat(queues.StoredJobs).Any(x => !known.Contains(x.Id))));
            // Single fails if more than one new id appeared in the meantime.
            return queues.PendingJobs.Concat(queues.FinishedJobs).Concat(queues.StoredJobs).Single(x => !known.Contains(x.Id)).Id;
        }

        [Fact]
        public async Task PendingJobsAreMovedReversedHeldAndPrintedWhenTheQueueRuns()
        {
            using var client = await _server.LoggedOnClientAsync();
            var queues = client.JobQueuesController;
            // Pausing keeps the submitted jobs in the pending queue, so their order can be changed
            // before any is printed.
            queues.SetPendingJobsQueueStatusPaused(true);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Paused)));
            // The submissions are awaited one after another, so ids holds them in submission
            // order, which is the expected pending order.
            var ids = new[] { await SubmitNewJobAsync(client, LantavoSubmissionMode.Print), await SubmitNewJobAsync(client, LantavoSubmissionMode.Print), await SubmitNewJobAsync(client, LantavoSubmissionMode.Print) };
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Select(x => x.Id).SequenceEqual(ids)));

            queues.ReversePendingJobsOrder();
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Select(x => x.Id).SequenceEqual(ids.Reverse())));
            // Moves ids[0] to position 0: the reversed order [2, 1, 0] becomes [0, 2, 1].
            queues.MovePendingJobs(new[] { ids[0] }, 0, false);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Select(x => x.Id).SequenceEqual(new[] { ids[0], ids[2], ids[1] })));
            queues.ModifyJobs(null, LantavoJobItemModification.Delete, Guid.Empty);
            queues.ModifyJobs(new[] { ids[1] }, LantavoJobItemModification.Hold, Guid.Empty);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.GetJobItemSubset(ids[1]).IsOnHold));
            // An id that no queue holds yields a subset whose Id is 0.
            Assert.Equal(0, queues.GetJobItemSubset(long.MaxValue).Id);

            queues.SetPendingJobsQueueStatusPaused(false);
            // Once the queue runs, the held job stays pending on its own while ids[2] appears
            // among the finished jobs.
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Select(x => x.Id).SequenceEqual(new[] { ids[1] }) && queues.FinishedJobs.Any(x => x.Id == ids[2])));
            queues.ModifyJobs(new[] { ids[1] }, LantavoJobItemModification.Delete, Guid.Empty);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.PendingJobs.Count == 0));
        }

        [Fact]
        public async Task UnknownTemplateLeavesTheJobAsItIsAndNoJobIsMadeLoggedOff()
        {
            using var client = await _server.LoggedOnClientAsync();
            var jobs = client.JobItemsController;
            var jobKey = Guid.NewGuid();
            await jobs.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(new[] { NewFile("a.txt", "a") }), null);
            var info = await JobWithFilesAsync(client, jobKey, 1);
            // This is the template id the job got when it was built; applying an unknown template
            // must leave it unchanged.
            var templateId = info.TemplateId;

            // A new random guid matches no template.
            jobs.ApplyTemplate(jobKey, Guid.NewGuid(), info.JobItem.JobPages, false);

            Assert.Equal(templateId, jobs.GetJobInfoOrNullByKey(jobKey).TemplateId);
            client.ConnectionController.LogOff();
            // Once logged off, adding files to a new job key must report false.
            Assert.False(await jobs.TriggerAddFilesToJobItemAsync(Guid.NewGuid(), LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(new[] { NewFile("b.txt", "b") }), null));
        }

        [Fact]
        public async Task JobIsBuiltFromFilesFromATemplateAndFromAnExistingJobAndReopened()
        {
            using var client = await _server.LoggedOnClientAsync();
            var jobs = client.JobItemsController;
            var jobKey = Guid.NewGuid();
            // This small PDF text holds two page objects, which is why this file is expected to
            // yield two pages.
            var pdf = NewFile("two.pdf", "%PDF-1.4\n1 0 obj << /Type /Pages >> endobj\n2 0 obj << /Type /Page >> endobj\n3 0 obj << /Type /Page >> endobj\n%");

            // Three batches, added one after the other while the first still runs.
            await jobs.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(new[] { NewFile("a.txt", "a") }), null);
            await jobs.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(new[] { pdf }), null);
            await jobs.TriggerAddFilesToJobItemAsync(jobKey, LantavoJobTypes.PrintMono, jobs.CreateFileInfosFromFilePaths(new[] { NewFile("c.txt", "c") }), null);
            // Waits for all three files, one from each batch.
            var info = await JobWithFilesAsync(client, jobKey, 3);

            // Pages keep the order of the batches, and Distinct folds the PDF's two pages into one
            // name.
            Assert.Equal(new[] { "a.txt", "two.pdf", "c.txt" }, info.JobItem.JobPages.Select(x => Path.GetFileName(x.JobFile.OriginalFileName)).Distinct());
            // Pages per file in FileIndex order: one for each text file and two for the PDF.
            Assert.Equal(new[] { 1, 2, 1 }, info.JobItem.JobFiles.OrderBy(x => x.FileIndex).Select(x => x.JobPages.Count));
            Assert.NotEqual(Guid.Empty, info.TemplateId);

            var templateId = jobs.CreateTemplateFromJob(jobKey, "template-" + jobKey, info.JobItem.JobPages[1], 0, false);
            // This call passes true as its last argument, and this template is later missing from
            // the provider, while the first template is shown.
            var privateId = jobs.CreateTemplateFromJob(jobKey, "private-" + jobKey, info.JobItem.JobPages[0], 4711, true);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => jobs.JobTemplateSubsets.Any(x => x.Id == templateId) && jobs.JobTemplateSubsets.Any(x => x.Id == privateId)));
            // The provider also takes the user accounting controller. Its list leaves out the
            // private template, although the jobs controller lists both.
            var provider = new LantavoJobTemplateSubsetProvider(jobs, client.UserAccountingController);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => provider.JobTemplateSubsets.Any(x => x.Id == templateId)));
            Assert.DoesNotContain(provider.JobTemplateSubsets, x => x.Id == privateId);

            var fromTemplate = Guid.NewGuid();
            // Resetting a new key with the template id builds a job titled with the template's
            // name.
            jobs.ResetJobItem(fromTemplate, LantavoJobTypes.PrintMono, templateId);
            Assert.True(await LantavoExampleClient.WaitForAsync(() => jobs.GetJobItemOrNullByKey(fromTemplate)?.JobTitle == "template-" + jobKey));

            var queues = client.JobQueuesController;
            var known = queues.StoredJobs.Select(x => x.Id).ToList();
            // Submitting with StoreInQueue removes the local job item at once, which the next line
            // checks right after the call.
            Assert.True(jobs.SubmitJobItem(jobKey, LantavoSubmissionMode.StoreInQueue, Guid.Empty));
            Assert.Null(jobs.GetJobInfoOrNullByKey(jobKey));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.StoredJobs.Any(x => !known.Contains(x.Id))));
            var stored = queues.StoredJobs.Single(x => !known.Contains(x.Id)).Id;

            var copyKey = Guid.NewGuid();
            // Copying the stored job gives a new item with the same three files and four pages,
            // but Id 0.
            jobs.ConstructNewJobItemFromExisting(copyKey, stored, false, null, false);
            var copy = await JobWithFilesAsync(client, copyKey, 3);
            Assert.Equal(4, copy.JobItem.JobPages.Count);
            Assert.Equal(0, copy.JobItem.Id);

            var openKey = Guid.NewGuid();
            // Opening, unlike copying, keeps the stored job's id, so submitting it again stores
            // over that same job.
            jobs.OpenJobItem(openKey, stored, null);
            Assert.Equal(stored, (await JobWithFilesAsync(client, openKey, 3)).JobItem.Id);
            // Target 77 is set on the opened job. After it is stored again, every area of every
            // page of that job must carry this target.
            jobs.SetTargetForJobItemByKey(openKey, 77);
            Assert.True(jobs.SubmitJobItem(openKey, LantavoSubmissionMode.StoreInQueue, Guid.Empty));
            Assert.True(await LantavoExampleClient.WaitForAsync(() => queues.GetJobItemSubset(stored).JobFileSubsets.SelectMany(f => f.JobPageSubsets).SelectMany(p => p.JobAreaSubsets).All(a => a.TargetId == 77)));
        }
    }
}
