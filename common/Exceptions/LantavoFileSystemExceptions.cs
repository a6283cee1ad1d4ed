using System;

namespace De.Lantavo.Exceptions
{
    /// <summary>
    /// Access to a file was denied.
    /// </summary>
    public class LantavoAccessException : Exception
    {
        public LantavoAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A path is not valid.
    /// </summary>
    public class LantavoPathException : Exception
    {
        public LantavoPathException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
