// Stands in for the suite's employee licence manager (licence checks stay in force: never licenced).
namespace Lannetra.AbsentTimes.Internal.Generated.Lx
{
    public interface ILexglobalmalizenzEntityManager
    {
        bool IsEmployeeLicenced(int companyId, int employeeId, string what);
    }

    public class LexglobalmalizenzEntityManager : ILexglobalmalizenzEntityManager
    {
        public bool IsEmployeeLicenced(int companyId, int employeeId, string what) => false;
    }
}
