using System;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Extension methods for LantavoDownloadAcceptor.
    /// </summary>
    public static class LantavoDownloadAcceptorExtensions
    {
        /// <summary>
        /// Implements the default action of <see cref="ILantavoDownloadAcceptor.GetDownloadPath(De.Lantavo.Common.LantavoInteractionCategory)"/> by tracing an warning message.
        /// </summary>
        /// <param name="instance">The instance that invoked the method.</param>
        /// <param name="interactionCategory"> The interaction category.</param>
        /// <returns>Always null.</returns>
        public static Tuple<string, bool> GetDownloadPathUnhandled(this ILantavoDownloadAcceptor instance,
                                                                    LantavoInteractionCategory interactionCategory)
        {
            // These are fallbacks for acceptors that do not handle a category. They
            // only log a warning and return a neutral value.
            TraceUnhandledCategory(instance, interactionCategory, null);
            // Null means the category has no download path. Callers must check for null before
            // reading Item1 or Item2.
            return null;
        }

        /// <summary>
        /// Implements the default action of <see cref="ILantavoDownloadAcceptor.GetDownloadPath(De.Lantavo.Common.LantavoInteractionCategory)"/> by tracing an warning message.
        /// </summary>
        /// <param name="instance">The instance that invoked the method.</param>
        /// <param name="interactionCategory"> The interaction category.</param>
        /// <param name="reason"> The reason.</param>
        /// <returns>Always null.</returns>
        public static Tuple<string, bool> GetDownloadPathUnhandled(this ILantavoDownloadAcceptor instance,
                                                                   LantavoInteractionCategory interactionCategory,
                                                                   string reason)
        {
            TraceUnhandledCategory(instance, interactionCategory, reason);
            return null;
        }

        /// <summary>
        /// Implements the default action of <see cref="ILantavoDownloadAcceptor.InformDownloadFinished"/> by tracing an warning message.
        /// </summary>
        /// <param name="instance">The instance that invoked the method.</param>
        /// <param name="interactionCategory"> The interaction category.</param>
        /// <returns>Always false.</returns>
        public static bool InformDownloadFinishedUnhandled(this ILantavoDownloadAcceptor instance,
                                                             LantavoInteractionCategory interactionCategory)
        {
            TraceUnhandledCategory(instance, interactionCategory, null);
            // False signals that the finished download was not taken over by this acceptor.
            return false;
        }

        /// <summary>
        /// Implements the default action of <see cref="ILantavoDownloadAcceptor.InformDownloadFinished"/> by tracing an warning message.
        /// </summary>
        /// <param name="instance">The instance that invoked the method.</param>
        /// <param name="interactionCategory"> The interaction category.</param>
        /// <param name="reason"> The reason.</param>
        /// <returns>Always false.</returns>
        public static bool InformDownloadFinishedUnhandled(this ILantavoDownloadAcceptor instance,
                                                           LantavoInteractionCategory interactionCategory,
                                                           string reason)
        {
            TraceUnhandledCategory(instance, interactionCategory, reason);
            return false;
        }

        /// <summary>
        /// Traces an warning message that the instance does not handle the specified <paramref name="interactionCategory"/>.
        /// </summary>
        /// <param name="instance">The instance that invoked the method.</param>
        /// <param name="interactionCategory"> The interaction category.</param>
        /// <param name="reason"> The reason. Can be null.</param>
        private static void TraceUnhandledCategory(ILantavoDownloadAcceptor instance,
                                                   LantavoInteractionCategory interactionCategory,
                                                   string reason)
        {
            // When reason is null, the message reads "does not handle". Otherwise it reads "could
            // not handle" and adds the reason as an argument, so braces in it are kept as text.
            LantavoTracer.TraceWarning(
                reason == null
                    ? "{0} does not handle {1} '{2}'."
                    : "{0} could not handle {1} '{2}'. Reason: {3}",
                LantavoNewToolsPortable.GetTypeName(instance),
                 typeof(LantavoInteractionCategory).Name, interactionCategory, reason);
        }
    }
}
