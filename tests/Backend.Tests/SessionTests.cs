/*
 * Covers login rules, logout, idle timeout, password change, session values, company access and
 * backup blocking, through the absence and travel services. Sessions are keyed by the token that
 * login returns and are observed in ConnectionManager.UserDictionary and in the global user table.
 * A refused login answers with a reason text instead of a token. The last test drives the watcher
 * on LX_Dasi.dat, so it polls with time limits instead of expecting an immediate reaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lannetra.Service.Intranet.Connection;
using Xunit;

namespace Backend.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Unlike the other test classes, no token is added here; each url carries its own token or
        /// none.
        /// </summary>
        private static string Get(string url) => TestBackend.Absence.WebGet(url);

        /// <summary>A login that the backup watcher may overtake, ending the new session while the login still checks it.</summary>
        private static string LoginAnswer()
        {
            try
            {
                // An HttpException becomes an empty answer, so the polling loops simply try again.
                return TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            }
            catch (System.Web.HttpException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the HTTP code of the exception the action must throw; ThrowsAny also accepts
        /// derived exception types.
        /// </summary>
        private static int StatusOf(Action action) => Assert.ThrowsAny<System.Web.HttpException>(action).GetHttpCode();

        [Theory]
        [InlineData("bernd", "Bernd2024", "multiple companies")]
        [InlineData("clara", "Clara2024", "no employees")]
        [InlineData("dora", "Dora2024", "multiple employees")]
        [InlineData("emil", "Emil2024", "user must change password now")]
        public void LoginRulesRefuseAndLeaveNoSession(string user, string password, string answer)
        {
            // A refused login answers with its reason text and must leave no session entry for
            // that user name.
            Assert.Equal(answer, TestBackend.Login(TestBackend.Absence, user, password));
            Assert.DoesNotContain(ConnectionManager.UserDictionary.Values, u => u.Name == user);
        }

        [Fact]
        public void LoginMarksUserOnlineAndTokenAsUserNameReturnsSession()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // After login OUSER of the user row is 1.
            Assert.Equal(1L, TestBackend.GlobalScalar("SELECT OUSER FROM LXG_USER WHERE USER_NAME = 'anna'"));
            // A live token given as the user name returns the same token, whatever the password.
            Assert.Equal(token, TestBackend.Login(TestBackend.Absence, token, "anything"));
        }

        [Fact]
        public void LogoutEndsSessionAndStayAwakeNeedsLiveToken()
        {
            // A token from the travel service is ended through the absence service's logout, so
            // both services share ConnectionManager's sessions.
            string token = TestBackend.Login(TestBackend.Travel, "anna", "Anna2024");
            Assert.Equal("\"ok\"", TestBackend.Travel.WebGet("/" + token + "/stayawake"));
            Assert.Equal("\"ok\"", Get("/" + token + "/logout"));
            // After logout, stayawake with the old token is refused with code 500.
            Assert.Equal(500, StatusOf(() => Get("/" + token + "/stayawake")));
        }

        [Fact]
        public void IdleSessionsTimeOutAndExpireAfterTenHours()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // After 2 idle hours a request throws TimeoutException, but the session survives
            // expiry; after 11 hours, past the ten-hour limit named in the test, expiry removes
            // it.
            TestBackend.SetIdle(token, 2);
            Assert.Throws<TimeoutException>(() => Get("/" + token + "/stayawake"));
            ConnectionManager.ExpireTimedOutUserSessions(false);
            Assert.True(ConnectionManager.UserDictionary.ContainsKey(token));
            TestBackend.SetIdle(token, 11);
            ConnectionManager.ExpireTimedOutUserSessions(false);
            Assert.False(ConnectionManager.UserDictionary.ContainsKey(token));
        }

        [Fact]
        public void VersionOfEachService()
        {
            // Each service formats its version differently: "6" bare, "6.0" for travel, and
            // jslibrary as a JSON string.
            Assert.Equal("6", Get("/version"));
            Assert.Equal("6.0", TestBackend.Travel.WebGet("/version"));
            Assert.Equal("\"1.0\"", Get("/jslibrary"));
        }

        [Fact]
        public void PasswordChangeChecksOldPasswordAndQuality()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // A wrong old password gives not_ok and a weak new one gives bad_quality; after a
            // successful change, a login with the old password answers with an empty string.
            Assert.Equal("\"not_ok\"", Get("/" + token + "/password?old=wrong&new=Better2025"));
            Assert.Equal("\"bad_quality\"", Get("/" + token + "/password?old=Anna2024&new=short1"));
            Assert.Equal("\"ok\"", Get("/" + token + "/password?old=Anna2024&new=Better2025"));
            Assert.Equal("", TestBackend.Login(TestBackend.Absence, "anna", "Anna2024"));
            string second = TestBackend.Login(TestBackend.Absence, "anna", "Better2025");
            // Sets the original password back, so the other tests can still log in with it.
            Assert.Equal("\"ok\"", Get("/" + second + "/password?old=Better2025&new=Anna2024"));
        }

        [Fact]
        public void PasswordChangeByLoginNameLetsUserWhoMustChangeLogIn()
        {
            // The same old and new password gives "not ok" with a space, unlike the token
            // variant's "not_ok".
            Assert.Equal("\"not ok\"", Get("/password?old=Emil2024&new=Emil2024&loginName=emil"));
            Assert.Equal("\"ok\"", Get("/password?old=Emil2024&new=Emil20255&loginName=emil"));
            // After the change HTR is 1, and the login that was refused with "user must change
            // password now" now returns a token.
            Assert.Equal(1L, TestBackend.GlobalScalar("SELECT HTR FROM LXG_USER WHERE USER_NAME = 'emil'"));
            Assert.Matches("^[0-9a-f-]{36}$", TestBackend.Login(TestBackend.Absence, "emil", "Emil20255"));
        }

        [Fact]
        public void SessionValueIsReturnedOnce()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // A stored value is returned by the first read only; the second read gives an empty
            // string.
            Assert.Equal("\"ok\"", Get("/" + token + "/sessionvalues/color?value=blue"));
            Assert.Equal("\"blue\"", Get("/" + token + "/sessionvalues/color"));
            Assert.Equal("\"\"", Get("/" + token + "/sessionvalues/color"));
        }

        [Fact]
        public void CompanyDataOnlyForAccessibleCompany()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Assert.Contains("Muster GmbH", Get("/" + token + "/companies/1"));
            string address = Get("/" + token + "/companies/1/address");
            Assert.Contains("Hauptstraße", address);
            Assert.Contains("80331", address);
            // Company 2 is not open to this user: the URL fails with 500, and RequestScope throws
            // ArgumentException without changing EntityContextScope.Current.
            Assert.Equal(500, StatusOf(() => Get("/" + token + "/companies/2")));
            var scope = Valvavel.Core.Persistence.EntityContextScope.Current;
            Assert.Throws<ArgumentException>(() => new RequestScope(token, "2"));
            Assert.Same(scope, Valvavel.Core.Persistence.EntityContextScope.Current);
        }

        [Fact]
        public void LicenceQueriesAnswerFalse()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Assert.Equal("false", Get("/" + token + "/companies/1/isEmployeeLicenced/1/FZ mycenter"));
            Assert.Equal("false", Get("/" + token + "/companies/1/isProductLicenced/fzlicenced"));
        }

        [Fact]
        public void BackupEndsSessionsAndDasiFileBlocksLogins()
        {
            string token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // closeforbackup without a token is 404 and ends nothing; with a token it ends the
            // sessions, including the caller's own.
            Assert.Equal(404, StatusOf(() => Get("/closeforbackup")));
            Assert.True(ConnectionManager.UserDictionary.ContainsKey(token));
            Assert.Equal("\"ok\"", Get("/" + token + "/closeforbackup"));
            Assert.False(ConnectionManager.UserDictionary.ContainsKey(token));

            string dasiFile = Path.Combine(TestBackend.DataPath, "LX_Dasi.dat");
            // a marker without its value fails once; the next change is still followed
            File.WriteAllText(dasiFile, "[Dasi]\r\nAktiv=");
            // The pause lets the watcher handle the incomplete file before the next change
            // arrives.
            Thread.Sleep(3000);
            File.WriteAllText(dasiFile, "[Dasi]\r\nAktiv=1\r\n");
            try
            {
                // Polls logins for up to 15 seconds until the service answers "dasi active".
                Assert.True(SpinWait.SpinUntil(() => LoginAnswer() == "dasi active", 15000));
            }
            finally
            {
                // Aktiv=0 is written in finally, so later logins are not blocked even when the
                // wait fails.
                File.WriteAllText(dasiFile, "[Dasi]\r\nAktiv=0\r\n");
            }
            // A 36-character answer is a Guid token, so logins work again after Aktiv=0.
            Assert.True(SpinWait.SpinUntil(() => LoginAnswer().Length == 36, 15000));
        }
    }
}
