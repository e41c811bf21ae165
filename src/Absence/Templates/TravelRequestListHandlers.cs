/*
 * Serves travel-request JSON through the URI handler list. Register adds four URI patterns, and
 * each callback builds a token, company and employee triple from the match, runs
 * ConnectionManager.CheckRights and then works inside a RequestScope for that token and company.
 * Reads go through TravelExpensesManager, are turned into InboxItemV2Travel entries by
 * CreateDataContractObjectsFromRequests and come back serialized as JSON. Writes create or update
 * requests and answer with the serialized string "ok". The two manager properties cache their
 * instances in static fields, so every later request shares the first instance obtained from
 * SessionInstance.
 */
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.Templates;
using Lannetra.Service.Intranet.Travel;
using Lannetra.Service.Intranet.SecureHttp;
using Lannetra.TravelExpenses.Constants;
using Lannetra.TravelExpenses.Interfaces;
using Tallatix.BusinessComponents.Core.Objects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace Lannetra.Service.Intranet.Absence.Templates
{
    internal static class TravelRequestListHandlers
    {
        #region getter für TravelManager

        private static ITravelExpensesManager _travelExpensesManager;
        /// <summary>
        /// Fetched from SessionInstance on first use and then kept in the static field, so all
        /// handlers in this class share one instance from then on.
        /// </summary>
        private static ITravelExpensesManager TravelExpensesManager
        {
            get
            {
                if (_travelExpensesManager == null)
                    _travelExpensesManager = SessionInstance.Instance.GetManager<ITravelExpensesManager>();
                return _travelExpensesManager;
            }
        }

        private static ITravelDocumentManager _travelDocumentManager;
        /// <summary>
        /// Uses the same lazy caching as TravelExpensesManager and serves only to look up the
        /// document names for each travel id.
        /// </summary>
        private static ITravelDocumentManager TravelDocumentManager
        {
            get
            {
                if (_travelDocumentManager == null)
                    _travelDocumentManager = SessionInstance.Instance.GetManager<ITravelDocumentManager>();
                return _travelDocumentManager;
            }
        }
        #endregion


        /// <summary>
        /// Adds the routes to HandlerList.Handlers, placing the generic travelrequests pattern
        /// after the three more specific write and update patterns.
        /// </summary>
        internal static void Register()
        {
            HandlerList.Handlers.Add(new UriMatcher("/{token}/{company}/{employee}/travelrequests/write?", WriteTripRequest));
            HandlerList.Handlers.Add(new UriMatcher("/{token}/{company}/{employee}/travelrequests/updateState?", WriteStateTripRequest));
            HandlerList.Handlers.Add(new UriMatcher("/{token}/{company}/{employee}/travelrequests/updateSuperior?", WriteSuperiorTripRequest));
            HandlerList.Handlers.Add(new UriMatcher("/{token}/{company}/{employee}/travelrequests?", TravelRequests));
        }

        /// <summary>
        /// Chooses the list mode from the asSuperior query value: any non-empty value, including
        /// "false", goes to GetRequests, while a missing or empty value returns only the single
        /// request named by the guid value.
        /// </summary>
        private static string TravelRequests(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            string result;
            if (!string.IsNullOrEmpty(boundVariables["asSuperior"]))
            {
                result = GetRequests(match,boundVariables);
            }
            else
            {
                result = RequestsJustOne(match, boundVariables);
            }
            return result;
        }

        private static string GetRequests(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            List<InboxItemV2Travel> requestList = new List<InboxItemV2Travel>();
            // bool.Parse accepts only true or false, ignoring case and surrounding spaces, so a
            // value such as "1" throws FormatException before any data is read.
            var asSuperior = bool.Parse(boundVariables["asSuperior"]);
            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                // The same asSuperior flag goes both to the manager query and to
                // CreateDataContractObjectsFromRequests, where it selects the item kind
                // "travelRequestSuperior" or "travelRequestOwn".
                IList<ITravelRequestInfo> requests = TravelExpensesManager.GetTravelRequestsByEmployee(tokenCompanyEmployee.usersEmployeeId, asSuperior);
                CreateDataContractObjectsFromRequests(asSuperior, requestList, requests);
                return requestList.SerializeToJson();
            }
        }

        private static string RequestsJustOne(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            List<InboxItemV2Travel> requestList = new List<InboxItemV2Travel>();
            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                IList<ITravelRequestInfo> list = new List<ITravelRequestInfo>();
                // When this lookup returns null, the handler returns the serialized empty list
                // rather than an error.
                ITravelRequestInfo request = TravelExpensesManager.GetTravelRequestInfoByGuid(boundVariables["guid"]);
                if (request == null)
                {
                    return requestList.SerializeToJson();
                }
                list.Add(request);
                // The single request is always given the superior item kind, whoever asked for it.
                CreateDataContractObjectsFromRequests(true, requestList, list);
                return requestList.SerializeToJson();
            }
        }

        /// <summary>
        /// Reads a JSON string as a data contract of type T by first encoding it into a memory
        /// stream, because DataContractJsonSerializer reads from streams. Here it turns the
        /// serialized detail line back into a RequestListItem.
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }


        /// <summary>
        /// Converts each travel request into an InboxItemV2Travel and appends it to requestList in
        /// the order the requests arrive; an empty requests list leaves requestList unchanged.
        /// </summary>
        private static void CreateDataContractObjectsFromRequests(bool asSuperior, List<InboxItemV2Travel> requestList, IList<ITravelRequestInfo> requests)
        {
            foreach (var travelRequest in requests)
            {
                // A missing request state counts as 0, which RequestStatusAsText renders as "ohne
                // Antrag".
                int status = (travelRequest.RequestState ?? 0);
                // Names are formatted as "Last, First". When the superior has no last name,
                // superiorName is the empty string, and missing created or modified dates become
                // DateTime.MinValue.
                var travelRequestDetailLine = new TravelRequestDetailLine()
                {
                    absenceType = travelRequest.TravelNumber,
                    employeeName = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", travelRequest.LastName, travelRequest.FirstName),
                    superiorName = String.IsNullOrEmpty(travelRequest.SuperiorLastName) ? "" :
                        string.Format(CultureInfo.CurrentCulture, "{0}, {1}", travelRequest.SuperiorLastName, travelRequest.SuperiorFirstName),
                    begin = travelRequest.TravelStartDate,
                    end = travelRequest.TravelEndDate,
                    status = RequestStatusAsText(status),
                    travelNumber = travelRequest.TravelNumber,
                    type = Trip.GetTravelType(travelRequest.Type),
                    departureLocation = travelRequest.DepartureLocation,
                    crossingLocation = travelRequest.CrossingLocation,
                    targetLocation = travelRequest.TargetLocation,
                    purpose = travelRequest.Purpose,
                    travelGross = travelRequest.TravelGross,
                    written = travelRequest.CreatedDate ?? DateTime.MinValue,
                    changed = travelRequest.ModifiedDate ?? DateTime.MinValue,
                    documentNames = TravelDocumentManager.GetDocumentNamesByTravelId((int)travelRequest.TravelId),
                    travelId = (int)travelRequest.TravelId
                };
                // The detail line is serialized and then read back as a RequestListItem, so the
                // list item receives every field whose data member name matches; the two objects
                // remain separate.
                string json = travelRequestDetailLine.SerializeToJson();
                // The header entry takes the request guid, the written and changed times, the item
                // kind chosen by asSuperior, the request type, and the superior and employee ids
                // as strings.
                var request = new InboxItemV1
                (travelRequest.Guid
                , travelRequestDetailLine.written ?? DateTime.MinValue
                , travelRequestDetailLine.changed ?? DateTime.MinValue
                , "obsolete1"
                , (asSuperior ? "travelRequestSuperior" : "travelRequestOwn")
                , travelRequest.RequestType
                , "1"
                , travelRequest.SuperiorId.ToString()
                , travelRequest.EmployeeId.ToString()
                ,"");
                request.Modification = travelRequestDetailLine.changed;
                var requestItem = Deserialize<RequestListItem>(json);
                var boardListItem = new InboxItemV2Travel(request, requestItem, travelRequestDetailLine);
                requestList.Add(boardListItem);
            }
        }

        /// <summary>
        /// Any value outside 0 to 3, such as 7 or -1, falls to the default text "anders".
        /// WorkedTimeRequestHandlers keeps the same mapping.
        /// </summary>
        public static string RequestStatusAsText(int statusId)
        {
            string result;
            switch (statusId)
            {
                case 0:
                    result = "ohne Antrag";
                    break;
                case 1:
                    result = "beantragt";
                    break;
                case 2:
                    result = "genehmigt";
                    break;
                case 3:
                    result = "abgelehnt";
                    break;
                default:
                    result = "anders";
                    break;
            }
            return result;
        }


        /// <summary>
        /// Submits a trip for approval. If a request already exists for the trip, it is only set
        /// back to state 1 ("beantragt" in RequestStatusAsText) and the given superiorId is
        /// ignored; otherwise a new request is created.
        /// </summary>
        private static string WriteTripRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            int employeeId = tokenCompanyEmployee.usersEmployeeId;
            // Both ids are parsed with the invariant culture, before the request scope is opened.
            // A missing value throws ArgumentNullException and a non-numeric one throws
            // FormatException.
            int tripId = int.Parse(boundVariables["tripId"], CultureInfo.InvariantCulture);
            int superiorId = int.Parse(boundVariables["superiorId"], CultureInfo.InvariantCulture);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                var foundRequest = TravelExpensesManager.GetTravelRequestInfoByTravelId(tripId);
                if (foundRequest != null)
                {
                    // The modifying user is recorded by the name stored in
                    // ConnectionManager.UserDictionary for the token.
                    TravelExpensesManager.UpdateTripRequestChangeStatus(foundRequest.Guid, 1, ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name);
                    return "ok".SerializeToJson();
                }

                using (var newRequest = TravelExpensesManager.CreateRequest())
                {
                    newRequest.EmployeeId = employeeId;
                    newRequest.TravelId = tripId;
                    newRequest.RequestTypeId = 1;
                    newRequest.RequestState = 1;
                    // A superiorId of 0 or less makes the employee their own superior: with
                    // superiorId=0 and employee 42, SuperiorId becomes 42.
                    newRequest.SuperiorId = (superiorId > 0 ? superiorId : employeeId);
                    // Format "N" gives 32 hex digits without hyphens.
                    newRequest.Guid = Guid.NewGuid().ToString("N");
                    // Created and modified share one timestamp and one user name, so a fresh
                    // request shows no later change.
                    newRequest.CreatedDate = newRequest.ModifiedDate = DateTime.Now;
                    newRequest.CreatedBy = newRequest.ModifiedBy = ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name;
                    newRequest.Save();
                }

                return "ok".SerializeToJson();
            }
        }

        /// <summary>
        /// Sets the state of the request named by the guid query value to the parsed requestState
        /// and records the calling user's name as the modifier.
        /// </summary>
        private static string WriteStateTripRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                TravelExpensesManager.UpdateTripRequestChangeStatus(boundVariables["guid"], int.Parse(boundVariables["requestState"], CultureInfo.InvariantCulture), ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name);
                return "ok".SerializeToJson();
            }
        }

        /// <summary>
        /// Reassigns the request named by guid to the parsed superiorId and records the caller as
        /// the modifier. Unlike WriteTripRequest, a value of 0 is passed on as it is.
        /// </summary>
        private static string WriteSuperiorTripRequest(UriTemplateMatch match, NameValueCollection boundVariables)
        {
            var tokenCompanyEmployee = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tokenCompanyEmployee.token, tokenCompanyEmployee.company, tokenCompanyEmployee.usersEmployee);

            using (new RequestScope(tokenCompanyEmployee.token, tokenCompanyEmployee.company))
            {
                TravelExpensesManager.UpdateTripRequestSuperior(boundVariables["guid"], int.Parse(boundVariables["superiorId"], CultureInfo.InvariantCulture), ConnectionManager.UserDictionary[tokenCompanyEmployee.token].Name);
                return "ok".SerializeToJson();
            }
        }
 
    }
}
