/*
 * Registers binding configurator types per binding type and retrieves the configurator for a given
 * binding type.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoBindingConfiguratorLocator
    {
        /// <summary>
        /// U names a configurator class, not an instance.
        /// </summary>
        void Register<T, U>()
           where T : Binding
           where U : ILantavoBindingConfigurator<T>;

        ILantavoBindingConfigurator<T> GetConfiguratorFor<T>()
           where T : Binding;
    }
}
