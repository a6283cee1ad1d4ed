/*
 * Builds a service address Uri from a connection setting.
 */
using System;

namespace De.Lantavo.Client.Common
{
    internal interface ILantavoAddressUriFactory
    {
        Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting);
    }
}
