using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides information if a LantavoClientToClient request has been accepted or rejected
    /// </summary>
    public class LantavoPrintSetReceiveRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the PrintSet
        /// </summary>
        public LantavoPrintSet PrintSet { get; private set; }

        /// <summary>
        /// Gets or sets accepted
        /// </summary>
        public bool? Accepted { get; set; }

        /// <summary>
        /// Initializes a new instance of the LantavoPrintSetReceiveRequestEventArgs class
        /// </summary>
        /// <param name="printSet">the print job</param>
        /// <param name="accepted">not set</param>
        public LantavoPrintSetReceiveRequestEventArgs(LantavoPrintSet printSet, bool? accepted)
            : base()
        {
            // Accepted stays writable after construction so a handler can record its answer; null
            // stands for no answer yet.
            PrintSet = printSet;
            Accepted = accepted;
        }
    }

    /// <summary>
    /// Provides information about a print test from another client
    /// </summary>
    public class LantavoPrintSetReceiveTestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the id of the printer
        /// </summary>
        public long PrinterId { get; private set; }

        /// <summary>
        /// Gets or sets accepted
        /// </summary>
        public bool? Accepted { get; set; }

        /// <summary>
        /// Initializes a new instance of the LantavoPrintSetReceiveTestEventArgs class
        /// </summary>
        /// <param name="printerId">the id of the printer</param>
        /// <param name="accepted">not set</param>
        public LantavoPrintSetReceiveTestEventArgs(long printerId, bool? accepted)
            : base()
        {
            // As with the print set request, a handler may set Accepted later; null means no
            // decision was made. PrinterId is fixed once constructed.
            PrinterId = printerId;
            Accepted = accepted;
        }
    }

    /// <summary>
    /// Provides information if a LantavoClientToClient request for interruption has been received
    /// </summary>
    public class LantavoPrintSetInterruptRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the PrintJobId of the Job to be interrupted
        /// </summary>
        public long PrintJobId { get; private set; }

        /// <summary>
        /// Gets the type of cancel that is to be performed.
        /// <see cref="LantavoCancelType">LantavoCancelType enum for possible values</see>
        /// </summary>
        public LantavoCancelType CancelType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the LantavoPrintSetInterruptRequestEventArgs class
        /// </summary>
        /// <param name="printJobId">the id of the printjob</param>
        /// <param name="cancelType">the type of interrupt</param>
        public LantavoPrintSetInterruptRequestEventArgs(long printJobId, LantavoCancelType cancelType)
            : base()
        {
            // Both values are fixed at construction; handlers can read but not change which job to
            // interrupt or how.
            PrintJobId = printJobId;
            CancelType = cancelType;
        }
    }
}
