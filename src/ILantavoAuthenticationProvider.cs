/*
 * Exposes the current authentication container, a Reset operation and change notification for it.
 */
using System.ComponentModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Property changes are raised under LantavoAuthenticationProvider.AuthenticationPropertyName.
    /// </summary>
    public interface ILantavoAuthenticationProvider : INotifyPropertyChanged
    {
        LantavoAuthenticationContainer Authentication
        {
            get;
        }

        void Reset();
    }
}
