using System.ServiceModel;
using System.ServiceModel.Channels;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Builds the binding of a connection setting with the configurator the locator holds for it.
    /// Only TCP has a transport here; other connection types get no binding.
    /// </summary>
    public sealed class LantavoStandardBindingFactory : ILantavoBindingFactory
    {
        private readonly ILantavoBindingConfiguratorLocator _locator;

        public LantavoStandardBindingFactory(ILantavoBindingConfiguratorLocator locator)
        {
            _locator = locator;
        }

        public Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            if (setting != null && !setting.WorkingOffline &&
                (setting.ClientConnectionType == LantavoClientConnectionType.NetTcp || setting.ClientConnectionType == LantavoClientConnectionType.NetTcpLocalMachineSecured))
            {
                return _locator.GetConfiguratorFor<NetTcpBinding>().CreateAndConfigureBinding(setting);
            }
            LantavoTracer.TraceError("There is no binding for connection type {0} (WorkingOffline={1}).", setting?.ClientConnectionType, setting?.WorkingOffline);
            return null;
        }
    }
}
