namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Creates a service channel of TServiceInterface from a connection setting. TServiceCallback
    /// names the matching callback contract.
    /// </summary>
    public interface ILantavoChannelBuilder<TServiceInterface, TServiceCallback>
    {
        TServiceInterface BuildChannelWithSetting(ILantavoClientConnectionSettingReadOnly setting);
    }
}

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The channel builder for the main service and its callbacks.
    /// </summary>
    public interface ILantavoChannelBuilder : ILantavoChannelBuilder<De.Lantavo.Common.ILantavoService, De.Lantavo.Common.ILantavoServiceCallback>
    {
    }
}
