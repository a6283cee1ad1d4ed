using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.FileSystem;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Contract for the job items held on the client, keyed by a client-side job key. It also
    /// receives file detail and job management callbacks from the server, so its collections can
    /// change outside the caller's own requests.
    /// </summary>
    public interface ILantavoJobItemsController : ILantavoController, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoServiceCallbackFileDetail, ILantavoServiceCallbackJobManagement
    {
        /// <summary>
        /// Read-only view of the job items by job key; changes go through the methods below so the
        /// JobItemChanged event can be raised.
        /// </summary>
        IReadOnlyDictionary<Guid, LantavoJobItem> JobItems
        {
            get;
        }

        /// <summary>
        /// Gets the job template subsets. This list of job template subsets will not be constructed holding ALL possible templates.
        /// Only the generic public templates (which are basically copies of the first page of the job) and the private templates (including
        /// their mediaGroupId) of the currently logged in user will be collected by the server. Additionally the user name stored in the
        /// interaction controller takes precedence over the current logged in user.
        /// If the login state should currently be not valid, only anonymous job templates will be collected.       
        /// </summary>
        ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets {
            // Filled by the server according to the login state, so its contents change when the
            // user logs on or off.
            get;
        }

        /// <summary>
        /// Occurs when a job info object changed (property or the collection itself has been changed)
        /// </summary>
        event EventHandler<LantavoJobInfoChangedEventArgs> JobInfoChanged;
        /// <summary>
        /// Raised when a job item is added, removed or replaced, with the action given by
        /// LantavoJobItemChangedAction.
        /// </summary>
        event EventHandler<LantavoJobItemChangedEventArgs> JobItemChanged;

        /// <summary>
        /// Gets the job info by key.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <returns>The job info requested if existent or <c>null</c> otherwise.</returns>
        ILantavoClientJobInfoReadOnly GetJobInfoOrNullByKey(Guid jobKey);


        /// <summary>
        /// Gets the job item by key or null.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <returns>The job item requested if found otherwise <c>null</c></returns>
        LantavoJobItem GetJobItemOrNullByKey(Guid jobKey);


        /// <summary>
        /// Constructs a new job item. This functon is a wrapper with options provided for
        /// the historical method ConstructNewJobItem.
        /// </summary>
        /// <param name="jobKey">The unique job key.</param>
        /// <param name="jobType">Type of the requested job.</param>        
        Task<LantavoJobItem> ConstructNewJobItemAsync(Guid jobKey, LantavoJobTypes jobType);

        /// <summary>
        /// Constructs a new job item.
        /// </summary>
        /// <param name="jobKey">The unique job key.</param>
        /// <param name="jobType">Type of the job.</param>
        /// <remarks>This method will make only use to the interaction controller in order to collect a job, working asynchonously.
        /// For use this method, you have to register a custom GetJobCallback at the server.</remarks>
        void ConstructNewJobItem(Guid jobKey, LantavoJobTypes jobType);

        /// <summary>
        /// Constructs a new job item from an existing job item. 
        /// If the job item does not yet exist it will be returned.
        /// </summary>
        /// <param name="jobKey">The key of the new job item.</param>
        /// <param name="jobItemId">The identifier of the source job item.</param>
        /// <param name="onlyNotPrintedItems">if set to <c>true</c> [only not printed items].</param>
        /// <param name="securityToken">The security token.</param>
        /// <param name="getLastJobTemplate">if set to <c>true</c> [get last job template].</param>
        void ConstructNewJobItemFromExisting(Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate);

        /// <summary>
        /// Opens the job item with the specified identifier.
        /// If the job does not yet exist it will be downloaded from a serverside existing job with the same id.
        /// This function could be used to address jobs which are not raw print jobs. The targeted jobtype
        /// is the job type stored at the server so the clientside is aware of the correct jobtype if the job
        /// is not stored client locally.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobItemId">The job item identifier.</param>
        void OpenJobItem(Guid jobKey, long jobItemId, string securityToken);

        /// <summary>
        /// Resets the job to default values with the provided job type and applies the template with the 
        /// specified template id if provided.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobType">Type of the job.</param>
        /// <param name="templateId">The template id.</param>
        void ResetJobItem(Guid jobKey, LantavoJobTypes jobType, Guid? templateId);

        /// <summary>
        /// Removes the job item by key.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        void RemoveJobItemByKey(Guid jobKey);

        /// <summary>
        /// Sets the item target for a job with the specified key.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="targetId">The target identifier.</param>
        void SetTargetForJobItemByKey(Guid jobKey, long targetId);

        /// <summary>
        /// Submits the job item. This method will block until the submit has been finished.
        /// </summary>
        /// <param name="jobKey">The client jobkey.</param>
        /// <param name="submissionMode">The submission mode.</param>
        /// <returns><c>true</c> if the job has been submitted otherwise <c>false</c></returns>
        bool SubmitJobItem(Guid jobKey, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        /// <summary>
        /// Triggers adding selected files into the job item when the target slate is going to be "released".
        /// This method thereby collects all serverside updated filenames and paths which are matching the fingerprints
        /// of the transferred files and set them into the job.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobType">Type of the job.</param>
        /// <param name="fileInfos">The selected file infos.</param>
        /// <param name="neighborJobPage">The job page originally requested.</param>
        Task<bool> TriggerAddFilesToJobItemAsync(Guid jobKey, LantavoJobTypes jobType, IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobPage neighborJobPage);

        /// <summary>
        /// Deletes the job files from job item.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="jobFiles">The job files.</param>
        bool DeleteJobFilesFromJobItem(Guid jobKey, IEnumerable<LantavoJobFile> jobFiles);

        /// <summary>
        /// Gets the job item subset.
        /// </summary>
        /// <param name="jobId">The identifier of the job.</param>
        /// <returns>An instance of type <see cref="LantavoJobItemSubset"/> matching the given job id or <c>null</c> if no job item could be found.</returns>
        LantavoJobItemSubset GetJobItemSubset(long jobId);

        /// <summary>
        /// Updates the currently active job as template for the account (currently the Anonymous user is stored as account) with the specified name.
        /// This function will be disabled as soon as the client is not connected or not logged on to the server.
        /// If <paramref name="templateId"/>  is provided and valid this function will call the server to block the
        /// job and retrieve the current settings before updating. This is intended due to prevent invalid jobs.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <param name="templateJob">The job holding the template contents.</param>
        /// <returns>
        /// <c>true</c> if a template already exists and has been updated otherwise <c>false</c>
        /// </returns>
        bool UpdateTemplate(Guid templateId, LantavoJobItem templateJob);


        /// <summary>
        /// Creates an empty tempate from the current contents of the job currently being out on the service slate.
        /// This method will only be disabled as soon as the the user is not logged in. If the user is logged in the
        /// user will be applied as the owner as long the <paramref name="isPrivate"/> is set.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="referencePage">The reference page.</param>
        /// <param name="isPrivate">if set to <c>true</c> [is private].</param>
        /// <returns>The id of the template created.</returns>
        Guid CreateTemplateFromJob(Guid jobKey, string displayName, LantavoJobPage referencePage, int userId, bool isPrivate);

        /// <summary>
        /// Creates an empty tempate from the current contents of the job currently being out on the service slate.
        /// This method will only be disabled as soon as the the user is not logged in. If the user is logged in the
        /// user will be applied as the owner as long the <paramref name="isPrivate"/> is set.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="isPrivate">if set to <c>true</c> [is private].</param>
        /// <returns>The id of the template created.</returns>
        Guid CreateTemplateFromWorkingTemplate(Guid jobKey, string displayName, int userId, bool isPrivate);
       
        /// <summary>
        /// Applies the specified template to the provided job.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="templateId">The template id.</param>
        /// <param name="modifyExistingPages">if set to <c>true</c> [modify existing pages].</param>
        void ApplyTemplate(Guid jobKey, Guid templateId, bool modifyExistingPages, bool createWorkingTemplate);
        /// <summary>
        /// Same as the overload above, but only the listed pages are changed instead of choosing
        /// between all existing pages or none.
        /// </summary>
        void ApplyTemplate(Guid jobKey, Guid templateId,IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate);

        /// <summary>
        /// Deletes the template with the specified templateId .
        /// </summary>
        /// <param name="templateId">The template id.</param>
        void DeleteTemplate(Guid templateId);

        /// <summary>
        /// Renames the template with the specified templateId to new name.
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <param name="newName">The new name.</param>
        void RenameTemplate(Guid templateId, string newName);

        /// <summary>
        /// Sets the privacy of the template with the specified templateId.
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <param name="isPrivate">if set to <c>true</c> [is private].</param>
        void SetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Resets the accounting values held for the current job to their defaults.
        /// </summary>
        void ResetAccountingSetting();


        /// <summary>
        /// Creates file infos from file paths and informs the server about the changed file system rights.
        /// </summary>
        /// <param name="filePaths">The file paths.</param>
        /// <returns>A list of instances matching the specified file paths.</returns>
        List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths);
    }
}
