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
