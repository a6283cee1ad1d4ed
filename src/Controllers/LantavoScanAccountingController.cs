namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Linq;
    using System.ServiceModel;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// This controller is used to do scanaccounting for AFE-jobs.
    /// </summary>
    public class LantavoScanAccountingController : LantavoController, ILantavoScanAccountingController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoScanAccountingController"/> class.
        /// </summary>
        /// <param name="communicationContext">
        /// The communication context.
        /// </param>
        /// <param name="changesManager">
        /// The changes Manager.
        /// </param>
        /// <param name="connectionController">
        /// The connection controller.
        /// </param>
        public LantavoScanAccountingController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
        }

        #region ILantavoScanAccountingController Members

        /// <summary>
        /// Does the scan accounting.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <exception cref="System.ArgumentNullException">jobItem is null</exception>
        public void DoScanAccounting(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // Only CommunicationException is caught and traced; any other exception reaches the
            // caller. After a caught failure the caller gets no signal that the job was not
            // submitted.
            try
            {
                CommunicationContext.ExecuteNoCatch(
                    service => { service.ServiceScanAccounting(jobItem); },
                    "service.ServiceScanAccounting(jobItem)",
                    "DoScanAccounting"
                    );

                // This runs only if the service call returned. Note that {1} is the job id and {0}
                // the file count, and that a null JobFiles throws here after the job was sent.
                LantavoTracer.TraceInfo(
                    "Successfully submitted job {1} with {0} jobfiles for scan accounting.",
                    jobItem.JobFiles.Count(),
                    jobItem.Id
                    );
            }
            catch (CommunicationException e)
            {
                // CommFailed gets sometimes fired unnecessarily resulting in a comm exception
                // Since the scan job works in this case, the catch for the comm exception is a temporary fix only
                LantavoTracer.TraceException(e, "THIS CATCH IS A TEMPORARY FIX ONLY.");
            }
        }

        #endregion
    }
}
