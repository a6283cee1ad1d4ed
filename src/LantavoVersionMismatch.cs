using System;
using System.Reflection;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Compares the server's version with the client's; client and server must be of one version.
    /// </summary>
    public sealed class LantavoVersionMismatch
    {
        public LantavoVersionMismatch(Version serverVersion, Version clientVersion)
        {
            ServerVersion = serverVersion;
            ClientVersion = clientVersion;
        }

        public Version ServerVersion { get; }

        public Version ClientVersion { get; }

        public bool ServerNewer => ServerVersion > ClientVersion;

        public bool ClientNewer => ClientVersion > ServerVersion;

        public bool HasMismatch => ServerNewer || ClientNewer;
    }

    /// <summary>
    /// The version of the program as it is read from an assembly.
    /// </summary>
    public sealed class LantavoProgramVersionInfo
    {
        public LantavoProgramVersionInfo(Assembly assembly)
        {
            Version = assembly.GetName().Version;
        }

        public Version Version { get; }
    }

    /// <summary>
    /// Wakes the server over the network and reads its hardware address.
    /// </summary>
    public interface ILantavoWakeOnLanManager
    {
        void WakeUpOverLan(byte[] macAddress, byte[] password);

        byte[] RequestMacAddressFromHost(string host);
    }
}
