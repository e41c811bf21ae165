// Stands in for the suite's working-time computation: duty times per day (DUTY_TIME) and targets from the work profiles (WORK_PROFILE).
// Arithmetic: target of a day = minutes of its weekday in the work profile valid that day (0 without profile);
// recorded minutes of a day = end - begin - pause of the stored duty time (0 without one); balance = sum of (recorded - target)
// over the days from the first profile or duty time up to the date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Lannetra.AbsentTimes.Internal.Generated;
using StandIn;
using Tallatix.BusinessComponents.AbsentTimes.Objects;

namespace Tallatix.BusinessComponents.AbsentTimes.Objects
{
    /// <summary>One day of an employee: the stored duty time (Begin/End "HH:mm", PauseMinutes) and, when read, target and recorded minutes.</summary>
    [DataContract]
    public class DayDutyTime
    {
        [DataMember] public int IdEmployee { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public string Begin { get; set; }
        [DataMember] public string End { get; set; }
        [DataMember] public int PauseMinutes { get; set; }
        [DataMember] public int TargetMinutes { get; set; }
        [DataMember] public int RecordedMinutes { get; set; }
    }

    [DataContract]
    public class WorkingTimeBalance
    {
        [DataMember] public int BalanceInMinutes { get; set; }
        [DataMember] public DateTime TheDay { get; set; }
    }
}

namespace Lannetra.AbsentTimes.ComponentsBridge.Calculation
{
    public enum TimeType { Week, Year }

    /// <summary>The working-time account of an employee on a date.</summary>
    public class WorkingTimeAccount
    {
        public int BalanceInMinutes { get; set; }
    }

    /// <summary>One month (TimeType.Year) or week (TimeType.Week, Monday to Sunday, cut at the year's ends, numbered from 1) of the year view.</summary>
    [DataContract]
    public class WorkingTimePeriod
    {
        [DataMember] public int Number { get; set; }
        [DataMember] public DateTime From { get; set; }
        [DataMember] public DateTime To { get; set; }
        [DataMember] public int TargetMinutes { get; set; }
        [DataMember] public int RecordedMinutes { get; set; }
        [DataMember] public int PauseMinutes { get; set; }
        /// <summary>Recorded - target within the period.</summary>
        [DataMember] public int BalanceMinutes { get; set; }
        /// <summary>The account at the end of the period.</summary>
        [DataMember] public int AccountMinutes { get; set; }
    }

    public interface IAllocatedTimeComputationMyCenter
    {
        IList<DayDutyTime> GetDutytimesTypeListWithIntervals(DateTime date, int employeeId, string timeType);
        string WriteDutyTimesOnePerDayPublished(IList<DayDutyTime> dutyTimes);
    }

    public interface IWorkingTimeAccountCalculation
    {
        WorkingTimeAccount CalculateWorkingTimeAccount(int employeeId, DateTime date);
        IEnumerable<WorkingTimePeriod> CalculateWorkingTimeAccountYearView(int employeeId, DateTime yearEnd, TimeType timeType);
        void AggregateMonthData(IEnumerable<WorkingTimePeriod> monthData, out int dizZeit, out int paused, out int tv, out int actualSaldo, out int sum, out int lastSaldo, out int workingAccountSaldo);
    }

    public class AllocatedTimeComputationMyCenter : IAllocatedTimeComputationMyCenter
    {
        /// <summary>Every day of the interval holding the date: "day", "week" (Monday to Sunday) or "month"; other intervals are refused.</summary>
        public IList<DayDutyTime> GetDutytimesTypeListWithIntervals(DateTime date, int employeeId, string timeType)
        {
            DateTime from, to;
            switch (timeType)
            {
                case "day": from = to = date.Date; break;
                case "week": from = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7)); to = from.AddDays(6); break;
                case "month": from = new DateTime(date.Year, date.Month, 1); to = from.AddMonths(1).AddDays(-1); break;
                default: throw new ArgumentException("unknown interval " + timeType + " (day, week or month)");
            }
            var times = new WorkingTimes(employeeId);
            var result = new List<DayDutyTime>();
            for (var day = from; day <= to; day = day.AddDays(1))
            {
                var stored = times.Stored(day);
                result.Add(new DayDutyTime
                {
                    IdEmployee = employeeId, Date = day, Begin = stored?.Begin, End = stored?.End, PauseMinutes = stored?.PauseMinutes ?? 0,
                    TargetMinutes = times.Target(day), RecordedMinutes = times.Recorded(day),
                });
            }
            return result;
        }

        /// <summary>Stores one duty time per day of its employee (a day without Begin and End is cleared). Nothing is stored and the
        /// message of the first rejected day is returned when a day lacks Begin or End, ends before it begins or pauses longer than it lasts.</summary>
        public string WriteDutyTimesOnePerDayPublished(IList<DayDutyTime> dutyTimes)
        {
            foreach (var day in dutyTimes)
            {
                var message = Reject(day);
                if (message != null)
                {
                    return string.Format(CultureInfo.InvariantCulture, "Dienstzeit am {0:yyyy-MM-dd} abgelehnt: {1}", day.Date, message);
                }
            }
            foreach (var day in dutyTimes)
            {
                Db.Execute("Company", "DELETE FROM DUTY_TIME WHERE EMPLOYEE_ID = @p0 AND DAY = @p1", day.IdEmployee, day.Date.Date);
                if (!string.IsNullOrEmpty(day.Begin))
                {
                    Db.Execute("Company", "INSERT INTO DUTY_TIME (EMPLOYEE_ID, DAY, BEGIN_TIME, END_TIME, PAUSE_MINUTES) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        day.IdEmployee, day.Date.Date, day.Begin, day.End, day.PauseMinutes);
                }
            }
            return null;
        }

        private static string Reject(DayDutyTime day)
        {
            if (string.IsNullOrEmpty(day.Begin) && string.IsNullOrEmpty(day.End)) return null;
            if (!TryMinutes(day.Begin, out int begin) || !TryMinutes(day.End, out int end)) return "Beginn und Ende als HH:mm angeben";
            if (end <= begin) return "Ende vor Beginn";
            if (day.PauseMinutes < 0 || day.PauseMinutes >= end - begin) return "Pause passt nicht in die Dienstzeit";
            return null;
        }

        internal static bool TryMinutes(string time, out int minutes)
        {
            var ok = TimeSpan.TryParseExact(time ?? string.Empty, "hh\\:mm", CultureInfo.InvariantCulture, out var span);
            minutes = (int)span.TotalMinutes;
            return ok;
        }
    }

    public class WorkingTimeAccountCalculation : IWorkingTimeAccountCalculation
    {
        public WorkingTimeAccount CalculateWorkingTimeAccount(int employeeId, DateTime date) =>
            new WorkingTimeAccount { BalanceInMinutes = new WorkingTimes(employeeId).Balance(date.Date) };

        public IEnumerable<WorkingTimePeriod> CalculateWorkingTimeAccountYearView(int employeeId, DateTime yearEnd, TimeType timeType)
        {
            var times = new WorkingTimes(employeeId);
            var start = new DateTime(yearEnd.Year, 1, 1);
            var end = new DateTime(yearEnd.Year, 12, 31);
            var account = times.Balance(start.AddDays(-1));
            var result = new List<WorkingTimePeriod>();
            for (var from = start; from <= end;)
            {
                var to = timeType == TimeType.Year ? from.AddMonths(1).AddDays(-1) : from.AddDays(6 - ((int)from.DayOfWeek + 6) % 7);
                if (to > end) to = end;
                var period = new WorkingTimePeriod { Number = result.Count + 1, From = from, To = to };
                for (var day = from; day <= to; day = day.AddDays(1))
                {
                    period.TargetMinutes += times.Target(day);
                    period.RecordedMinutes += times.Recorded(day);
                    period.PauseMinutes += times.Stored(day)?.PauseMinutes ?? 0;
                }
                period.BalanceMinutes = period.RecordedMinutes - period.TargetMinutes;
                account += period.BalanceMinutes;
                period.AccountMinutes = account;
                result.Add(period);
                from = to.AddDays(1);
            }
            return result;
        }

        /// <summary>dizZeit = recorded minutes, paused = pause minutes, tv = target minutes, actualSaldo = recorded - target,
        /// sum = recorded + pause (time present), lastSaldo = account before the first period, workingAccountSaldo = account after the last.</summary>
        public void AggregateMonthData(IEnumerable<WorkingTimePeriod> monthData, out int dizZeit, out int paused, out int tv, out int actualSaldo, out int sum, out int lastSaldo, out int workingAccountSaldo)
        {
            var periods = monthData.ToList();
            dizZeit = periods.Sum(p => p.RecordedMinutes);
            paused = periods.Sum(p => p.PauseMinutes);
            tv = periods.Sum(p => p.TargetMinutes);
            actualSaldo = dizZeit - tv;
            sum = dizZeit + paused;
            workingAccountSaldo = periods.Count == 0 ? 0 : periods[periods.Count - 1].AccountMinutes;
            lastSaldo = workingAccountSaldo - actualSaldo;
        }
    }

    /// <summary>The work profiles and stored duty times of one employee.</summary>
    internal class WorkingTimes
    {
        private readonly List<Arbeitsprofil> _profiles;
        private readonly Dictionary<DateTime, DayDutyTime> _stored;

        internal WorkingTimes(int employeeId)
        {
            _profiles = Db.Query<Arbeitsprofil>("Company", "SELECT * FROM WORK_PROFILE WHERE EMPLOYEE_ID = @p0", employeeId);
            _stored = Db.Query<DayDutyTime>("Company",
                "SELECT EMPLOYEE_ID AS ID_EMPLOYEE, DAY AS DATE, BEGIN_TIME AS \"BEGIN\", END_TIME AS \"END\", PAUSE_MINUTES FROM DUTY_TIME WHERE EMPLOYEE_ID = @p0", employeeId)
                .ToDictionary(d => d.Date.Date);
        }

        internal DayDutyTime Stored(DateTime day) => _stored.TryGetValue(day, out var stored) ? stored : null;

        internal int Target(DateTime day) =>
            _profiles.Where(p => p.ValidFrom <= day && (p.ValidTo == null || p.ValidTo >= day)).OrderByDescending(p => p.ValidFrom).FirstOrDefault()?.TargetMinutes(day) ?? 0;

        internal int Recorded(DateTime day)
        {
            var stored = Stored(day);
            return stored != null && AllocatedTimeComputationMyCenter.TryMinutes(stored.Begin, out int begin) && AllocatedTimeComputationMyCenter.TryMinutes(stored.End, out int end)
                ? end - begin - stored.PauseMinutes : 0;
        }

        /// <summary>Sum of recorded - target over the days from the first profile or duty time up to the date.</summary>
        internal int Balance(DateTime upTo)
        {
            var first = _profiles.Select(p => p.ValidFrom).Concat(_stored.Keys).DefaultIfEmpty(upTo.AddDays(1)).Min();
            var balance = 0;
            for (var day = first; day <= upTo; day = day.AddDays(1))
            {
                balance += Recorded(day) - Target(day);
            }
            return balance;
        }
    }
}
