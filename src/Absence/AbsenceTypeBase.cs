/*
 * Wraps an absence type summary as a serializable data object that carries the given id and copies
 * only the type's name from the source.
 */
using System.Runtime.Serialization;
using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.AbsentTimes.Objects;

namespace Lannetra.Service.Intranet.Absence
{

        [DataContract]
        public class AbsenceTypeBase : DataObjectBase
        {
            internal AbsenceTypeBase(string id, AbsenceTypeShortInfo shortInfo)
                : base(id)
            {
                Name = shortInfo.Name;
            }

            [DataMember]
            public string Name { get; set; }

        }
        
}
