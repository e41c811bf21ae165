/*
 * Checks the entry points common to both hosts: the health check, plain and secure login, the
 * answer to an unknown path, and a logon through a WCF client.
 */
using System;
using Lannetra.Service.Intranet.Absence;
using Xunit;

namespace Backend.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The date comes in the WCF JSON form, and the pattern is escaped twice, once for C# and
        /// once for the regex. It matches text such as "Date":"\/Date(123+0100)\/" followed by
        /// "Version":6.
        /// </summary>
        [Fact]
        public void HealthcheckGivesVersionAndDateOfEachService()
        {
            Assert.Matches("\"Date\":\"\\\\/Date\\(\\d+[+-]\\d{4}\\)\\\\/\",\"Version\":6", TestBackend.Absence.WebGet("/healthcheck"));
            Assert.Contains("\"Version\":6", TestBackend.Travel.WebGet("/healthcheck"));
        }

        /// <summary>
        /// A token is 36 characters of hex digits and hyphens, the GUID layout. A wrong password or
        /// an unknown user gives an empty string rather than an exception.
        /// </summary>
        [Fact]
        public void LoginGivesTokenOnlyForRightPassword()
        {
            Assert.Matches("^[0-9a-f-]{36}$", TestBackend.Login(TestBackend.Absence, "anna", "Anna2024"));
            Assert.Matches("^[0-9a-f-]{36}$", TestBackend.Login(TestBackend.Travel, "anna", "Anna2024"));
            Assert.Equal("", TestBackend.Login(TestBackend.Absence, "anna", "wrong"));
            Assert.Equal("", TestBackend.Login(TestBackend.Absence, "nobody", "Anna2024"));
        }

        /// <summary>
        /// Secure login returns a JSON object whose token carries "s-" in front of the GUID.
        /// </summary>
        [Fact]
        public void LoginSecureGivesSecureToken()
        {
            string json = TestBackend.Absence.WebGet("/loginsecure/anna?password=Anna2024");
            Assert.Matches("\"Token\":\"s-[0-9a-f-]{36}\"", json);
        }

        /// <summary>
        /// An unmatched path makes WebGet throw HttpException with code 404.
        /// </summary>
        [Fact]
        public void UnknownUrlIsNotFound()
        {
            var ex = Assert.Throws<System.Web.HttpException>(() => TestBackend.Absence.WebGet("/no/such/url"));
            Assert.Equal(404, ex.GetHttpCode());
        }

        [Fact]
        public void WcfHostAnswersLogOn()
        {
            string token = TestBackend.Wcf<IAbsenceManager, string>(client => client.LogOn("anna", "Anna2024").Token);
            Assert.Matches("^[0-9a-f-]{36}$", token);
        }
    }
}
