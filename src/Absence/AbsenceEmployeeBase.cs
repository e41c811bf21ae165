/*
 * Builds the absence module's employee record from one of three employee sources. Each constructor
 * copies the personnel number, first name and last name into the properties inherited from
 * EmployeeBase, under the given id.
 */
using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.AbsentEmployees.Objects;
using Tallatix.BusinessComponents.AbsentTimes.Objects;
using System.Runtime.Serialization;
namespace Lannetra.Service.Intranet.Absence
{
    [DataContract]
    public class AbsenceEmployeeBase : EmployeeBase
    {
        internal AbsenceEmployeeBase(string id, EmployeeBase employee)
            : base(id)
        {
            PersonnelNumber = employee.PersonnelNumber;
            FirstName = employee.FirstName;
            LastName = employee.LastName;
        }

        internal AbsenceEmployeeBase(string id, EmployeeShortInfo shortInfo)
            : base(id)
        {
            PersonnelNumber = shortInfo.Number;
            FirstName = shortInfo.FirstName;
            LastName = shortInfo.LastName;
        }

        internal AbsenceEmployeeBase(string id, IEmployee source, bool withCatalogs)
            : base(id)
        {
            PersonnelNumber = source.Number;
            FirstName = source.FirstName;
            LastName = source.LastName;

            // Only the IEmployee constructor can attach the representatives and communication
            // links, and only when withCatalogs is true; both link paths are relative.
            if (withCatalogs)
            {
                Resources.Add(new Resource("List of representatives", "./reps"));
                Resources.Add(new Resource("Communication", "./com"));
            }
        }

    }
}
