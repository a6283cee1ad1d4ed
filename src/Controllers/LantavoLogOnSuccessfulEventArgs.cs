using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoLogOnSuccessfulEventArgs : EventArgs
    {
        public LantavoLogOnSuccessfulEventArgs(IEnumerable<LantavoClaim> claims)
        {
            Claims = claims;
        }

        public IEnumerable<LantavoClaim> Claims { get; }
    }
}
