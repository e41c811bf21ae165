/*
 * Registers three web request handlers for working-time data and implements them. Each handler
 * reads token, company and employee from the matched URI, checks the caller's rights, does its
 * work inside a RequestScope and returns the result serialized as JSON. The results are whether
 * the company uses automatic pauses, whether an employee has a work profile now, and the monthly
 * working time account for a year.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Lannetra.AbsentTimes.ComponentsBridge.Calculation;
using Lannetra.AbsentTimes.Internal.Generated;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.Templates;
using Tallatix.BusinessComponents.Core.Objects;


namespace Lannetra.Service.Intranet.Absence.Templates
{
    /// <summary>
    /// Handlers zum Ermitteln von Dienstzeiten
    /// </summary>
    static class DutyTimesHandlers
	{

        internal static void Register()
        {

            // The dutytimes and listyear handlers read their further inputs, foremployee, timeMode
            // and yearDate, from boundVariables rather than from the template path.
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/dutytimes?", HasProfile));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/listyear?", ListYear));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/pausenAutomatik", Pausenautomatik));
            
           
        }

        /// <summary>
        /// Pausenautomatik
        /// </summary>
        /// <param name="match"></param>
        /// <param name="boundVariables"></param>
        /// <returns></returns>
        private static string Pausenautomatik(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            TokenComanyEmployee tce = new TokenComanyEmployee(match);

            ConnectionManager.CheckRights(tce.token, tce.company, tce.usersEmployee);

            using (new RequestScope(tce.token, tce.company))
            {
                IUkfirmenoptionenEntityManager personalizerEntityManager = SessionInstance.Instance.GetManager<IUkfirmenoptionenEntityManager>();

                // Returns the company option flag as a JSON boolean.
                return SecureHttp.SecureHttpImpl.SerializeToJson(personalizerEntityManager.IsPausenAutomaticMode);
            }
        }

        /// <summary>
        /// hasProfile
        /// </summary>
        /// <param name="match"></param>
        /// <param name="boundVariables"></param>
        /// <returns></returns>
        private static string HasProfile(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            TokenComanyEmployee tce = new TokenComanyEmployee(match);

            ConnectionManager.CheckRights(tce.token, tce.company, tce.usersEmployee);

            using (new RequestScope(tce.token, tce.company))
            {
                IUkarbeitsprofilEntityManager arbeitsprofiles = SessionInstance.Instance.GetManager<IUkarbeitsprofilEntityManager>();
                // foremployee must be an integer in invariant format; int.Parse throws if it is
                // missing or not numeric.
                int foremployee = int.Parse(boundVariables["foremployee"], CultureInfo.InvariantCulture);

                // True when an Arbeitsprofil is found for that employee at the current date and
                // time, false when the lookup returns null.
                return SecureHttp.SecureHttpImpl.SerializeToJson(arbeitsprofiles.GetArbeitsprofil(foremployee,DateTime.Now)!= null);
            }
        }

        /// <summary>
        /// List year
        /// </summary>
        /// <param name="match"></param>
        /// <param name="boundVariables"></param>
        /// <returns></returns>
        private static string ListYear(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            TokenComanyEmployee tce = new TokenComanyEmployee(match);

            ConnectionManager.CheckRights(tce.token, tce.company, tce.usersEmployee);

            // Any timeMode other than exactly "week" selects the Year view, and a missing timeMode
            // throws on the Equals call.
            using (new RequestScope(tce.token, tce.company))
            {
                // WeekYear or Year
                TimeType timeType = boundVariables["timeMode"].Equals("week")
                                          ? TimeType.Week
                                          : TimeType.Year;

                // Only the year of yearDate is used, and the calculation always ends on 31
                // December; for example "2023-06-15" becomes 2023-12-31.
                DateTime yearDate = DateTime.Parse(boundVariables["yearDate"], CultureInfo.InvariantCulture);

                IWorkingTimeAccountCalculation calculation = SessionInstance.Instance.Kernel.GetService<IWorkingTimeAccountCalculation>();

                // Month data is computed for the requesting user's own employee id, not for a
                // foremployee value.
                var monthDatas = calculation.CalculateWorkingTimeAccountYearView(tce.usersEmployeeId, new DateTime(yearDate.Year, 12, 31), timeType);
                int dizZeit, paused, tv, actualSaldo, sum, lastSaldo, workingAccountSaldo;
                calculation.AggregateMonthData(monthDatas, out dizZeit, out paused, out tv, out actualSaldo, out sum, out lastSaldo, out workingAccountSaldo);
                

                // The month list itself is serialized, after ToList materializes it.
                return SecureHttp.SecureHttpImpl.SerializeToJson(monthDatas.ToList());
            }
        }

     
    }
}
