// Stand-in for the suite's absence-times manager, user part: employees of a user, user rights and passwords in LXG_USER.
using System.Collections.Generic;
using System.Linq;
using Valvavel.Core.Persistence.Runtime;

namespace Tallatix.BusinessComponents.AbsentTimes.Objects
{
    public class EmployeeShortInfo
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public partial interface IAbsentTimesManager
    {
        IEnumerable<EmployeeShortInfo> GetEmployeeShortInfoList(int userId);
        int GetUserRight(int userId, int rightId);
        int UserNameToUserId(string userName);
        bool CheckPassword(int userId, string password);
        bool ChangeUserAccess(int userId, string newPassword);
        bool ChangeUserPassword(int userId, string newPassword);
        void ResetPasswordMustBeChanged(int userId);
    }

    public partial class AbsentTimesManager
    {
        /// <summary>userId 0: all employees of the company; else the employees linked to that user.</summary>
        public IEnumerable<EmployeeShortInfo> GetEmployeeShortInfoList(int userId) => StandIn.Db.Query<EmployeeShortInfo>("Company",
            "SELECT ID, NUMBER, FIRST_NAME, LAST_NAME FROM EMPLOYEE WHERE @p0 = 0 OR USER_ID = @p0 ORDER BY ID", userId);

        public int GetUserRight(int userId, int rightId) => StandIn.UserAdministration.GetUserRight(userId, rightId);

        public int UserNameToUserId(string userName) => System.Convert.ToInt32(StandIn.Db.Scalar("Global",
            "SELECT USER_ID FROM LXG_USER WHERE USER_NAME = @p0 AND USER_ID <> 0", userName) ?? throw new KeyNotFoundException("unknown user " + userName));

        public bool CheckPassword(int userId, string password) => PasswordCrypter.HashUserPassword(password) == (string)StandIn.Db.Scalar("Global",
            "SELECT PASSWORD FROM LXG_USER WHERE USER_ID = @p0 AND USER_ID <> 0", userId);

        /// <summary>The suite's database access of the user follows the password; the stand-in's SQLite files have none, so it only checks the user exists.</summary>
        public bool ChangeUserAccess(int userId, string newPassword) => StandIn.Db.Scalar("Global", "SELECT USER_ID FROM LXG_USER WHERE USER_ID = @p0", userId) != null;

        public bool ChangeUserPassword(int userId, string newPassword) => StandIn.Db.Execute("Global",
            "UPDATE LXG_USER SET PASSWORD = @p1 WHERE USER_ID = @p0 AND USER_ID <> 0", userId, PasswordCrypter.HashUserPassword(newPassword)) == 1;

        public void ResetPasswordMustBeChanged(int userId) => StandIn.Db.Execute("Global", "UPDATE LXG_USER SET HTR = 1 WHERE USER_ID = @p0", userId);
    }
}

namespace StandIn
{
    /// <summary>User rights of the suite's user administration (USER_RIGHT), asked by the absence and travel managers.</summary>
    public static class UserAdministration
    {
        /// <summary>The right's value in the user administration, 0 when the user lacks it.</summary>
        public static int GetUserRight(int userId, int rightId) => System.Convert.ToInt32(Db.Scalar("Global",
            "SELECT VALUE FROM USER_RIGHT WHERE USER_ID = @p0 AND RIGHT_ID = @p1", userId, rightId) ?? 0);
    }
}
