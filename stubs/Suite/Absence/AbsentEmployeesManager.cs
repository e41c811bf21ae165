// Stands in for the suite's absent-employees manager: absences stored per employee (ABSENCE, with type and booking type) and the
// substitutes of each absence (ABSENCE_SUBSTITUTE), read from the company database; visible groups = the employee's departments.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Tallatix.BusinessComponents.AbsentTimes.Objects;

namespace Tallatix.BusinessComponents.AbsentTimes.Objects
{
    /// <summary>How an absence is booked (ABSENCE.BOOKING_TYPE).</summary>
    public enum AbsenceTimeBookingType { FullDays = 0, HalfDays = 1, Hours = 2 }

    /// <summary>Answer of a substitute (ABSENCE_SUBSTITUTE.STATUS).</summary>
    public enum SubstituteStatus { Open = 0, Accepted = 1, Declined = 2 }

    public class AbsentEmployeeInfo
    {
        /// <summary>Id of the absent employee.</summary>
        public int Id { get; set; }
        public string PersonName { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string AbsenceType { get; set; }
        public AbsenceTimeBookingType AbsenceTimeBookingType { get; set; }
        public string Mail { get; set; }
        public string Phone { get; set; }
        public string Department { get; set; }
        public IEnumerable<SubstituteInfo> SubstituteInfoList { get; set; } = new List<SubstituteInfo>();
    }

    public class SubstituteInfo
    {
        public int IdSubstitute { get; set; }
        public string PersonName { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        /// <summary>End of the substitute's own absence overlapping the substitution, DateTime.MinValue when he is not absent then.</summary>
        public DateTime DateAbsentTo { get; set; }
        public SubstituteStatus SubstituteStatus { get; set; }
        public string Mail { get; set; }
        public string Phone { get; set; }
    }
}

namespace Tallatix.BusinessComponents.AbsentEmployees.Objects
{
    /// <summary>What GetAbsentEmployeeListReferenceDate lists: 0 the absences covering the reference date,
    /// 1 also those that start later (absences ending on or after the reference date).</summary>
    public enum AbsentFunction { OnReferenceDate = 0, FromReferenceDate = 1 }

    public interface IAbsentEmployeesManager
    {
        IEnumerable<int> GetAllVisibleGroupIdsForEmployee(int employeeId);
        IEnumerable<AbsentEmployeeInfo> GetAbsentEmployeeListReferenceDate(DateTime referenceDate, int employeeId, int departmentId, AbsentFunction function);
        IEnumerable<AbsentEmployeeInfo> GetAbsentEmployeeListFromTo(DateTime from, DateTime to, int employeeId, int departmentId, AbsentFunction function);
    }

    public class AbsentEmployeesManager : IAbsentEmployeesManager
    {
        /// <summary>The departments (groups) the employee is a member of.</summary>
        public IEnumerable<int> GetAllVisibleGroupIdsForEmployee(int employeeId) =>
            Db.Query<IdRow>("Company", "SELECT DEPARTMENT_ID AS ID FROM DEPARTMENT_MEMBER WHERE EMPLOYEE_ID = @p0 ORDER BY DEPARTMENT_ID", employeeId).Select(r => r.Id).ToList();

        /// <summary>Absences in the department (departmentId &gt; 0) or of the employee -departmentId (&lt; 0), see AbsentFunction.
        /// employeeId is the caller's employee; the stand-in does not filter by it.</summary>
        public IEnumerable<AbsentEmployeeInfo> GetAbsentEmployeeListReferenceDate(DateTime referenceDate, int employeeId, int departmentId, AbsentFunction function) =>
            function == AbsentFunction.FromReferenceDate
                ? Read(referenceDate, DateTime.MaxValue.Date, departmentId)
                : Read(referenceDate, referenceDate, departmentId);

        /// <summary>Absences overlapping the period in the department or of the employee (as above); function is not used.</summary>
        public IEnumerable<AbsentEmployeeInfo> GetAbsentEmployeeListFromTo(DateTime from, DateTime to, int employeeId, int departmentId, AbsentFunction function) =>
            Read(from, to, departmentId);

        private static List<AbsentEmployeeInfo> Read(DateTime from, DateTime to, int departmentId)
        {
            var absences = Db.Query<AbsenceRow>("Company",
                "SELECT A.ID AS ABSENCE_ID, E.ID, E.LAST_NAME || ', ' || E.FIRST_NAME AS PERSON_NAME, A.DATE_FROM, A.DATE_TO, T.NAME AS ABSENCE_TYPE, " +
                "A.BOOKING_TYPE AS ABSENCE_TIME_BOOKING_TYPE, D.COMPANY_EMAIL AS MAIL, D.COMPANY_TEL AS PHONE, " +
                "(SELECT GROUP_CONCAT(G.NAME, ', ') FROM DEPARTMENT G JOIN DEPARTMENT_MEMBER M ON M.DEPARTMENT_ID = G.ID " +
                "  WHERE M.EMPLOYEE_ID = E.ID AND (@p2 < 0 OR G.ID = @p2)) AS DEPARTMENT " +
                "FROM ABSENCE A JOIN EMPLOYEE E ON E.ID = A.EMPLOYEE_ID JOIN ABSENCE_TYPE T ON T.ID = A.ABSENCE_TYPE_ID " +
                "LEFT JOIN EMPLOYEE_DETAIL D ON D.EMPLOYEE_ID = E.ID " +
                "WHERE A.DATE_FROM <= @p1 AND A.DATE_TO >= @p0 " +
                "AND ((@p2 > 0 AND E.ID IN (SELECT EMPLOYEE_ID FROM DEPARTMENT_MEMBER WHERE DEPARTMENT_ID = @p2)) OR E.ID = -@p2) " +
                "ORDER BY A.DATE_FROM", from.Date, to.Date, departmentId);
            foreach (var absence in absences)
            {
                absence.SubstituteInfoList = Db.Query<SubstituteInfo>("Company",
                    "SELECT S.SUBSTITUTE_ID AS ID_SUBSTITUTE, E.LAST_NAME || ', ' || E.FIRST_NAME AS PERSON_NAME, S.DATE_FROM, S.DATE_TO, S.STATUS AS SUBSTITUTE_STATUS, " +
                    "D.COMPANY_EMAIL AS MAIL, D.COMPANY_TEL AS PHONE, " +
                    "(SELECT MAX(O.DATE_TO) FROM ABSENCE O WHERE O.EMPLOYEE_ID = S.SUBSTITUTE_ID AND O.DATE_FROM <= S.DATE_TO AND O.DATE_TO >= S.DATE_FROM) AS DATE_ABSENT_TO " +
                    "FROM ABSENCE_SUBSTITUTE S JOIN EMPLOYEE E ON E.ID = S.SUBSTITUTE_ID LEFT JOIN EMPLOYEE_DETAIL D ON D.EMPLOYEE_ID = E.ID " +
                    "WHERE S.ABSENCE_ID = @p0", absence.AbsenceId);
            }
            return absences.Cast<AbsentEmployeeInfo>().ToList();
        }

        private class AbsenceRow : AbsentEmployeeInfo
        {
            public int AbsenceId { get; set; }
        }

        private class IdRow
        {
            public int Id { get; set; }
        }
    }
}
