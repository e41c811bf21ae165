// Stands in for the suite's company options entity manager: the one row of COMPANY_OPTION in the company database.
using System.Linq;
using StandIn;

namespace Lannetra.AbsentTimes.Internal.Generated
{
    public interface IUkfirmenoptionenEntityManager
    {
        bool MyCenterGrupMembersOnlyVisabilityLimit { get; }
        bool MyCenterActive { get; }
        bool IsPausenAutomaticMode { get; }
    }

    public class UkfirmenoptionenEntityManager : IUkfirmenoptionenEntityManager
    {
        public bool MyCenterGrupMembersOnlyVisabilityLimit => Options().MyCenterGrupMembersOnlyVisabilityLimit;

        public bool MyCenterActive => Options().MyCenterActive;

        public bool IsPausenAutomaticMode => Options().IsPausenAutomaticMode;

        private static Row Options() => Db.Query<Row>("Company", "SELECT * FROM COMPANY_OPTION").SingleOrDefault() ?? new Row();

        private class Row
        {
            public bool MyCenterGrupMembersOnlyVisabilityLimit { get; set; }
            public bool MyCenterActive { get; set; }
            public bool IsPausenAutomaticMode { get; set; }
        }
    }
}

namespace Lannetra.AbsentTimes.Bo.Objects.v3
{
    /// <summary>Stands in for the suite's namespace Lannetra.AbsentTimes.Bo.Objects.v3 (imported by the sources, no type used from it).</summary>
    internal static class NamespaceMarker { }
}
