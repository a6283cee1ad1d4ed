/*
 * Carries to event handlers whether the newly active connection setting requires a logon, fixed
 * when the object is constructed.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public class ActiveConnectionSettingChangedEventArgs : EventArgs
    {
        public bool LogonRequired { get; private set; }
        public ActiveConnectionSettingChangedEventArgs(bool newLogonRequired)
        {
            LogonRequired = newLogonRequired;
        }
    }
}
