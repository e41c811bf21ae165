/*
 * Exercises the absence service's read endpoints through WebGet against sample company 1, with
 * each test logging in first and passing the token as the first path segment. Answers are checked
 * as raw JSON text with Contains, Matches and Equal rather than parsed, so field order and
 * escaping are part of what is tested. The company database is shared by all tests, so a test that
 * changes COMPANY_OPTION restores it in a finally block; otherwise a leftover option would change
 * other tests' results. Refused requests surface as HttpException thrown by WebGet.
 */
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The absence module's data jobs (issue 5) through AbsenceManager.WebGet on the sample company 1.</summary>
    public class AbsenceTests
    {
        /// <summary>
        /// Puts the token and the company-1 route in front of the path, so "/employees" becomes
        /// "/&lt;token&gt;/companies/1/employees".
        /// </summary>
        private static string Get(string token, string path) => TestBackend.Absence.WebGet("/" + token + "/companies/1" + path);

        /// <summary>
        /// For this user both company lists answer an empty JSON array. The inactive check follows
        /// MY_CENTER_ACTIVE: it answers "no" while the option is 1 and "yes" once it is 0.
        /// </summary>
        [Fact]
        public void CompanyListsEndEmptyBehindLicenceAndInactiveFollowsOption()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Assert.Equal("[]", TestBackend.Absence.WebGet("/" + token + "/companies"));
            Assert.Equal("[]", TestBackend.Absence.WebGet("/" + token + "/companies/serviceBus"));
            Assert.Equal("{\"Answer\":\"no\"}", Get(token, "/checkIfComapanyIsInactive"));
            TestBackend.CompanyScalar("UPDATE COMPANY_OPTION SET MY_CENTER_ACTIVE = 0");
            try
            {
                Assert.Equal("{\"Answer\":\"yes\"}", Get(token, "/checkIfComapanyIsInactive"));
            }
            finally
            {
                // Restores the option even when the assertion fails, so later tests see an active
                // company.
                TestBackend.CompanyScalar("UPDATE COMPANY_OPTION SET MY_CENTER_ACTIVE = 1");
            }
        }

        /// <summary>
        /// Each login sees only its own employees: the first user gets the employee with Id "1",
        /// and the second user gets an empty array.
        /// </summary>
        [Fact]
        public void EmployeesAreThoseOfTheUserEmployedToday()
        {
            Assert.Contains("\"Id\":\"1\"", Get(TestBackend.Login(TestBackend.Absence, "anna", "Anna2024"), "/employees"));
            Assert.Equal("[]", Get(TestBackend.Login(TestBackend.Absence, "ida", "Ida2024"), "/employees"));
        }

        /// <summary>
        /// The employee record carries relative links to its representatives and communication
        /// data. The serializer escapes slashes, so "./reps" appears in the answer as ".\/reps",
        /// which the C# literal ".\\/reps" spells out.
        /// </summary>
        [Fact]
        public void EmployeeHasLinksAndCommunication()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            var json = Get(token, "/employees/1");
            Assert.Contains("\"LastName\":\"Albers\"", json);
            Assert.Contains(".\\/reps", json);
            Assert.Contains(".\\/com", json);
            json = Get(token, "/employees/1/com");
            Assert.Contains("\"CompanyEmail\":\"anna.albers@muster.example\"", json);
            Assert.Contains("\"CompanyTel\":\"089 1234-11\"", json);
        }

        /// <summary>
        /// The first user can read employee 1's superior, and the second user can read the team of
        /// employee 11. When the first user asks for that same team, the request is refused with
        /// HttpException.
        /// </summary>
        [Fact]
        public void SuperiorAndTeam()
        {
            var anna = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Assert.Contains("\"LastName\":\"Hoff\"", Get(anna, "/employees/1/superior"));
            var hanna = TestBackend.Login(TestBackend.Absence, "hanna", "Hanna2024");
            var team = Get(hanna, "/employees/11/subemployees");
            Assert.Contains("Albers", team);
            Assert.Contains("Fuchs", team);
            Assert.DoesNotContain("Engel", team);
            Assert.Throws<HttpException>(() => Get(anna, "/employees/11/subemployees"));
        }

        /// <summary>
        /// Representatives (/reps) and colleagues (/altreps) both leave out an employee who is not
        /// employed today, and colleagues also leave out the employee asked about.
        /// </summary>
        [Fact]
        public void RepresentativesAndColleaguesEmployedTodayUnlessAskedForAll()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            var reps = Get(token, "/employees/1/reps");
            Assert.Contains("Fuchs", reps);
            Assert.DoesNotContain("Graf", reps);
            var colleagues = Get(token, "/employees/1/altreps");
            Assert.Contains("Brandt", colleagues);
            Assert.DoesNotContain("Graf", colleagues);
            Assert.DoesNotContain("Albers", colleagues);
            // This is the same route shape Get would build; the
            // colleagueListWithUnemployedEmployees list brings back the employee who is no longer
            // employed.
            Assert.Contains("Graf", TestBackend.Absence.WebGet("/" + token + "/companies/1/colleagueListWithUnemployedEmployees/1/altreps"));
        }

        /// <summary>
        /// Only types offered online are listed, so a type that is kept offline in the sample data
        /// must be missing.
        /// </summary>
        [Fact]
        public void OnlineAbsenceTypesOnly()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            var json = Get(token, "/onlineabsencetypes");
            Assert.Contains("Urlaub", json);
            Assert.Contains("Gleitzeit", json);
            Assert.DoesNotContain("Krankheit", json);
        }

        /// <summary>
        /// Without the visibility option, all departments are listed. With
        /// MY_CENTER_GRUP_MEMBERS_ONLY_VISABILITY_LIMIT set to 1, the department list must equal
        /// the user's own-department answer character for character.
        /// </summary>
        [Fact]
        public void DepartmentsAllOrOnlyVisibleGroupsWhenLimited()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            // The employee list is requested before any department call, as in the other
            // department tests; its answer is not checked.
            Get(token, "/employees");
            Assert.Contains("Lager", Get(token, "/departments"));
            var own = Get(token, "/employees/1/department");
            Assert.Contains("\"Name\":\"Vertrieb\"", own);
            Assert.DoesNotContain("Lager", own);
            TestBackend.CompanyScalar("UPDATE COMPANY_OPTION SET MY_CENTER_GRUP_MEMBERS_ONLY_VISABILITY_LIMIT = 1");
            try
            {
                Assert.Equal(own, Get(token, "/departments"));
            }
            finally
            {
                // Resets the option to 0 whatever the outcome, since other tests expect the full
                // department list.
                TestBackend.CompanyScalar("UPDATE COMPANY_OPTION SET MY_CENTER_GRUP_MEMBERS_ONLY_VISABILITY_LIMIT = 0");
            }
        }

        [Fact]
        public void AbsentEmployeesOfOwnDepartmentSortedByNameWithSubstitutes()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Get(token, "/employees");
            var json = Get(token, "/dept/1/absentemployees/2024-07-08/param/0");
            // StartsWith pins the sort order: the first entry must be the employee with Id "2",
            // whose Formats array is empty.
            Assert.StartsWith("[{\"Formats\":[],\"Id\":\"2\"", json);
            Assert.Contains("\"AbsenceTimeBookingType\":\"HalfDays\",\"AbsenceType\":\"Gleitzeit\"", json);
            Assert.Contains("\"PersonName\":\"Fuchs, Frieda\"", json);
            // Frieda's substitutes: Anna (accepted) and Bernd (open), who is absent himself until the end of his own absence
            var berndAbsentUntil = Regex.Match(json, "\"DateTo\":\"([^\"]*)\"").Groups[1].Value;
            // [^}]* keeps each match inside one JSON object, so substitute id and status must
            // belong to the same entry: Status 1 for substitute 1 and Status 0 for substitute 2.
            Assert.Matches("\"IdSubstitute\":1,[^}]*\"Status\":1", json);
            // Regex.Escape is needed because the captured date is inserted into a pattern and may
            // contain characters such as backslashes or parentheses.
            Assert.Matches("\"DateAbsentTo\":\"" + Regex.Escape(berndAbsentUntil) + "\"[^}]*\"IdSubstitute\":2,[^}]*\"Status\":0", json);
            // The route with department -1 also answers, and for this later date it lists the
            // logged-in user.
            Assert.Contains("Albers, Anna", Get(token, "/dept/-1/absentemployees/2024-08-06/param/0"));
            // Over the date range, the superiors' view must hold exactly one absence, a vacation
            // of the colleague; [^{}]* keeps the type and the name within the same object.
            json = Get(token, "/dept/1/superiorsAbsentEmployees/2024-07-01/2024-07-05/param/0");
            Assert.Single(Regex.Matches(json, "\"AbsenceType\":\"Urlaub\"[^{}]*\"PersonName\":\"Fuchs, Frieda\""));
            Assert.Single(Regex.Matches(json, "\"AbsenceType\":"));
        }

        /// <summary>
        /// Department 0 and a department the user does not belong to are refused with
        /// HttpException, on both the single-day route and the date-range route.
        /// </summary>
        [Fact]
        public void AbsentEmployeesOfDepartmentZeroOrForeignDepartmentAreRefused()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Get(token, "/employees");
            Assert.Throws<HttpException>(() => Get(token, "/dept/0/absentemployees/2024-07-03/param/0"));
            Assert.Throws<HttpException>(() => Get(token, "/dept/3/absentemployees/2024-07-03/param/0"));
            Assert.Throws<HttpException>(() => Get(token, "/dept/3/superiorsAbsentEmployees/2024-07-01/2024-07-31/param/0"));
        }

        /// <summary>
        /// The answer is a bare JSON string, so the expected text includes its quote characters.
        /// </summary>
        [Fact]
        public void PersonnelDepartmentEmail()
        {
            var token = TestBackend.Login(TestBackend.Absence, "anna", "Anna2024");
            Assert.Equal("\"personal@muster.example\"", Get(token, "/persdeptemail"));
        }
    }
}
