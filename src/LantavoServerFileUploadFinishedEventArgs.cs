using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Contains information about a finished file upload to the server.
    /// </summary>
    public class LantavoServerFileUploadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the id of the upload request.
        /// </summary>
        public Guid RequestId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the upload was successfull.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Initializes a new instance of the LantavoServerFileUploadFinishedEventArgs class
        /// </summary>
        /// <param name="requestId">the id of the upload request</param>
        /// <param name="success">a flag indicating wether the upload was successfull or not</param>
        public LantavoServerFileUploadFinishedEventArgs(Guid requestId, bool success)
            : base()
        {
            // Both values are fixed at construction. RequestId lets a listener match this result
            // to the upload request it issued.
            RequestId = requestId;
            Success = success;
        }
    }
}
