/*
 * Handles time-range approval requests stored as ISollzeitAntrag entities through the same URI
 * handler list. Register adds routes to create a request, change its state or its superior, and
 * list requests. Each handler resolves the token, company and employee from the match, checks
 * rights, and works inside a RequestScope with an ISollzeitAntragEntityManager fetched from
 * SessionInstance on every call. Writes stamp GeaendertAm and UserGeaendert from the current time
 * and the user name held for the token, then answer with a serialized "ok". The list handler turns
 * each query entity into an InboxItemV2 through FillV2.
 */
using Lannetra.AbsentTimes.Internal.Generated;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using Lannetra.AbsentTimes.Bo.Objects.v3;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.Templates;
using Lannetra.Service.Intranet.SecureHttp;
using Tallatix.BusinessComponents.Core.Objects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace Lannetra.Service.Intranet.Absence.Templates
{
    internal class WorkedTimeRequestHandlers
    {
        /// <summary>
        /// The private constructor prevents instances; all members are static.
        /// </summary>
        private WorkedTimeRequestHandlers()
        { }

        internal static void Register()
        {
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/dutyTimes_request_create?", CreateDutyTimeRequest));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/dutyTimes_request_changeState?", ChangeStateOfDutyTimeRequest));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/dutyTimes_request_setSuperior?", ChangeSuperiorOfDutyTimeRequest));
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/GetSollzeitAntragQueryEntities?", GetSollzeitAntragQueryEntities));
        }

        /// <summary>
        /// Creates a new request for the calling employee from the von and bis query values, parsed
        /// as invariant-culture dates, in status 1, which RequestStatusAsText shows as "beantragt".
        /// </summary>
        private static string CreateDutyTimeRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                var manager = SessionInstance.Instance.GetManager<ISollzeitAntragEntityManager>();
                using (ISollzeitAntrag newRequest = manager.CreateSollzeitAntrag())
                {
                    newRequest.Von = DateTime.Parse(boundVariables["von"], CultureInfo.InvariantCulture);
                    newRequest.Bis = DateTime.Parse(boundVariables["bis"], CultureInfo.InvariantCulture);
                    newRequest.MitarbeiterId = tokenCompanyEmployee.usersEmployeeId;
                    var superior = int.Parse(boundVariables["superior"], CultureInfo.InvariantCulture);
                    // A superior of 0 or less falls back to the employee: superior=-1 for employee
                    // 17 stores VorgesetzterId 17.
                    newRequest.VorgesetzterId = (superior > 0 ? superior : tokenCompanyEmployee.usersEmployeeId);
                    newRequest.StatusId = 1;
                    newRequest.Guid = Guid.NewGuid().ToString("N");
                    // ErstelltAm and GeaendertAm come from two separate DateTime.Now reads, so
                    // they may differ slightly.
                    newRequest.ErstelltAm = DateTime.Now;
                    newRequest.GeaendertAm = DateTime.Now;
                    newRequest.UserErstellt = newRequest.UserGeaendert = ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name;
                    newRequest.Save();
                }
                return "ok".SerializeToJson();
            }
        }

        /// <summary>
        /// Either the request's employee or its current superior may hand the request to another
        /// superior. Anyone else gets an ArgumentException, and nothing is saved.
        /// </summary>
        private static string ChangeSuperiorOfDutyTimeRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                var manager = SessionInstance.Instance.GetManager<ISollzeitAntragEntityManager>();
                var guid = boundVariables["guid"];
                // Parsed with the current culture, unlike the invariant parse in
                // CreateDutyTimeRequest.
                var superiorId = int.Parse(boundVariables["superior"]);
                using (var readRequest = manager.LoadItemByGuid(guid))
                {
                    if (readRequest.MitarbeiterId != tokenCompanyEmployee.usersEmployeeId && readRequest.VorgesetzterId != tokenCompanyEmployee.usersEmployeeId)
                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "User with token {0} may not change superior of request with id {1}", tokenCompanyEmployee.token, guid));

                    // Saving only on a real change leaves GeaendertAm and UserGeaendert untouched
                    // when the same superior is sent again.
                    if (readRequest.VorgesetzterId != superiorId)
                    {
                        readRequest.VorgesetzterId = superiorId;
                        readRequest.GeaendertAm = DateTime.Now;
                        readRequest.UserGeaendert = ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name;
                        readRequest.Save();
                    }
                }
                return "ok".SerializeToJson();
            }
        }

        /// <summary>
        /// Only the request's current superior may change its state; the request's own employee is
        /// refused with an ArgumentException.
        /// </summary>
        private static string ChangeStateOfDutyTimeRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                var manager = SessionInstance.Instance.GetManager<ISollzeitAntragEntityManager>();
                var guid = boundVariables["guid"];
                var newState = int.Parse(boundVariables["newState"]);
                using (var readRequest = manager.LoadItemByGuid(guid))
                {
                    if (readRequest.VorgesetzterId != tokenCompanyEmployee.usersEmployeeId)
                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "User with token {0} may not change state of request with id {1}", tokenCompanyEmployee.token, guid));

                    // Follows the same no-op rule as the superior change: sending the current
                    // state, for example 2 on a request already at 2, writes nothing.
                    if (readRequest.StatusId != newState)
                    {
                        readRequest.GeaendertAm = DateTime.Now;
                        readRequest.UserGeaendert = ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name;
                        readRequest.StatusId = newState;
                        readRequest.Save();
                    }
                }
                return "ok".SerializeToJson();
            }
        }

        /// <summary>
        /// Lists the caller's requests as InboxItemV2 JSON. The query flag is inverted, so
        /// asEmployee=true passes asSuperior false and yields items of kind "workedTimeRequestOwn".
        /// </summary>
        private static string GetSollzeitAntragQueryEntities(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                // bool.Parse throws ArgumentNullException when asEmployee is absent and
                // FormatException for anything other than true or false.
                var asSuperior = !bool.Parse(boundVariables["asEmployee"]);
                var manager = SessionInstance.Instance.GetManager<ISollzeitAntragEntityManager>();

                var requests = manager.ReadSollzeitAntragQueryEnties(tokenCompanyEmployee.usersEmployeeId, asSuperior);

                var requestList = new List<InboxItemV2>();

                foreach (var request in requests)
                {
                    requestList.Add(FillV2(request, asSuperior));
                }
                return requestList.SerializeToJson();
            }
        }

        /// <summary>
        /// Uses the same mapping as TravelRequestListHandlers.RequestStatusAsText: 0 to 3 get their
        /// own texts, and every other value gives "anders".
        /// </summary>
        public static string RequestStatusAsText(int statusId)
        {
            switch (statusId)
            {
                case 0:
                    return "ohne Antrag";
                case 1:
                    return "beantragt";
                case 2:
                    return "genehmigt";
                case 3:
                    return "abgelehnt";
                default:
                    return "anders";
            }
        }

        /// <summary>
        /// Builds the list item and its header from one query entity. Von, Bis, ErstelltAm and
        /// GeaendertAm are read with .Value, so a null in any of them throws
        /// InvalidOperationException. A null StatusId counts as 0, "ohne Antrag", and a missing
        /// superior last name gives an empty superiorName.
        /// </summary>
        private static InboxItemV2 FillV2(SollzeitAntragQueryEntity request, bool asSuperior) {
            var aspect = new RequestListItem {
                employeeName = String.Format(CultureInfo.CurrentCulture, "{0}, {1}", request.Name, request.Vorname),
                superiorName = String.IsNullOrEmpty(request.NameVorgesetzter) ? "" :
                    String.Format(CultureInfo.CurrentCulture, "{0}, {1}", request.NameVorgesetzter, request.VornameVorgesetzter),
                Specifier = "AZ-Antrag",
                begin = request.Von.Value,
                end = request.Bis.Value,
                Area= "areaObsolete",
                status = RequestStatusAsText(request.StatusId ?? 0),
                Guid = request.Guid,
                written = request.ErstelltAm.Value,
                changed = request.GeaendertAm.Value,
            };
            // The header carries the guid and both timestamps from the list item, the item kind
            // chosen by asSuperior, and the superior and employee ids as strings.
            return new InboxItemV2(
                new InboxItemV1(
                    aspect.Guid, aspect.written, aspect.changed, "obsolete1", asSuperior? "workedTimeRequestSuperior" : "workedTimeRequestOwn", "AZ-Antrag", "",
                    request.VorgesetzterId.ToString(), request.MitarbeiterId.ToString(), ""),
                aspect
                );
        }

    }
}
