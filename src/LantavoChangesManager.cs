using De.Lantavo.Common;
using System;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoChangesManager: LantavoChangesManagerBase<LantavoChanges>, ILantavoChangesManager, ILantavoChangesManagerBase<LantavoChanges>, ILantavoServiceCallbackChanges
	{
		public LantavoChangesManager() : base(x=>x != LantavoChanges.None && Enum.IsDefined(typeof(LantavoChanges), x), (y, z) => y.HasFlag(z))
		{
		}

        public void ServiceInformChanges(LantavoChanges changesObject)
        {
			DoWork(changesObject);
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
        {
            // This method is implemented but makes nothing!
        }
    }
}
