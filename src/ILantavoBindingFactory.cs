/*
 * Produces a WCF binding suited to a connection setting.
 */
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoBindingFactory
    {
        Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting);
    }
}
