// Stand-in for the suite's company administration: companies in the global database and the companies a user may access.
using System;
using System.Collections.Generic;
using System.Linq;
using Tallatix.BusinessComponents.Core.Objects;

namespace Tallatix.BusinessComponents.Administration.Objects
{
    [Flags]
    public enum CompanyShortInfoFilter { COMPANY_DB_NAME_NEEDED = 1, COMPANY_ACTIVE = 16 }

    public class CompanyShortInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public interface IAddress
    {
        string Street { get; }
        string StreetNumber { get; }
        string PostalCode { get; }
        string City { get; }
    }

    public interface ICompany
    {
        string Name { get; }
        IAddress Address { get; }
    }

    public interface ICompanyManager : IDisposable
    {
        ICompany ActiveCompany { get; }
        void ActiveCompanyChanged(string companyId);
        IEnumerable<CompanyShortInfo> GetCompanyShortInfoList(CompanyShortInfoFilter filter);
    }

    public class Company : ICompany, IAddress
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public IAddress Address => this;
    }

    public class CompanyManager : ICompanyManager
    {
        private static string _activeCompanyId;

        public ICompany ActiveCompany => StandIn.Db.Query<Company>("Global", "SELECT * FROM COMPANY WHERE ID = @p0", _activeCompanyId).FirstOrDefault();

        public void ActiveCompanyChanged(string companyId) => _activeCompanyId = companyId;

        /// <summary>The companies the session's user has rights for (USER_COMPANY); COMPANY_ACTIVE keeps only active ones.</summary>
        public IEnumerable<CompanyShortInfo> GetCompanyShortInfoList(CompanyShortInfoFilter filter) => StandIn.Db.Query<CompanyShortInfo>("Global",
            "SELECT c.ID, c.NAME FROM COMPANY c JOIN USER_COMPANY u ON u.COMPANY_ID = c.ID WHERE u.USER_ID = @p0 AND (@p1 = 0 OR c.ACTIVE = 1) ORDER BY c.ID",
            SessionInstance.Instance.User.Id, (filter & CompanyShortInfoFilter.COMPANY_ACTIVE) != 0);

        /// <summary>The manager stays usable after Dispose, as the service reuses it after every request.</summary>
        public void Dispose()
        {
        }
    }
}

namespace Tallatix.BusinessComponents.Administration.Objects.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Tallatix.BusinessComponents.Administration.Objects.Interfaces.v3
{
    internal static class NamespaceMarker { }
}
