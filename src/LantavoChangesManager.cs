/*
 * Receives change notifications from the service callback and hands them to the base class's
 * DoWork. The constructor gives the base class two predicates: one true only for defined values
 * other than None, and one testing whether a notified flag set contains a registered flag.
 */
using De.Lantavo.Common;
using System;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoChangesManager: LantavoChangesManagerBase<LantavoChanges>, ILantavoChangesManager, ILantavoChangesManagerBase<LantavoChanges>, ILantavoServiceCallbackChanges
	{
		public LantavoChangesManager() : base(change => change != LantavoChanges.None && Enum.IsDefined(typeof(LantavoChanges), change), (changes, registeredChange) => changes.HasFlag(registeredChange))
		{
		}

        public void ServiceInformChanges(LantavoChanges changes)
        {
			DoWork(changes);
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            // This method is implemented but makes nothing!
        }
    }
}
