using System.ServiceModel.Channels;
using De.Lantavo.Client.Common;

namespace De.Lantavo.Client.Example
{
    /// <summary>
    /// The library's binding with room for a larger binary session dictionary. The Mono stand-in
    /// server does not keep its session dictionary within the .NET default of 2048 bytes, and the
    /// client drops the channel once it passes that size.
    /// </summary>
    public sealed class LantavoExampleBindingFactory : ILantavoBindingFactory
    {
        private readonly ILantavoBindingFactory _bindingFactory;

        public LantavoExampleBindingFactory(ILantavoBindingFactory bindingFactory)
        {
            _bindingFactory = bindingFactory;
        }

        public Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            var binding = _bindingFactory.CreateBindingFor(setting);
            if (binding == null)
            {
                return null;
            }
            var customBinding = new CustomBinding(binding);
            customBinding.Elements.Find<BinaryMessageEncodingBindingElement>().MaxSessionSize = int.MaxValue;
            return customBinding;
        }
    }
}
