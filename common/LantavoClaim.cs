using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// One fact the server states about itself at log-on, e.g. its version.
    /// </summary>
    [DataContract]
    public class LantavoClaim
    {
        /// <summary>
        /// The claim whose resource is the server's assembly version as a string.
        /// </summary>
        public const string VersionClaimType = "Version";

        public LantavoClaim(string claimType, object resource)
        {
            ClaimType = claimType;
            Resource = resource;
        }

        [DataMember]
        public string ClaimType { get; private set; }

        [DataMember]
        public object Resource { get; private set; }
    }

    /// <summary>
    /// The detail of a fault the server sends; TypeFullName names the server-side exception.
    /// </summary>
    [DataContract]
    public class LantavoServiceFaultDetail
    {
        [DataMember]
        public string TypeFullName { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    public interface ILantavoUpdateFrom<in T>
    {
        void UpdateFrom(T other);
    }
}
