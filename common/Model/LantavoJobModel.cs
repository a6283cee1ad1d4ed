using System;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A job of the server's queues.
    /// </summary>
    public class LantavoJobItem : LantavoModelBase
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
