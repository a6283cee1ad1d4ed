/*
 * Creates a WCF binding of type T configured from a connection setting.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoBindingConfigurator<T>
        where T : Binding
    {
        T CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting);
    }
}
