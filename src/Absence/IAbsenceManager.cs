/*
 * Defines the WCF service contract for the absence side of the intranet service. Because it
 * inherits IConnectionManager, one endpoint serves both the logon and session calls and the
 * absence queries. Nearly every operation takes the session token first, then the company id, and
 * returns lists or single records for companies, employees, superiors, subordinates,
 * representatives, colleagues, absence types and departments.
 */
using Lannetra.Service.Intranet.Connection;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lannetra.Service.Intranet.Absence
{
    [ServiceContract]
    public interface IAbsenceManager : IConnectionManager
    {
        #region List
        [OperationContract]
        IList<CompanyBase> GetCompanyList(string token);

        [OperationContract]
        IList<AbsenceEmployeeBase> GetEmployeeList(string token, string companyId);

        [OperationContract]
        AbsenceEmployeeBase GetEmployee(string token, string companyId, string employeeId);

        [OperationContract]
        AbsenceEmployeeBase GetSuperior(string token, string companyId, string employeeId);

        [OperationContract]
        IList<AbsenceEmployeeBase> GetSubEmployeeList(string token, string companyId, string superiorId);

        [OperationContract]
        IList<AbsenceEmployeeBase> GetRepresentativeList(string token, string companyId, string employeeId);

        [OperationContract]
        IList<AbsenceEmployeeBase> GetColleagueList(string token, string companyId, string employeeId);

        [OperationContract]
        IList<AbsenceTypeBase> GetOnlineAbsenceTypeList(string token, string companyId);

        [OperationContract]
        IList<DepartmentBase> GetDepartmentList(string token, string companyId);
        #endregion

        /// <summary>
        /// Änderung des Abwesenheitsstatus eines Antrages.
        /// </summary>
        /// <param name="companyId">Id der Firma, in der der Antrag geändert wird.</param>
        /// <param name="employeeId">Id des Mitarbeiters, für den der Antrag geändert wird.</param>
        /// <param name="itemId">Guid des zu ändernden Antrages.</param>
        /// <param name="status">Neuer Status des Antrages: "Offen", "Beantragt", "Entscheidung fehlt", "abgelehnt", "genehmigt"</param>
        /// <param name="comment">Kommentar zur Statusänderung.</param>
        [OperationContract]
        void UpdateAbsenceApplicationStatus(string companyId, string employeeId, string itemId, string status, string comment);

        [OperationContract]
        string GetPersDeptEmail(string token, string companyId);

        /// <summary>
        /// This method and the next carry no OperationContract attribute, so WCF does not expose
        /// them as service operations; they are reachable only through implementations of the
        /// interface, and their date values are passed as strings.
        /// </summary>
        IList<AbsentEmployee> GetAbsentEmployeeList(string token, string companyId, string ownerId, string dateValue, string parameter);
        IEnumerable<AbsentEmployee> GetAbsentEmployeeListFromTo(string token, string companyId, string ownerId, string from, string endDate, string parameter);
    }
}
