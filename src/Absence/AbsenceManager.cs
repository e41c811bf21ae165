/*
 * Serves the absence web service. Employee, department, absence, duty-time, attachment and
 * password data are read and written through the absent-times and absent-employees managers,
 * always inside a RequestScope that carries the caller's token and company. WebGet is the single
 * HTTP entry point: it matches the URL against route patterns and calls the public method for the
 * first pattern that matches, then serializes the result. One instance serves all calls, so the
 * lazily cached managers and the token-to-employee map are shared across requests. GetEmployeeList
 * must run for a token before any department or absent-employee query for that token, because only
 * it fills the map those queries read.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Collections.Generic;
using System.Data;

using Valvavel.Core.Persistence;

using Tallatix.BusinessComponents.AbsentEmployees.Objects;
using Tallatix.BusinessComponents.AbsentTimes.Objects;
using Tallatix.BusinessComponents.Core.Objects;

using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.SecureHttp;
using Lannetra.AbsentTimes.ComponentsBridge.IcsFiles;
using Tallatix.BusinessComponents.Core.Objects.SessionContext;


namespace Lannetra.Service.Intranet.Absence
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]  // we want a Singleton; this instance is needed for DutyTimes because of worker methods
    public class AbsenceManager : ConnectionManager, IAbsenceManager
    {
        /// <summary>
        /// Maps a login token to the caller's employee id. It is written only by GetEmployeeList
        /// and read by the department and absent-employee methods. Indexing a token that was never
        /// stored throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, int> _employeeDictionary = new Dictionary<string, int>();

        /// <summary>
        /// Registers the inbox, worked-time request and duty-time handlers once per instance. With
        /// a single service instance, they are registered once per host.
        /// </summary>
        public AbsenceManager()
        {
            Connection.Templates.InboxHandlers.Register();
            Templates.WorkedTimeRequestHandlers.Register();
            Templates.DutyTimesHandlers.Register();
        }

        /// <summary>
        /// Both managers are filled on first use by the properties below and then kept for the life
        /// of the process.
        /// </summary>
        private static IAbsentTimesManager _absentTimesManager;
        private static IAbsentEmployeesManager _absentEmployeesManager;

        /// <summary>
        /// The null-coalescing assignment caches the first non-null manager. A null result is
        /// fetched again on the next access.
        /// </summary>
        private static IAbsentTimesManager AbsentTimesManager => _absentTimesManager ?? (_absentTimesManager = Instance.GetManager<IAbsentTimesManager>());

        private static IAbsentEmployeesManager AbsentEmployeesManager => _absentEmployeesManager ?? (_absentEmployeesManager = Instance.GetManager<IAbsentEmployeesManager>());

        /// <summary>
        /// Builds an id-to-employee map from GetEmployeeShortInfoList(0).
        /// GetLegalEmployeeDictionaryStatic passes the current user id instead of 0. Ids are
        /// formatted with the invariant culture so they match the string keys used elsewhere.
        /// </summary>
        public override IDictionary<string, EmployeeBase> GetAllEmployeeDictionary(string token, string companyId)
        {
            var result = new Dictionary<string, EmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                var list = AbsentTimesManager.GetEmployeeShortInfoList(0);

                foreach (var item in list)
                {
                    var id = item.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var emp = new EmployeeBase(id) { PersonnelNumber = item.Number, FirstName = item.FirstName, LastName = item.LastName };
                    // Dictionary.Add throws ArgumentException if the list yields the same id
                    // twice.
                    result.Add(id, emp);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of employees whose employment covers today. A row qualifies when today
        /// lies between entry and exit, or when entry is on or before today and there is no exit.
        /// Callers invoke it inside a RequestScope, which supplies the session used to reach the
        /// company database.
        /// </summary>
        private static ISet<int> GetEmployedEmployees()
        {
            var employedEmployees = new HashSet<int>();
            IDatabaseProvider dbProvider = SessionInstance.Instance.Context.GetProviderInstance("Company");
            // The yyyy-MM-dd form is compared directly against the date columns in the SQL below.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            using (IDataReader reader = dbProvider.NewCommand($"SELECT lid_Mitarbeiter FROM LX_MIT_EINAUSTR" +
                                                              $"  Where('{today}' BETWEEN datEintritt AND datAustritt) " +
                                                              $"OR(datEintritt <= '{today}' AND datAustritt is null )").ExecuteReader())
            {
                while (reader.Read())
                {
                    // Rows with a null employee id are skipped, so the set holds only real ids.
                    if (!reader.IsDBNull(0))
                    {
                        int id = reader.GetInt32(0);
                        employedEmployees.Add(id);
                    }
                }
            }
            return employedEmployees;
        }
        /// <summary>
        /// Returns the company's legal employees for this token, keeping only those employed today.
        /// As a side effect it records the caller's employee id under the token, which later
        /// department and absent-employee calls depend on.
        /// </summary>
        public IList<AbsenceEmployeeBase> GetEmployeeList(string token, string companyId)
        {
            ConnectionManager.CheckRights(token, companyId);

            ISet<int> employedEmployees;
            using (new RequestScope(token, companyId))
            {
                //it is faster to build a hash containing employees with actual employement ended/notended
                employedEmployees = GetEmployedEmployees();
            }

            var result = new List<AbsenceEmployeeBase>();
            // This store must happen before GetDepartmentListAssigned, GetAbsentEmployeeList or
            // ValidateUserAccessForDepartment run for the same token, since they index the map
            // without a fallback.
            _employeeDictionary[token] = GetEmployeeIdOfCurrentUser(token, companyId);

            foreach (var companyEmployee in UserDictionary[token].LegalCompanyDictionary[companyId].LegalEmployeeDictionary.Values)
            {
                // Legal employee ids are strings. int.Parse throws FormatException for any id that
                // is not a plain integer, which aborts the whole list.
                if (employedEmployees.Contains(int.Parse(companyEmployee.Id)))
                {
                    result.Add(new AbsenceEmployeeBase(companyEmployee.Id, companyEmployee));
                }
            }

            return result;
        }

        /// <summary>
        /// Loads one employee by numeric id and wraps it while the loaded object is still
        /// undisposed. A non-numeric id makes Convert.ToInt32 throw before any lookup.
        /// </summary>
        public AbsenceEmployeeBase GetEmployee(string token, string companyId, string employeeId)
        {
            ConnectionManager.CheckRights(token, companyId);

            AbsenceEmployeeBase result = null;

            using (new RequestScope(token, companyId))
            {
                var id = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    result = new AbsenceEmployeeBase(employeeId, employee, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the employee's superior, or null when none is set. WebGet serializes that null
        /// as the reply.
        /// </summary>
        public AbsenceEmployeeBase GetSuperior(string token, string companyId, string employeeId)
        {
            ConnectionManager.CheckRights(token, companyId);

            AbsenceEmployeeBase result = null;

            using (new RequestScope(token, companyId))
            {
                var id = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    var empInfo = employee.Superior;
                    if (empInfo != null)
                    {
                        result = new AbsenceEmployeeBase(empInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), empInfo);
                    }
                }
            }

            return result;
        }

        public IList<AbsenceEmployeeBase> GetSubEmployeeList(string token, string companyId, string superiorId)
        {
            // Unlike the plain rights check, this overload also receives the superior id, so
            // access is checked for that particular employee.
            ConnectionManager.CheckRights(token, companyId, superiorId);

            var result = new List<AbsenceEmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                var id = Convert.ToInt32(superiorId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    foreach (var shortInfo in employee.SubEmployeeList)
                    {
                        result.Add(new AbsenceEmployeeBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
                    }
                }
            }

            return result;
        }

        public EmployeeCommunication GetCommunication(string token, string companyId, string employeeId)
        {
            ConnectionManager.CheckRights(token, companyId);

            EmployeeCommunication result = null;

            using (new RequestScope(token, companyId))
            {
                var id = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    result = new EmployeeCommunication(employee.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), employee);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the employee's representatives, dropping anyone not employed today. The employed
        /// set is built once per call and looked up per representative.
        /// </summary>
        public IList<AbsenceEmployeeBase> GetRepresentativeList(string token, string companyId, string employeeId)
        {
            ConnectionManager.CheckRights(token, companyId);

            var result = new List<AbsenceEmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                var employedEmployees = GetEmployedEmployees();
                var id = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    foreach (var shortInfo in employee.RepresentativeList)
                    {
                        if (employedEmployees.Contains(shortInfo.Id))
                        {
                            result.Add(new AbsenceEmployeeBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
                        }
                    }
                }
            }

            return result;
        }

        public IList<AbsenceEmployeeBase> GetColleagueList(string token, string companyId, string employeeId)
        {
            return GetColleagueListWithUnemployedEmployeesParameter(token, companyId, employeeId, false);
        }

        /// <summary>
        /// The flag decides whether colleagues no longer employed today are kept. GetColleagueList
        /// passes false. The colleagueListWithUnemployedEmployees route passes true, which skips
        /// the employment filter entirely.
        /// </summary>
        public IList<AbsenceEmployeeBase> GetColleagueListWithUnemployedEmployeesParameter(string token, string companyId, string employeeId, bool withUnemployed)
        {
            ConnectionManager.CheckRights(token, companyId, employeeId);

            var result = new List<AbsenceEmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                var employedEmployees = GetEmployedEmployees();
                var id = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

                using (var employee = AbsentTimesManager.GetEmployee(id))
                {
                    foreach (var shortInfo in employee.ColleagueList)
                    {
                        if (withUnemployed || employedEmployees.Contains(shortInfo.Id))
                        {
                            result.Add(new AbsenceEmployeeBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets HTR to 1 in the global user table for the given user. ChangePasswordImpl calls it
        /// only after both access and password updates succeed.
        /// </summary>
        private static void SetLannetraTrustedFlagTrue(int userId)
        {
            Instance.Context.GetProviderInstance("Global").NewCommand(
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE LXG_USER SET HTR = 1  WHERE USER_ID LIKE '{0}'", userId)).ExecuteNonQuery();
        }

        /// <summary>
        /// Lists the absence types exposed online, each keyed by its invariant-culture id string.
        /// </summary>
        public IList<AbsenceTypeBase> GetOnlineAbsenceTypeList(string token, string companyId)
        {
            ConnectionManager.CheckRights(token, companyId);

            var result = new List<AbsenceTypeBase>();

            using (new RequestScope(token, companyId))
            {
                foreach (var shortInfo in AbsentTimesManager.OnlineAbsenceTypes)
                {
                    result.Add(new AbsenceTypeBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
                }
            }

            return result;
        }

        /// <summary>
        /// When the company option limits visibility, only departments assigned to the caller are
        /// returned. Otherwise every department is returned.
        /// </summary>
        public IList<DepartmentBase> GetDepartmentList(string token, string companyId)
        {
            ConnectionManager.CheckRights(token, companyId);

            using (new RequestScope(token, companyId))
            {
                return IsLimited() ? GetDepartmentListAssigned(token) : GetDepartmentListAll();
            }
        }

        /// <summary>
        /// Reads the company option flag that restricts visibility. It is read inside the caller's
        /// RequestScope.
        /// </summary>
        private static bool IsLimited()
        {
            return SessionInstance.Instance
                .GetManager<Lannetra.AbsentTimes.Internal.Generated.IUkfirmenoptionenEntityManager>()
                .MyCenterGrupMembersOnlyVisabilityLimit;
        }

        private IList<DepartmentBase> GetDepartmentListAll()
        {
            var result = new List<DepartmentBase>();
            foreach (var shortInfo in AbsentTimesManager.DepartmentList)
            {
                result.Add(new DepartmentBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
            }
            return result;
        }

        /// <summary>
        /// Joins the caller's visible group ids with the department list, so only departments whose
        /// Id is in the group set survive. Output follows groupIds order, and a repeated group id
        /// yields a repeated department. Example: groupIds 3,7,9 with departments 1,3,7 gives
        /// departments 3 and 7. Reading _employeeDictionary requires GetEmployeeList to have run
        /// for this token.
        /// </summary>
        private IList<DepartmentBase> GetDepartmentListAssigned(string token)
        {
            var employeeId = _employeeDictionary[token];
            IEnumerable<int> groupIds = SessionInstance.Instance.GetManager<IAbsentEmployeesManager>().GetAllVisibleGroupIdsForEmployee(employeeId);
            var source = AbsentTimesManager.DepartmentList;
            return groupIds.Join(source, x => x, y => y.Id, (_, shortInfo) => new DepartmentBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo)).ToList();
        }

        /// <summary>
        /// The rights check includes the employee id, and the numeric conversion happens before the
        /// scope opens. A bad id therefore fails without touching the manager.
        /// </summary>
        public IList<DepartmentBase> GetDepartment(string token, string companyId, string employeeId)
        {
            ConnectionManager.CheckRights(token, companyId, employeeId);

            var result = new List<DepartmentBase>();

            var employeeIdInt = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

            using (new RequestScope(token, companyId))
            {
                foreach (var shortInfo in AbsentTimesManager.GetDepartment(employeeIdInt))
                {
                    result.Add(new DepartmentBase(shortInfo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), shortInfo));
                }
            }

            return result;
        }

        /// <summary>
        /// ownerId doubles as the department id and is validated before any data is read. The
        /// caller's own employee id from the token map and the parameter, cast unchecked to
        /// AbsentFunction, go to the manager. The result is sorted by person name.
        /// </summary>
        public IList<AbsentEmployee> GetAbsentEmployeeList(string token, string companyId, string ownerId, string dateValue, string parameter)
        {
            ConnectionManager.CheckRights(token, companyId);

            int departmentID = int.Parse(ownerId, System.Globalization.CultureInfo.InvariantCulture);
            ValidateUserAccessForDepartment(token, companyId, departmentID);

            var result = new List<AbsentEmployee>();

            using (new RequestScope(token, companyId))
            {
                var refDate = DateTime.Parse(dateValue, System.Globalization.CultureInfo.InvariantCulture);
                var intParameter = int.Parse(parameter, System.Globalization.CultureInfo.InvariantCulture);

                foreach (var info in AbsentEmployeesManager.GetAbsentEmployeeListReferenceDate(refDate, _employeeDictionary[token], departmentID, (AbsentFunction)intParameter))
                {
                    result.Add(new AbsentEmployee(info.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), info));
                }
            }

            return result.OrderBy(x => x.PersonName).ToList();
        }

        /// <summary>
        /// Three cases apply. Zero is rejected outright. A positive id must be one of the caller's
        /// own departments. A negative id is taken as an employee id by its absolute value, for
        /// example -42 checks rights for employee 42. Math.Abs throws OverflowException for
        /// int.MinValue.
        /// </summary>
        private void ValidateUserAccessForDepartment(string token, string companyId, int departmentId)
        {
            if (departmentId == 0)
            {
                throw new NotSupportedException("Department id 0 is not supported");
            }

            if (departmentId > 0)
            {
                // Takes the caller's departments by passing the caller's own employee id from the
                // token map to GetDepartment. That call also runs CheckRights for that id. The
                // check compares id strings.
                var allowedDepartments = GetDepartment(token, companyId, _employeeDictionary[token].ToString()).Select(d => d.Id);
                if (!allowedDepartments.Contains(departmentId.ToString()))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "User with token {0} may not access department with id {1}", token, departmentId));
                }

                return;
            }

            ConnectionManager.CheckRights(token, companyId, Math.Abs(departmentId).ToString());
        }

        /// <summary>
        /// Rights are checked only through ValidateUserAccessForDepartment: for a positive id via
        /// GetDepartment, for a negative id via CheckRights. The result is sorted by person name
        /// like the single-date variant.
        /// </summary>
        public IEnumerable<AbsentEmployee> GetAbsentEmployeeListFromTo(string token, string companyId, string ownerId, string from, string endDate, string parameter)
        {
            int departmentID = int.Parse(ownerId, System.Globalization.CultureInfo.InvariantCulture);
            ValidateUserAccessForDepartment(token, companyId, departmentID);

            var result = new List<AbsentEmployee>();

            using (new RequestScope(token, companyId))
            {
                var fromDate = DateTime.Parse(from, System.Globalization.CultureInfo.InvariantCulture);
                var endDateParsed = DateTime.Parse(endDate, System.Globalization.CultureInfo.InvariantCulture);

                foreach (var info in AbsentEmployeesManager.GetAbsentEmployeeListFromTo(fromDate, endDateParsed, _employeeDictionary[token], departmentID, 0))
                {
                    result.Add(new AbsentEmployee(info.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), info));
                }
            }

            return result.OrderBy(x => x.PersonName).ToList();
        }

        public void UpdateAbsenceApplicationStatus(string companyId, string employeeId, string itemId, string status, string comment)
        {
            UpdateAbsenceApplicationStatus(false, companyId, employeeId, itemId, status, comment);
        }

        /// <summary>
        /// Updates the status and reply comment inside the JSON of an inbox item. The updated JSON
        /// is written back both to the employee's start page and to the superior's editing inbox
        /// under the same Guid. A missing inbox item makes the call return silently. An empty
        /// comment is replaced with a fixed placeholder text.
        /// </summary>
        public static void UpdateAbsenceApplicationStatus(bool isSicktime, string companyId, string employeeId, string itemId, string status, string comment)
        {
            // Selects the item-type label stored with both inbox entries, one value for sick time
            // and another for absence requests.
            string mycenterType = isSicktime ? "Krankmeldung" : "Abwesenheitsantrag";

            if (string.IsNullOrEmpty(comment))
            {
                comment = "- keine -";
            }

            InboxItemV1 inboxItem = ConnectionManager.GetInboxItem(companyId, employeeId, "central", "startseite", itemId);
            if (inboxItem == null)
            {
                return;
            }

            bool found = false;

            //Read the employee information
            string jsonContentString = inboxItem.Contents;
            // superiorId is read from the stored JSON and later picks the second inbox owner.
            string superiorId = GetJsonString(jsonContentString, "superiorId", ref found);
            string oldStatus = GetJsonString(jsonContentString, "status", ref found);
            string oldComment = GetJsonString(jsonContentString, "replyComments", ref found);

            // special rule - a comment may come from a second parameter
            bool foundComment2 = false;
            // A separate flag is used here because the presence of replyComments2 decides which
            // property receives the new comment.
            string comment2 = GetJsonString(jsonContentString, "replyComments2", ref foundComment2);

            // assure JSON escaping
            status = SecureHttpImpl.SerializeToJson(status);
            // The new texts are JSON-escaped before substitution. The old values come straight out
            // of the stored JSON and are already escaped, so they are inserted only after this
            // step and are not escaped twice.
            comment = SecureHttpImpl.SerializeToJson(comment);

            // %s% is replaced by the previous status in both texts. Example: the new status "done
            // after %s%" with old status "open" becomes "done after open".
            status = status.Replace("%s%", oldStatus);
            comment = comment.Replace("%s%", oldStatus);
            // %c% is replaced by the earlier comment. That is replyComments2 when it exists,
            // otherwise replyComments.
            if (foundComment2)
                comment = comment.Replace("%c%", comment2);
            else
                comment = comment.Replace("%c%", oldComment);

            jsonContentString = ReplaceJsonString(jsonContentString, "status", status);
            jsonContentString = ReplaceJsonString(jsonContentString, foundComment2 ? "replyComments2" : "replyComments", comment);

            // When the item has no modification time, DateTime.MinValue is used. Both inbox writes
            // carry the same content, Guid and creation time and differ only in folder, page and
            // owner.
            RepositoryTools.AddToInbox(new InboxItemV1(inboxItem.Guid, inboxItem.Creation, inboxItem.Modification ?? DateTime.MinValue, "central",
                                                        "Startseite", mycenterType, companyId, employeeId, "0", jsonContentString));

            RepositoryTools.AddToInbox(new InboxItemV1(inboxItem.Guid, inboxItem.Creation, inboxItem.Modification ?? DateTime.MinValue, "absence",
                                                        "AntraegeBearbeiten", mycenterType, companyId, superiorId, "0", jsonContentString));

        }

        /// <summary>
        /// Finds the first "property":"value" pair and returns the raw text between the quotes,
        /// still JSON-escaped. Escaped quotes are first swapped to \~ so they do not end the scan,
        /// then restored. Example: {"status":"a\"b"} yields a\"b. The tag has no whitespace after
        /// the colon, so a spaced or non-string value is reported as not found and returns an empty
        /// string.
        /// </summary>
        private static string GetJsonString(string contents, string property, ref bool found)
        {
            contents = contents.Replace("\\\"", "\\~");

            var result = string.Empty;

            var tag = "\"" + property + "\":\"";

            var a = contents.IndexOf(tag, StringComparison.Ordinal);
            if (a >= 0)
            {
                a += tag.Length;
                var b = contents.IndexOf('"', a);
                result = contents.Substring(a, b - a);

                result = result.Replace("\\~", "\\\"");
                found = true;
            }
            else
            {
                found = false;
            }
            return result;
        }
        /// <summary>
        /// Replaces the value of the first "property": entry, from its opening quote through its
        /// closing quote, with value inserted verbatim. The value must therefore be a complete JSON
        /// literal including quotes. Example: "status":"old" with value "new" in quotes becomes
        /// "status":"new". Escaped quotes are masked the same way as in GetJsonString. An absent
        /// property leaves the text unchanged.
        /// </summary>
        private static string ReplaceJsonString(string contents, string property, string value)
        {
            contents = contents.Replace("\\\"", "\\~");

            var result = contents;

            var tag = "\"" + property + "\":";

            var a = contents.IndexOf(tag, StringComparison.Ordinal);
            if (a >= 0)
            {
                // After this step a points at the opening quote. The search starts one past it, so
                // the closing quote is found. Incrementing b then moves past that closing quote.
                a += tag.Length;
                var b = contents.IndexOf('"', a + 1);
                b++;
                result = contents.Substring(0, a) + value + contents.Substring(b);
            }

            return result.Replace("\\~", "\\\"");
        }

        /// <summary>
        /// Returns the personnel department's e-mail address configured for the company.
        /// </summary>
        public string GetPersDeptEmail(string token, string companyId)
        {
            ConnectionManager.CheckRights(token, companyId);

            string mail = string.Empty;
            using (new RequestScope(token, companyId))
            {
                mail = AbsentTimesManager.PersDeptEmail;
            }

            return mail;
        }

        /// <summary>
        /// Lists file names stored under the request's import folder. itemId may contain a
        /// subfolder, as the attachments route passes itemId plus a subfolder, and each segment is
        /// checked before the path is built.
        /// </summary>
        public override IList<string> GetAttachmentList(string token, string companyId, string itemId)
        {
            ConnectionManager.CheckRights(token, companyId);

            EnsureNoParentSegments(itemId);

            var result = new List<string>();
            var directory = $"fehlzeiten\\import\\{itemId}";
            foreach (var file in GetDirectoryContents(token, companyId, "0", directory))
            {
                result.Add(file.FileName);
            }

            return result;
        }

        /// <summary>
        /// Returns the file's contents as read by GetPlainReport. WebGet sends this string back
        /// without JSON serialization. Both the item path and the file name are checked for
        /// dot-only segments.
        /// </summary>
        public static string ReadAttachmentContents(string token, string companyId, string itemId, string fileName)
        {
            ConnectionManager.CheckRights(token, companyId);

            EnsureNoParentSegments(itemId);
            EnsureNoParentSegments(fileName);

            var path = $"fehlzeiten\\import\\{itemId}\\{fileName}";

            return RepositoryTools.GetPlainReport(token, companyId, "0", path);
        }

        /// <summary>
        /// Rejects any segment made only of dots and spaces, such as "..", "." or ". .", in either
        /// slash direction. Names like "a.b" and empty segments from doubled separators pass. Null
        /// or empty input is accepted unchanged.
        /// </summary>
        private static void EnsureNoParentSegments(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return;
            }

            foreach (var segment in relativePath.Split('\\', '/'))
            {
                if (segment.Length > 0 && segment.TrimEnd('.', ' ').Length == 0)
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid path segment in '{0}'", relativePath));
                }
            }
        }

        /// <summary>
        /// Builds a full-day calendar entry from two invariant-culture dates. The ICS bytes are
        /// returned as a string prefixed with "binary:" and the text/calendar MIME type and
        /// followed by base64, and WebGet passes that string through as is.
        /// </summary>
        public static string CreateIcsFile(string from, string to, string subject)
        {
            var start = DateTime.Parse(from, System.Globalization.CultureInfo.InvariantCulture);
            var end = DateTime.Parse(to, System.Globalization.CultureInfo.InvariantCulture);
            byte[] icsBytes = IcsFileGenerator.CreateIcsForFullTimeAppointment(subject, null, start, end);
            return $"binary:text/calendar:{Convert.ToBase64String(icsBytes)}";
        }

        /// <summary>
        /// Shortens the file name, writes the contents into the request's import folder and then
        /// registers the stored path with the request. The file therefore exists before it is
        /// recorded.
        /// </summary>
        public void RegisterAttachment(string token, string companyId, string guid, string antragId, string fileName, string contents)
        {
            ConnectionManager.CheckRights(token, companyId);

            EnsureNoParentSegments(guid);
            EnsureNoParentSegments(fileName);

            var shortenFileName = Lannetra.AbsentTimes.ComponentsBridge.RepairCode.FileNameCutter.ShortenFileName60(fileName);
            // The shortened name is checked again because shortening can produce a different name
            // than the one validated above.
            EnsureNoParentSegments(shortenFileName);
            var path = $"fehlzeiten\\import\\{guid}\\{shortenFileName}";

            RepositoryTools.WriteBinaryFileContents(token, companyId, "0", path, contents, false);

            using (new RequestScope(token, companyId))
            {
                AbsentTimesManager.RegisterDocumentByItemId(path, antragId, guid, shortenFileName);
            }
        }

        public bool IsMyCentrInactiveInThisCompany(string token, string companyId)
        {
            return true;
        }

        public IList<DayDutyTime> GetDutytimesTypeList(string token, string companyId, string employeeId, string dateString)
        {
            return GetDutytimesTypeList(token, companyId, employeeId, dateString, "week");
        }

        /// <summary>
        /// Parses the date with the invariant culture, checks access for the employee on that date,
        /// and asks the duty-time computation for intervals of the given time type. The overload
        /// without a type passes "week".
        /// </summary>
        public IList<DayDutyTime> GetDutytimesTypeList(string token, string companyId, string employeeId, string dateString, string timeType)
        {
            var date = DateTime.Parse(dateString, System.Globalization.CultureInfo.InvariantCulture);
            var result = new List<DayDutyTime>();

            using (new RequestScope(token, companyId))
            {
                var employeeIdInt = ValidateUserAccessForDutyTimes(token, companyId, employeeId, date);
                result = (List<DayDutyTime>)Instance.Kernel.GetService<Lannetra.AbsentTimes.ComponentsBridge.Calculation.IAllocatedTimeComputationMyCenter>().GetDutytimesTypeListWithIntervals(date, employeeIdInt, timeType);
            }

            return result;
        }

        /// <summary>
        /// Access is granted when CheckEmployeeId accepts the employee, or when the caller, as
        /// superior, has at least one record from LoadSollzeitAntraegeAsSuperiorByDate for that
        /// employee on the given date. Otherwise it throws ArgumentException. It returns the parsed
        /// numeric id for the caller to use.
        /// </summary>
        private static int ValidateUserAccessForDutyTimes(string token, string companyId, string employeeId, DateTime dateInMonth)
        {
            CheckRights(token, companyId);

            var employeeIdInt = Convert.ToInt32(employeeId, System.Globalization.CultureInfo.InvariantCulture);

            if (!CheckEmployeeId(token, companyId, employeeId) &&
                Instance.GetManager<Lannetra.AbsentTimes.Internal.Generated.ISollzeitAntragEntityManager>().LoadSollzeitAntraegeAsSuperiorByDate(GetEmployeeIdOfCurrentUser(token, companyId), employeeIdInt, dateInMonth).Count == 0)
            {
                throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "User with token {0} may not access employee with id {1}", token, employeeId));
            }

            return employeeIdInt;
        }


        /// <summary>
        /// Computes the working-time account for the employee on the date and returns the balance
        /// in minutes together with that date.
        /// </summary>
        public WorkingTimeBalance GetworkingTimeAccountBalance(string token, string companyId, string employeeId, string dateString)
        {
            var date = DateTime.Parse(dateString, System.Globalization.CultureInfo.InvariantCulture);
            using (new RequestScope(token, companyId))
            {
                var employeeIdInt = ValidateUserAccessForDutyTimes(token, companyId, employeeId, date);
                var workingTimeAccount = Instance.Kernel.GetService<Lannetra.AbsentTimes.ComponentsBridge.Calculation.IWorkingTimeAccountCalculation>().CalculateWorkingTimeAccount(employeeIdInt, date);
                return new WorkingTimeBalance { BalanceInMinutes = workingTimeAccount.BalanceInMinutes, TheDay = date };
            }
        }

        /// <summary>
        /// Deserializes a JSON array of day duty times and requires every entry to belong to the
        /// caller before anything is written. A null or empty error text from the writer becomes
        /// "ok". Any other text is returned as the error.
        /// </summary>
        public string WriteDutyTimes(string token, string companyId, string json)
        {
            CheckRights(token, companyId);

            // deserialize from DayDutyTimes
            IList<DayDutyTime> dts = null;

            var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(IList<DayDutyTime>));
            using (var mem = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                dts = (IList<DayDutyTime>)ser.ReadObject(mem);
            }
            ValidateUserAccessForDayDutyTimes(token, companyId, dts);

            var error = Instance.Kernel.GetService<Lannetra.AbsentTimes.ComponentsBridge.Calculation.IAllocatedTimeComputationMyCenter>()
                               .WriteDutyTimesOnePerDayPublished(dts);
            if (string.IsNullOrEmpty(error))
            {
                return "ok";
            }
            return error;
        }

        /// <summary>
        /// One foreign entry rejects the whole batch, since validation finishes before
        /// WriteDutyTimes writes anything. An empty list passes.
        /// </summary>
        private static void ValidateUserAccessForDayDutyTimes(string token, string companyId, IList<DayDutyTime> dts)
        {
            var employeeId = GetEmployeeIdOfCurrentUser(token, companyId);

            foreach (DayDutyTime dayDutyTime in dts)
            {
                if (dayDutyTime.IdEmployee != employeeId)
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "User with token {0} may not access duty time of employee with id {1}", token, dayDutyTime.IdEmployee));
                }
            }
        }

        /// <summary>
        /// The version is parsed from the service's version string and reported by the healthcheck
        /// route.
        /// </summary>
        public override decimal Version => Convert.ToDecimal(SecureHttpImpl.MyCenterVersion);

        /// <summary>
        /// Checks the license for the first employee in the caller's legal employee map. Which
        /// employee comes first depends on dictionary order. With no employees, a null id is passed
        /// to IsEmployeeLicenced.
        /// </summary>
        private bool IsUserLicensed(string companyId, string token)
        {
            var companyEmployee = GetLegalEmployeeDictionary(token, companyId).Values.FirstOrDefault();
            var result = companyEmployee?.Id;
            using (new RequestScope(token, companyId))
            {
                return IsEmployeeLicenced(companyId, result, "FZ mycenter");
            }
        }

        /// <summary>
        /// Collects the companies the user has rights for, then empties the list if the user right
        /// is missing or the licensed product is not installed. Callers receive an empty list in
        /// that case rather than an error.
        /// </summary>
        public override IList<CompanyBase> GetCompanyList(string token)
        {
            ConnectionManager.CheckRights(token);

            var result = new List<CompanyBase>();

            var rootUserId = Convert.ToInt32(UserDictionary[token].Id, System.Globalization.CultureInfo.InvariantCulture);

            // check if user has company rights
            foreach (var comp in UserDictionary[token].GenerateLegalCompanyDictionary((Tallatix.BusinessComponents.Administration.Objects.CompanyShortInfoFilter)16).Values)
            {
                result.Add(comp.Company);
            }

            using (new RequestScope(token))
            {
                // if user has no rights to do the mycenter licenced stuff then set the results to zero
                var userRights = AbsentTimesManager.GetUserRight(rootUserId, 4563);
                // Both conditions are evaluated before the decision, so the product check also
                // runs when the right is already missing.
                var hasLicenceProduct = ConnectionManager.IsProductInstalled("fzlicenced");

                if (userRights == 0 || !hasLicenceProduct)
                {
                    result.Clear();
                    return result;
                }
            }
            return result;
        }

        public override IDictionary<string, EmployeeBase> GetLegalEmployeeDictionary(string token, string companyId)
        {
            return GetLegalEmployeeDictionaryStatic(token, companyId);
        }

        /// <summary>
        /// Lists employees visible to the token's user by passing that user's numeric id to
        /// GetEmployeeShortInfoList. A duplicate id makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static IDictionary<string, EmployeeBase> GetLegalEmployeeDictionaryStatic(string token, string companyId)
        {
            var result = new Dictionary<string, EmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                UserInfo userInfo = UserDictionary[token];

                var list = AbsentTimesManager.GetEmployeeShortInfoList(int.Parse(userInfo.Id, System.Globalization.CultureInfo.InvariantCulture));

                foreach (var item in list)
                {
                    var id = item.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var emp = new EmployeeBase(id) { PersonnelNumber = item.Number, FirstName = item.FirstName, LastName = item.LastName };
                    result.Add(id, emp);
                }
            }
            return result;
        }

        /// <summary>
        /// Changes a password by user name inside a global-only scope. When old and new are equal
        /// it returns "not ok" before the old password is checked. The must-change flag is reset
        /// only when the change returns "ok".
        /// </summary>
        public override string ChangePassword2(string userName, string oldPassword, string newPassword)
        {
            using (new GlobalOnlyThreadScope())
            {
                var rootUserId = AbsentTimesManager.UserNameToUserId(userName);

                if (oldPassword == newPassword)
                {
                    return "not ok";
                }

                var result = ChangePasswordImpl(oldPassword, newPassword, rootUserId);
                if (result == "ok")
                {
                    AbsentTimesManager.ResetPasswordMustBeChanged(rootUserId);
                }
                return result;
            }
        }

        /// <summary>
        /// Steps run in order: verify the old password, check the new one against the minimum
        /// quality, update access, update the password, then set the trusted flag. The first
        /// failing step returns its code ("not_ok" or "bad_quality") and stops the steps after it.
        /// </summary>
        private static string ChangePasswordImpl(string oldPassword, string newPassword, int userId)
        {
            if (!AbsentTimesManager.CheckPassword(userId, oldPassword))
            {
                return "not_ok";
            }

            var pwQuality = new Components.BalloonControls.PasswordQuality();
            pwQuality.Calculate(newPassword);

            if (!pwQuality.LannetraMinimumRequirementsMet)
            {
                return "bad_quality";
            }

            if (!AbsentTimesManager.ChangeUserAccess(userId, newPassword))
            {
                return "not_ok";
            }

            if (!AbsentTimesManager.ChangeUserPassword(userId, newPassword))
            {
                return "not_ok";
            }

            SetLannetraTrustedFlagTrue(userId);
            return "ok";
        }

        /// <summary>
        /// Reports true when the company option says the feature is not active. The check runs
        /// inside the caller's company scope.
        /// </summary>
        private bool IsMyCenterDisabledInOurCompany(string token, string companyId)
        {
            CheckRights(token, companyId);

            bool result;
            using (new RequestScope(token, companyId))
            {
                result = !Instance.GetManager<Lannetra.AbsentTimes.Internal.Generated.IUkfirmenoptionenEntityManager>().MyCenterActive;
            }

            return result;
        }

        /// <summary>
        /// Same change as ChangePassword2 but for the user behind the token. It does not compare
        /// old and new first and does not reset the must-change flag.
        /// </summary>
        public override string ChangePassword(string token, string oldPassword, string newPassword)
        {
            CheckRights(token);

            using (new RequestScope(token))
            {
                return ChangePasswordImpl(oldPassword, newPassword, Convert.ToInt32(UserDictionary[token].Id, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Tries the registered static handlers first, then tests the route patterns top to bottom,
        /// and only the first match runs. When no route sets json, the base class handles the URL.
        /// </summary>
        public override string WebGet(string url)
        {
            string json;
            try
            {
                //static content requests
                if (Connection.Templates.HandlerList.Parse(url, out json))
                {
                    return json;
                }

                Dictionary<string, string> parameters;

                if (SecureHttpImpl.WebGetMatch(url, "/healthcheck", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(new Connection.PingResult() { Version = Version, Date = DateTime.Now });
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetCompanyList(parameters["token"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/serviceBus", out parameters))
                {
                    // The serviceBus route empties the company list when the user fails the
                    // license check for the first company.
                    var token = parameters["token"];
                    CheckRights(token);
                    var companies = GetCompanyList(token);
                    if (companies.Count > 0)
                    {
                        var comp = companies[0].Id;
                        if (!IsUserLicensed(comp, token))
                        {
                            companies.Clear();
                        }
                    }

                    // maybe companies contains two elements - but it is of not interest for ServiceBus atm
                    json = SecureHttpImpl.SerializeToJson(companies);
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/checkIfComapanyIsInactive", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(new ReplyYesOrNo(IsMyCenterDisabledInOurCompany(parameters["token"], parameters["companyId"])));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetEmployeeList(parameters["token"], parameters["companyId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetEmployee(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/reps", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetRepresentativeList(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/altreps", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetColleagueList(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/colleagueListWithUnemployedEmployees/{employeeId}/altreps", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetColleagueListWithUnemployedEmployeesParameter(parameters["token"], parameters["companyId"], parameters["employeeId"], true));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/superior", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetSuperior(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/subemployees", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetSubEmployeeList(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/com", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetCommunication(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }

                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/onlineabsencetypes", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetOnlineAbsenceTypeList(parameters["token"], parameters["companyId"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/dutytimes/{date}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetDutytimesTypeList(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["date"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/dutytimes/{date}/{interval}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetDutytimesTypeList(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["date"], parameters["interval"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/workingTimeAccountBalance/{date}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetworkingTimeAccountBalance(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["date"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/departments", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetDepartmentList(parameters["token"], parameters["companyId"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/department", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetDepartment(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/dept/{ownerId}/absentemployees/{date}/param/{param}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetAbsentEmployeeList(parameters["token"], parameters["companyId"], parameters["ownerId"], parameters["date"], parameters["param"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/dept/{ownerId}/superiorsAbsentEmployees/{date}/{date2}/param/{param}", out parameters))
                {
                    json = SecureHttpImpl.SerializeToJson(GetAbsentEmployeeListFromTo(parameters["token"], parameters["companyId"], parameters["ownerId"], parameters["date"], parameters["date2"], parameters["param"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/persdeptemail", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];

                    json = SecureHttpImpl.SerializeToJson(GetPersDeptEmail(token, companyId));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/attachments/{companyId}/{itemId}/{specificSubfolder}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];
                    string itemId = parameters["itemId"];
                    // Access to the request is checked before listing. The subfolder is joined to
                    // itemId so GetAttachmentList validates both segments.
                    ConnectionManager.ValidateUserAccessForAbsenceRequest(token, companyId, itemId, true);
                    json = SecureHttpImpl.SerializeToJson(GetAttachmentList(token, companyId, itemId + "\\" + parameters["specificSubfolder"]));
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/attachment/{companyId}/{itemId}/{specificSubfolder}/{fileName}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];
                    string itemId = parameters["itemId"];
                    ConnectionManager.ValidateUserAccessForAbsenceRequest(token, companyId, itemId, true);

                    var filePath = $"{itemId}\\{parameters["specificSubfolder"]}";
                    // The file contents are returned raw, not wrapped as JSON.
                    json = ReadAttachmentContents(token, companyId, filePath, parameters["fileName"]);
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/{companyId}/ics/{from}/{to}/{subject}/OutlookKalenderEntry.ics", out parameters))
                {
                    json = CreateIcsFile(parameters["from"], parameters["to"], parameters["subject"]);
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/attachment/{companyId}/{itemId}/{fileName}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];
                    string itemId = parameters["itemId"];
                    ConnectionManager.ValidateUserAccessForAbsenceRequest(token, companyId, itemId, true);
                    json = ReadAttachmentContents(token, companyId, itemId, parameters["fileName"]);
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/attachment/{companyId}/{employeeId}/{guid}/{antragId}/{fileName}?contents={contents}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];
                    string guid = parameters["guid"];
                    string antragId = parameters["antragId"];

                    // The employee id from the URL is passed to the access check, so an upload may
                    // target another employee's request.
                    string employeeId = parameters["employeeId"]; //- because e.g. it could belong to an superior
                    ConnectionManager.ValidateUserAccessForAbsenceRequest(token, companyId, guid, false, employeeId);

                    RegisterAttachment(token, companyId, guid, antragId, parameters["fileName"], parameters["contents"]);
                    json = SecureHttpImpl.SerializeToJson("ok");
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/dutytimes/{companyId}/put?contents={contents}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];
                    // The scope is opened here and opened again inside WriteDutyTimes by
                    // ValidateUserAccessForDayDutyTimes' callers; rights are checked in
                    // WriteDutyTimes itself.
                    using (new RequestScope(token, companyId))
                    {
                        json = SecureHttpImpl.SerializeToJson(WriteDutyTimes(token, companyId, parameters["contents"]));
                    }
                }
                else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId)/dutytimes/{dayInMonth}/put/contents={contents}", out parameters))
                {
                    string token = parameters["token"];
                    string companyId = parameters["companyId"];

                    using (new RequestScope(token, companyId))
                    {
                        json = SecureHttpImpl.SerializeToJson(WriteDutyTimes(token, companyId, parameters["contents"]));
                    }
                }

                // An empty or null result from a matched route also falls through to the base
                // handler.
                return !string.IsNullOrEmpty(json) ? json : base.WebGet(url);

            }
            catch (HttpException ex)
            {
                // HTTP errors are reported and rethrown unchanged so their status code reaches the
                // client.
                ErrorReport.HandleServerClientError<ConnectionManager>(ex, url);
                throw;
            }
            catch (TimeoutException)
            {
                // Timeouts are rethrown without being reported.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is reported and replaced by a status-500 HttpException
                // carrying only a fixed message.
                ErrorReport.HandleServerClientError<ConnectionManager>(ex, url);
                throw new HttpException((int)System.Net.HttpStatusCode.InternalServerError, "fehlzeiten");
            }
        }
    }
}
