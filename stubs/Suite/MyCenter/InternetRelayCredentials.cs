// Stands in for the suite's relay credentials data contract (global database options of the myCenter connection).
using System.Runtime.Serialization;

namespace Lannetra.AbsentTimes.Internal.Generated.Lx
{
    [DataContract]
    public class InternetRelayCredentials
    {
        [DataMember]
        public string TenantId { get; set; }
    }
}
