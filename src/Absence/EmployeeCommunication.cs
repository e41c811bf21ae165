/*
 * Exposes an employee's company phone number and company email as a serializable data object, read
 * from the employee's Communication record when it is constructed.
 */
using System.Runtime.Serialization;
using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.AbsentTimes.Objects;

namespace Lannetra.Service.Intranet.Absence
{
    [DataContract]
    public class EmployeeCommunication : DataObjectBase
    {
        internal EmployeeCommunication(string id, IEmployee employee)
            : base(id)
        {
            // The values are copied once here, so later changes to the employee's communication
            // data are not reflected.
            ICommunication communication = employee.Communication;
            CompanyTel = communication.CompanyTel;
            CompanyEmail = communication.CompanyEmail;
        }

        [DataMember]
        public string CompanyTel { get; set; }

        [DataMember]
        public string CompanyEmail { get; set; }

    }
}
