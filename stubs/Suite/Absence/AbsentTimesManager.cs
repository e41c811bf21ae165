// Stands in for the suite's absence-times manager (employees with superior, team and communication, absence types, departments)
// and its absence IEmployee, read from the company database (tables of stubs/sql/company-absence.sql).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace Tallatix.BusinessComponents.AbsentTimes.Objects
{
    public interface ICommunication
    {
        string CompanyTel { get; }
        string CompanyEmail { get; }
    }

    public interface IEmployee : IDisposable
    {
        int Id { get; }
        string Number { get; }
        string FirstName { get; }
        string LastName { get; }
        ICommunication Communication { get; }
        EmployeeShortInfo Superior { get; }
        IEnumerable<EmployeeShortInfo> SubEmployeeList { get; }
        IEnumerable<EmployeeShortInfo> RepresentativeList { get; }
        IEnumerable<EmployeeShortInfo> ColleagueList { get; }
    }

    public class AbsenceTypeShortInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class DepartmentInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public partial interface IAbsentTimesManager
    {
        IEmployee GetEmployee(int employeeId);
        IEnumerable<AbsenceTypeShortInfo> OnlineAbsenceTypes { get; }
        IEnumerable<DepartmentInfo> DepartmentList { get; }
        IEnumerable<DepartmentInfo> GetDepartment(int employeeId);
        string PersDeptEmail { get; }
    }

    public partial class AbsentTimesManager : IAbsentTimesManager
    {
        private const string ShortInfoColumns = "SELECT E.ID, E.NUMBER, E.FIRST_NAME, E.LAST_NAME FROM EMPLOYEE E ";

        /// <summary>The employee with his company communication; KeyNotFoundException for an unknown id.</summary>
        public IEmployee GetEmployee(int employeeId)
        {
            var employee = Db.Query<Employee>("Company",
                "SELECT E.ID, E.NUMBER, E.FIRST_NAME, E.LAST_NAME, D.COMPANY_TEL, D.COMPANY_EMAIL FROM EMPLOYEE E " +
                "LEFT JOIN EMPLOYEE_DETAIL D ON D.EMPLOYEE_ID = E.ID WHERE E.ID = @p0", employeeId).SingleOrDefault();
            if (employee == null) throw new KeyNotFoundException("unknown employee " + employeeId);
            return employee;
        }

        /// <summary>The absence types released for online requests (ABSENCE_TYPE.ONLINE = 1).</summary>
        public IEnumerable<AbsenceTypeShortInfo> OnlineAbsenceTypes =>
            Db.Query<AbsenceTypeShortInfo>("Company", "SELECT ID, NAME FROM ABSENCE_TYPE WHERE ONLINE = 1 ORDER BY ID");

        public IEnumerable<DepartmentInfo> DepartmentList => Db.Query<DepartmentInfo>("Company", "SELECT ID, NAME FROM DEPARTMENT ORDER BY ID");

        /// <summary>The departments the employee is a member of.</summary>
        public IEnumerable<DepartmentInfo> GetDepartment(int employeeId) => Db.Query<DepartmentInfo>("Company",
            "SELECT D.ID, D.NAME FROM DEPARTMENT D JOIN DEPARTMENT_MEMBER M ON M.DEPARTMENT_ID = D.ID WHERE M.EMPLOYEE_ID = @p0 ORDER BY D.ID", employeeId);

        /// <summary>The company option PERS_DEPT_EMAIL.</summary>
        public string PersDeptEmail => (string)Db.Scalar("Company", "SELECT PERS_DEPT_EMAIL FROM COMPANY_OPTION") ?? string.Empty;

        internal static List<EmployeeShortInfo> ShortInfos(string fromWhere, params object[] args) =>
            Db.Query<EmployeeShortInfo>("Company", ShortInfoColumns + fromWhere + " ORDER BY E.ID", args);

        /// <summary>An employee row; the lists are read when asked for.</summary>
        private class Employee : IEmployee, ICommunication
        {
            public int Id { get; set; }
            public string Number { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string CompanyTel { get; set; }
            public string CompanyEmail { get; set; }

            public ICommunication Communication => this;

            /// <summary>EMPLOYEE_DETAIL.SUPERIOR_ID, null when none.</summary>
            public EmployeeShortInfo Superior =>
                ShortInfos("JOIN EMPLOYEE_DETAIL D ON D.SUPERIOR_ID = E.ID WHERE D.EMPLOYEE_ID = @p0", Id).SingleOrDefault();

            /// <summary>The employees whose superior he is.</summary>
            public IEnumerable<EmployeeShortInfo> SubEmployeeList =>
                ShortInfos("JOIN EMPLOYEE_DETAIL D ON D.EMPLOYEE_ID = E.ID WHERE D.SUPERIOR_ID = @p0", Id);

            /// <summary>His representatives (table REPRESENTATIVE), employed or not.</summary>
            public IEnumerable<EmployeeShortInfo> RepresentativeList =>
                ShortInfos("JOIN REPRESENTATIVE R ON R.REPRESENTATIVE_ID = E.ID WHERE R.EMPLOYEE_ID = @p0", Id);

            /// <summary>The other members of his departments, employed or not.</summary>
            public IEnumerable<EmployeeShortInfo> ColleagueList => ShortInfos(
                "WHERE E.ID <> @p0 AND E.ID IN (SELECT M.EMPLOYEE_ID FROM DEPARTMENT_MEMBER M JOIN DEPARTMENT_MEMBER O ON O.DEPARTMENT_ID = M.DEPARTMENT_ID WHERE O.EMPLOYEE_ID = @p0)", Id);

            public void Dispose()
            {
            }
        }
    }
}
