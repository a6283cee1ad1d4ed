using System;

namespace De.Lantavo.Exceptions
{
    /// <summary>
    /// A client id is logged on already.
    /// </summary>
    public class LantavoConcurrentLogOnException : Exception
    {
        public LantavoConcurrentLogOnException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
