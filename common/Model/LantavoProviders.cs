using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Process-wide providers that the model reaches without a controller.
    /// </summary>
    public static class LantavoProviders
    {
        public static LantavoWorkAroundPseudoUserProvider WorkAroundPseudoUserProvider { get; set; }
    }

    /// <summary>
    /// Hands the model the client's dispatcher, so that it can run an action on the UI thread.
    /// </summary>
    public sealed class LantavoWorkAroundPseudoUserProvider
    {
        public LantavoWorkAroundPseudoUserProvider(Func<Action, Task> runOnDispatcher)
        {
            RunOnDispatcher = runOnDispatcher;
        }

        public Func<Action, Task> RunOnDispatcher { get; }
    }
}
