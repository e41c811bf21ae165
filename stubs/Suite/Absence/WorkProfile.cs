// Stands in for the suite's work-profile entity manager: WORK_PROFILE rows (target minutes per weekday, valid from/to) of the company database.
using System;
using System.Linq;
using StandIn;

namespace Lannetra.AbsentTimes.Internal.Generated
{
    /// <summary>A work profile: the target minutes of each weekday while it is valid.</summary>
    public class Arbeitsprofil
    {
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public int Monday { get; set; }
        public int Tuesday { get; set; }
        public int Wednesday { get; set; }
        public int Thursday { get; set; }
        public int Friday { get; set; }
        public int Saturday { get; set; }
        public int Sunday { get; set; }

        /// <summary>Target minutes of that day by its weekday.</summary>
        internal int TargetMinutes(DateTime day) => new[] { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }[(int)day.DayOfWeek];
    }

    public interface IUkarbeitsprofilEntityManager
    {
        Arbeitsprofil GetArbeitsprofil(int employeeId, DateTime date);
    }

    public class UkarbeitsprofilEntityManager : IUkarbeitsprofilEntityManager
    {
        /// <summary>The profile of the employee valid on the date, null when none.</summary>
        public Arbeitsprofil GetArbeitsprofil(int employeeId, DateTime date) => Db.Query<Arbeitsprofil>("Company",
            "SELECT * FROM WORK_PROFILE WHERE EMPLOYEE_ID = @p0 AND VALID_FROM <= @p1 AND (VALID_TO IS NULL OR VALID_TO >= @p1) ORDER BY VALID_FROM DESC",
            employeeId, date.Date).FirstOrDefault();
    }
}
