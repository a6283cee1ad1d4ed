using System;
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Read-only view of a client job. LantavoClientJobInfoReadOnly holds the names of its changed
    /// properties.
    /// </summary>
    public interface ILantavoClientJobInfoReadOnly : INotifyPropertyChanged
    {
        LantavoJobItem JobItem
        {
            get;
        }

        bool IsSubmittable
        {
            get;
        }

        LantavoJobItemResult Result
        {
            get;
        }

        Guid TemplateId
        {
            get;
        }

        LantavoJobItem WorkingTemplate
        {
            get;
        }

        /// <summary>
        /// Identifier of the target that the job is sent to.
        /// </summary>
        long TargetId
        {
            get;
        }

        /// <summary>
        /// True when the job was opened again instead of being newly created.
        /// </summary>
        bool WasReopened
        {
            get;
        }

        /// <summary>
        /// Property to store the original Job Key when the job is replicated
        /// </summary>
        Guid? JobKey
        {
            get;
        }
    }
}
