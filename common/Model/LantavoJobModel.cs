using System;
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A job of the server's queues.
    /// </summary>
    public class LantavoJobItem : LantavoModelBase
    {
        public long Id { get; set; }

        public IList<LantavoJobFile> JobFiles { get; set; } = new List<LantavoJobFile>();
    }

    /// <summary>
    /// A file of a job.
    /// </summary>
    public class LantavoJobFile : LantavoModelBase
    {
    }

    /// <summary>
    /// The details the graphics engine detects in a file.
    /// </summary>
    public class LantavoFileDetail
    {
    }

    public class LantavoPageDetail
    {
    }

    /// <summary>
    /// A set of jobs that a printing client is to print.
    /// </summary>
    public class LantavoPrintSet
    {
    }

    public class LantavoCostTrackingData
    {
    }

    public enum LantavoCancelType
    {
        Cancel,
        Abort
    }

    [Flags]
    public enum LantavoProcessingStatuses
    {
        None = 0,
        DataInitialized = 1
    }
}
