using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.Common
{

    /// <summary>
    /// Registry for binding configurators to allow service client communication
    /// </summary>
    public class LantavoDefaultBindingConfiguratorLocator : ILantavoBindingConfiguratorLocator
    {
        private IDictionary<Type, object> RegisteredConfigurators { get; set; }

        /// <summary>
        /// Constructor of LantavoDefaultBindingConfiguratorLocator
        /// </summary>
        public LantavoDefaultBindingConfiguratorLocator()
        {
            RegisteredConfigurators = new Dictionary<Type, object>();
        }

        /// <summary>
        /// Registers a configurator for the binding type.
        /// </summary>
        /// <typeparam name="T">Type of binding</typeparam>
        /// <typeparam name="U">Type of configurator</typeparam>
        public void Register<T, U>()
            where T : System.ServiceModel.Channels.Binding
            where U : ILantavoBindingConfigurator<T>
        {
            // A new configurator is created on each call. U needs a public parameterless
            // constructor, or Activator.CreateInstance throws MissingMethodException.
            object configurator = Activator.CreateInstance<U>();
            // The indexer replaces any earlier configurator registered for the same binding type.
            RegisteredConfigurators[typeof(T)] = configurator;
        }

        /// <summary>
        /// Returns configurator.
        /// </summary>
        public ILantavoBindingConfigurator<T> GetConfiguratorFor<T>()
            where T : System.ServiceModel.Channels.Binding
        {
            // An unregistered binding type throws KeyNotFoundException. The cast holds because
            // Register stores only an ILantavoBindingConfigurator<T> under typeof(T).
            return (ILantavoBindingConfigurator<T>)RegisteredConfigurators[typeof(T)];
        }
    }
}
