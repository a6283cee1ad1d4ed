/*
 * Adds the job and template operations to the service contract, and the callbacks that carry their
 * outcomes back. The job calls return void, so a client keeps the customId of each request to
 * match what the callbacks deliver later. The template calls are request-reply and return their
 * result directly. File detail passes both ways, and every call and callback in it carries an
 * interactionId and an optional customId. The two plain interfaces at the end declare the
 * callbacks without WCF attributes, so code can depend on only the job part or only the
 * file-detail part.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Jobs that a client works on: made from a template or an existing job, filled with files
    /// (whose details the server detects and sends back), submitted; and the job templates. The
    /// server answers a job request through ServiceCallbackHandleJobItemResult with the request's
    /// custom id, and reports each file of a job with the job's key as custom id.
    /// </summary>
    public partial interface ILantavoService
    {
        /// <summary>
        /// customId is chosen by the caller; if it repeats one that is still pending, the two
        /// answers cannot be told apart.
        /// </summary>
        [OperationContract]
        void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions);

        /// <summary>
        /// onlyNotPrintedItems and getLastJobTemplate appear only on this variant, and
        /// securityToken is a plain string here, unlike the Guid authenticationToken of
        /// ServiceSubmitJobItem.
        /// </summary>
        [OperationContract]
        void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool createWorkingTemplate, string securityToken, bool getLastJobTemplate);

        [OperationContract]
        void ServiceOpenJobItem(Guid customId, long jobItemId, bool createWorkingTemplate, string securityToken);

        /// <summary>
        /// Takes only the job id, with no custom id or token.
        /// </summary>
        [OperationContract]
        void ServiceUndoOpenJobItem(long jobItemId);

        /// <summary>
        /// The one job call that hands a whole LantavoJobItem to the server; the other job calls
        /// refer to a job by its long id.
        /// </summary>
        [OperationContract]
        void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        /// <summary>
        /// Cancels by file identifier strings, whereas ServiceCallbackCancelFileDetailDetection
        /// names the interactions to cancel by Guid.
        /// </summary>
        [OperationContract]
        void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers);

        /// <summary>
        /// The Init and Done calls share one signature; customId is nullable, so a file detail need
        /// not belong to any request.
        /// </summary>
        [OperationContract]
        void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        [OperationContract]
        void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// indexWithinPageDetails gives the position of pageDetail, and
        /// ServiceCallbackHandlePageDetailFinished carries an index of the same name back.
        /// </summary>
        [OperationContract]
        void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        [OperationContract]
        IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets();

        [OperationContract]
        LantavoJobTemplate ServiceGetTemplate(Guid templateId, bool createWorkingTemplate);

        [OperationContract]
        bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Returns a Guid, the type that the other template operations take as templateId.
        /// </summary>
        [OperationContract]
        Guid ServiceCreateTemplate(LantavoJobItem jobItem, int pageIndex, string displayName, int userId, bool isPrivate);

        [OperationContract]
        void ServiceDeleteTemplate(Guid templateId);

        [OperationContract]
        void ServiceRenameTemplate(Guid templateId, string newName);

        [OperationContract]
        void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate);

        [OperationContract]
        void ServiceRetireWorkingTemplate(Guid templateId);
    }

    public partial interface ILantavoServiceCallback : ILantavoServiceCallbackJobManagement, ILantavoServiceCallbackFileDetail
    {
        /// <summary>
        /// One-way, so the server does not wait for the client and the method must return void. new
        /// hides the identical member of ILantavoServiceCallbackJobManagement, so a single public
        /// method in an implementing class serves both.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);

        /// <summary>
        /// Names the interactions to cancel by the same Guid interactionId that the other
        /// file-detail callbacks carry.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        new void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);
    }

    /// <summary>
    /// The job result callback on its own, free of WCF attributes, for handlers that need only this
    /// part.
    /// </summary>
    public interface ILantavoServiceCallbackJobManagement
    {
        void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob);
    }

    /// <summary>
    /// The file-detail callbacks without WCF attributes, grouped so that a handler can take just
    /// this part of ILantavoServiceCallback.
    /// </summary>
    public interface ILantavoServiceCallbackFileDetail
    {
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);

        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);
    }
}
