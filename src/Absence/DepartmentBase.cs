/*
 * Wraps a department record as a serializable data object that carries the given id and copies
 * only the department's name.
 */
using System.Runtime.Serialization;
using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.AbsentTimes.Objects;

namespace Lannetra.Service.Intranet.Absence
{
    [DataContract]
    public class DepartmentBase : DataObjectBase
    {
        internal DepartmentBase(string id, DepartmentInfo info)
            : base(id)
        {
            Name = info.Name;
        }
        [DataMember]
        public string Name { get; set; }



    }
}
