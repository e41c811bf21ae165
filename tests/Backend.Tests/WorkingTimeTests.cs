/*
 * Exercises the working-time endpoints of TestBackend.Absence with plain GET URLs and checks the
 * JSON replies by regex and substring rather than by parsing. Each test logs in through the Anna
 * or Hanna property, builds a path that carries the token, and asserts either on the returned text
 * or on an HttpException for refused calls. The tests rely on fixed seeded data: duty times in
 * June 2024, employee 11 as superior of employee 1, and one existing request addressed to employee
 * 11.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The working-time jobs (issue 6) through AbsenceManager.WebGet: anna (employee 1) and her superior hanna (employee 11).</summary>
    public class WorkingTimeTests
    {
        /// <summary>
        /// Every read of this property performs a new login, so tests copy the token into a local
        /// before making several calls.
        /// </summary>
        private static string Anna => TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");

        private static string Hanna => TestBackend.Login(TestBackend.Absence, "hanna", "Hanna2024");

        private static string Get(string url) => TestBackend.Absence.WebGet(url);

        /// <summary>
        /// Counts occurrences of the quoted key followed by a colon, which equals the number of
        /// JSON objects that carry that property.
        /// </summary>
        private static int Count(string json, string name) => Regex.Matches(json, "\"" + name + "\":").Count;

        [Fact]
        public void DutyTimesOfWeekAndMonthWithTargetAndRecordedMinutes()
        {
            var token = Anna;
            var week = Get("/" + token + "/companies/1/employees/1/dutytimes/2024-06-05");
            // A week view holds seven day entries, one for each weekday.
            Assert.Equal(7, Count(week, "IdEmployee"));
            // The first day shows the rule RecordedMinutes = End − Begin − PauseMinutes: 17:00 −
            // 08:00 is 540 minutes, minus 30 gives 510, against a target of 480.
            Assert.Matches("^\\[\\{\"Begin\":\"08:00\",\"Date\":\"[^\"]*\",\"End\":\"17:00\",\"IdEmployee\":1,\"PauseMinutes\":30,\"RecordedMinutes\":510,\"TargetMinutes\":480\\}", week);
            // The month of 2024-06-05 is June, so thirty day entries are expected.
            Assert.Equal(30, Count(Get("/" + token + "/companies/1/employees/1/dutytimes/2024-06-05/month"), "IdEmployee"));
            // Any period suffix other than the week default or month is refused with an
            // HttpException.
            Assert.Throws<HttpException>(() => Get("/" + token + "/companies/1/employees/1/dutytimes/2024-06-05/decade"));
        }

        [Fact]
        public void SuperiorReadsDutyTimesOnlyWhereARequestIsAddressedToHim()
        {
            var hanna = Hanna;
            Assert.Contains("\"RecordedMinutes\":510", Get("/" + hanna + "/companies/1/employees/1/dutytimes/2024-06-05"));
            Assert.Throws<HttpException>(() => Get("/" + hanna + "/companies/1/employees/1/dutytimes/2024-07-05"));
            // A fresh login for employee 1 cannot read the duty times of its own superior.
            Assert.Throws<HttpException>(() => Get("/" + Anna + "/companies/1/employees/11/dutytimes/2024-06-05"));
        }

        [Fact]
        public void WriteDutyTimesStoresOwnDaysRejectsBadDaysAndRefusesOthers()
        {
            var token = Anna;
            // Builds a one-entry JSON array whose Date uses the \/Date(milliseconds)\/ form at UTC
            // midnight, then escapes it for the contents query value.
            Func<int, string, string, string> put = (employee, day, end) => Get("/" + token + "/dutytimes/1/put?contents=" + Uri.EscapeDataString(
                "[{\"IdEmployee\":" + employee + ",\"Date\":\"\\/Date(" + new DateTimeOffset(DateTime.Parse(day), TimeSpan.Zero).ToUnixTimeMilliseconds() +
                ")\\/\",\"Begin\":\"07:00\",\"End\":\"" + end + "\",\"PauseMinutes\":15}]"));
            Assert.Equal("\"ok\"", put(1, "2024-09-02", "12:00"));
            Assert.StartsWith("[{\"Begin\":\"07:00\"", Get("/" + token + "/companies/1/employees/1/dutytimes/2024-09-02"));
            // A day whose end lies before its begin is answered with a message string, not an
            // exception.
            Assert.Equal("\"Dienstzeit am 2024-09-03 abgelehnt: Ende vor Beginn\"", put(1, "2024-09-03", "06:00"));
            // Writing an entry for another employee is refused outright.
            Assert.Throws<HttpException>(() => put(11, "2024-09-02", "12:00"));
        }

        [Fact]
        public void WorkingTimeBalanceSumsRecordedMinusTarget()
        {
            var token = Anna;
            Assert.Contains("\"BalanceInMinutes\":15,", Get("/" + token + "/companies/1/employees/1/workingTimeAccountBalance/2024-06-05"));
            Assert.Contains("\"BalanceInMinutes\":-105,", Get("/" + token + "/companies/1/employees/1/workingTimeAccountBalance/2024-06-07"));
        }

        [Fact]
        public void YearViewHasOneEntryPerMonthOrWeek()
        {
            var token = Anna;
            var months = Get("/" + token + "/1/1/listyear?timeMode=year&yearDate=2024-03-15");
            Assert.Equal(12, Count(months, "Number"));
            // The balance equals RecordedMinutes − TargetMinutes for the month: 2295 − 9600 =
            // −7305.
            Assert.Matches("\"AccountMinutes\":-7305,\"BalanceMinutes\":-7305,\"From\":\"[^\"]*\",\"Number\":6,\"PauseMinutes\":135,\"RecordedMinutes\":2295,\"TargetMinutes\":9600", months);
            var weeks = Get("/" + token + "/1/1/listyear?timeMode=week&yearDate=2024-03-15");
            Assert.Equal(53, Count(weeks, "Number"));
            // The same rule holds for week 23: 2295 − 2400 = −105.
            Assert.Matches("\"BalanceMinutes\":-105,\"From\":\"[^\"]*\",\"Number\":23,\"PauseMinutes\":135,\"RecordedMinutes\":2295,\"TargetMinutes\":2400", weeks);
        }

        [Fact]
        public void WorkProfileValidTodayAndBreakAutomatic()
        {
            var token = Anna;
            Assert.Equal("true", Get("/" + token + "/1/1/dutytimes?foremployee=1"));
            Assert.Equal("false", Get("/" + token + "/1/1/dutytimes?foremployee=7"));
            Assert.Equal("true", Get("/" + token + "/1/1/pausenAutomatik"));
        }

        [Fact]
        public void WorkingTimeRequestsAreCreatedListedAndDecidedOnlyByTheirSuperior()
        {
            var anna = Anna;
            var hanna = Hanna;
            Assert.Equal("\"ok\"", Get("/" + anna + "/1/1/dutyTimes_request_create?von=2024-10-01&bis=2024-10-31&superior=11"));
            var own = Get("/" + anna + "/1/1/GetSollzeitAntragQueryEntities?asEmployee=true");
            Assert.Equal(2, Regex.Matches(own, "workedTimeRequestOwn").Count);
            // Groups[1].Value is empty when nothing matches, so the NotEqual check on the next
            // line ensures a request with this begin prefix was found.
            var guid = Regex.Match(own, "\"Guid\":\"([0-9a-f]{32})\"[^{}]*\"begin\":\"\\\\/Date\\(1727").Groups[1].Value;
            Assert.NotEqual("", guid);
            // The requester cannot change the state of their own request; only the addressed
            // superior can.
            Assert.Throws<HttpException>(() => Get("/" + anna + "/1/1/dutyTimes_request_changeState?guid=" + guid + "&newState=2"));
            Assert.Equal("\"ok\"", Get("/" + hanna + "/1/11/dutyTimes_request_changeState?guid=" + guid + "&newState=2"));
            var decide = Get("/" + hanna + "/1/11/GetSollzeitAntragQueryEntities?asEmployee=false");
            Assert.Matches(guid + "[^{}]*\"status\":\"genehmigt\"", decide);
            // Moving the request to another superior removes it from the former superior's
            // decision list, as the next assertion shows.
            Assert.Equal("\"ok\"", Get("/" + anna + "/1/1/dutyTimes_request_setSuperior?guid=" + guid + "&superior=2"));
            Assert.DoesNotContain(guid, Get("/" + hanna + "/1/11/GetSollzeitAntragQueryEntities?asEmployee=false"));
            // Frieda's request addressed to hanna stays hers, whoever else asks
            Assert.Throws<HttpException>(() => Get("/" + anna + "/1/1/dutyTimes_request_setSuperior?guid=0f9e8d7c6b5a49382716051f2e3d4c5b&superior=1"));
            Assert.Contains("0f9e8d7c6b5a49382716051f2e3d4c5b", Get("/" + hanna + "/1/11/GetSollzeitAntragQueryEntities?asEmployee=false"));
        }
    }
}
