// Stands in for the suite's myCenter encryption data contract (keys registered at the cloud, kept in the global database).
using System.Runtime.Serialization;

namespace Lannetra.AbsentTimes.Internal.Generated.Lx
{
    [DataContract]
    public class MyCenterEncryptionData
    {
        [DataMember]
        public byte[] Key { get; set; }

        [DataMember]
        public byte[] AuthKey { get; set; }

        [DataMember]
        public long Version { get; set; }
    }
}
