/*
 * WCF service contract for logon and session handling, which IAbsenceManager extends. LogOn
 * returns a User, and the operations that follow identify the session by a token string. Session
 * values are stored and read by name. Further operations return company data and directory
 * contents, expose a Version, and create, read or use internet relay credentials.
 */
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Lannetra.Service.Intranet.Connection
{
    [ServiceContract]
    public interface IConnectionManager
    {
        [OperationContract]
        User LogOn(string user, string password);

        [OperationContract]
        User LogOnWithSecureHttpOption(string user, string password);


        [OperationContract]
        void StayAwake(string token);

        [OperationContract]
        void LogOff(string token);

        [OperationContract]
        string ChangePassword(string token, string oldPassword, string newPassword);



        #region Session Values
        [OperationContract]
        void SetSessionValue(string token, string name, string value);

        [OperationContract]
        string GetSessionValue(string token, string name);
        #endregion

        #region Data
        [OperationContract]
        CompanyBase GetCompany(string token, string companyId);

        [OperationContract]
        CompanyAddress GetCompanyAddress(string token, string companyId);

        #region File
        [OperationContract]
        IList<FileInfo> GetDirectoryContents(string token, string companyId, string employeeId, string path);
        #endregion
        #endregion

        /// <summary>
        /// Carries no OperationContract attribute, so WCF does not expose it as an operation.
        /// </summary>
        [DataMember]
        decimal Version { get; }


        [OperationContract]
        void CloseForBackup();


        [OperationContract]
        string StartOnboarding(string token, InternetRelayCredentials internetRelayCredentials);

        [OperationContract]
        InternetRelayCredentials CreateInternetRelayCredentials(string token);

        [OperationContract]
        InternetRelayCredentials GetInternetRelayCredentials(string token);

        /// <summary>
        /// Takes the credentials themselves rather than a token.
        /// </summary>
        [OperationContract]
        void DeleteSubscriptionFromAzureServiceBus(InternetRelayCredentials internetRelayCredentials);
    }
}
