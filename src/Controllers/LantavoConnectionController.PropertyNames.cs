namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Property names raised in change notifications by the connection controller. Bindings and
    /// handlers compare against these strings, so they must match the property names exactly.
    /// </summary>
    public static class LantavoConnectionController
    {
        /// <summary>
        /// The name of the property which represents the server connection setting.
        /// </summary>
        public const string ConnectionSettingPropertyName = "ConnectionSetting";

        /// <summary>
        /// The name of the property which notifies whether a user is logged in.
        /// </summary>
        public const string IsLoggedOnPropertyName = "IsLoggedOn";

        /// <summary>
        /// The name of the property which describes the connection status
        /// as a text-icon tuple.
        /// </summary>
        public const string ServerStatusTextTuplePropertyName = "ServerStatusTextTuple";
    }
}
