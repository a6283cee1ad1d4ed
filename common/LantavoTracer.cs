using System;
using System.Diagnostics;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Writes the library's trace messages to System.Diagnostics.Trace, one line each with its
    /// level in front.
    /// </summary>
    public static class LantavoTracer
    {
        public static void TraceDebug(string format, params object[] args)
        {
            Write("Debug", format, args);
        }

        public static void TraceInfo(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public static void TraceError(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        public static void TraceException(this Exception exception)
        {
            Write("Exception", "{0}", exception);
        }

        public static void TraceException(this Exception exception, string format, params object[] args)
        {
            Write("Exception", "{0} {1}", Format(format, args), exception);
        }

        /// <summary>
        /// Ends the process after an error it cannot go on from.
        /// </summary>
        public static void ShutdownApplication()
        {
            Write("Error", "Shutting down the application.");
            Environment.Exit(1);
        }

        public static void TraceException(string format, params object[] args)
        {
            Write("Exception", format, args);
        }

        public static void TraceExceptionMessageAndType(Exception exception, string format = null, params object[] args)
        {
            Write("Exception", "{0} ({1})", Format(format, args), exception.MessageAndType());
        }

        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            Write("Error", "This cannot happen: {0}", Format(format, args));
        }

        /// <summary>
        /// Traces an exception of type TWarning as a warning and any other one as an exception.
        /// </summary>
        public static void TraceExceptionOrWarning<TWarning>(Exception exception, bool withStackTrace, bool withInnerExceptions, string format, params object[] args)
            where TWarning : Exception
        {
            var details = withStackTrace ? exception.ToString() : exception.MessageAndType();
            if (withInnerExceptions && !withStackTrace && exception.InnerException != null)
            {
                details += " <- " + exception.InnerException.MessageAndType();
            }
            Write(exception is TWarning ? "Warning" : "Exception", "{0} {1}", Format(format, args), details);
        }

        /// <summary>
        /// Traces a caught exception of type TWarning as a warning and any other one as an exception.
        /// </summary>
        public static void TraceExceptionOrCaughtWarning<TWarning>(Exception exception)
            where TWarning : Exception
        {
            TraceExceptionOrWarning<TWarning>(exception, false, true, "Caught:");
        }

        /// <summary>
        /// Formats invariantly; a format that does not fit its arguments is returned as it is.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return LantavoNewToolsPortable.InvariantGuardedFormat(format, args);
        }

        private static void Write(string level, string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args), level);
        }
    }
}
