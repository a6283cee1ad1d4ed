using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    public static class LantavoAuthenticationProvider
    {
        /// <summary>
        /// Name used in PropertyChanged when ILantavoAuthenticationProvider.Authentication changes.
        /// </summary>
        public const string AuthenticationPropertyName = "Authentication";
    }
}
