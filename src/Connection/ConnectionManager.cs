/*
 * Manages logged-in user sessions for an HTTP service and routes its GET requests. A successful
 * logon creates a GUID token in the shared UserDictionary, and CheckToken then validates that
 * token on later calls and refreshes its activity time. CheckRights and the CheckEmployeeId
 * helpers restrict each request to the companies and employees recorded for the session. WebGet
 * first tries the login routes, then matches the URL against a fixed list of patterns. It forwards
 * each match to repository, licence or database calls and serializes the result to JSON. Derived
 * classes must supply Version and override the virtual company and password members, which throw
 * here.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Lannetra.AbsentTimes.Bo.Objects.v3;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using Lannetra.Service.Intranet.Connection.Encryption;
using Lannetra.Service.Intranet.Connection.Templates;
using Lannetra.Service.Intranet.SecureHttp;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Tallatix.BusinessComponents.Administration.Objects;
using Tallatix.BusinessComponents.Administration.Objects.Interfaces.v3;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.BusinessComponents.Core.Objects.Interfaces.v3;
using System.Data;

#endregion

namespace Lannetra.Service.Intranet.Connection
{
  public abstract class ConnectionManager : IConnectionManager, IRestService
  {
    #region constructor
    /// <summary>
    /// Inactivity limit in hours used by CheckToken. It stays at 1 unless the static constructor
    /// parses a value from the configuration.
    /// </summary>
    internal static double _inactivityTimeoutExpiration = 1;


    /// <summary>
    /// Shared by all instances and keyed by session token. It is static but is assigned in the
    /// instance constructor, so constructing another manager replaces it and drops every existing
    /// session.
    /// </summary>
    public static ConcurrentDictionary<string, UserInfo> UserDictionary { get; private set; }

    /// <summary>
    /// Runs once before first use of the type. A missing or unparsable setting is logged as an
    /// error and the default of 1 hour is kept.
    /// </summary>
    static ConnectionManager()
    {
      // Hole Timeoutwert aus der Konfigurationsdatei (optional)
      double timeout;
      // Only digits and a decimal point are accepted, parsed in invariant culture. For example
      // "0.5" gives a 30-minute limit, while a sign, a comma or a missing key fails the parse.
      if (!Double.TryParse(ConfigurationManager.AppSettings["inactivityTimoutExpiration"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out timeout))
      {
        Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, "inactivityTimoeutExpiration parse failure");
      }
      else
      {
        _inactivityTimeoutExpiration = timeout;
      }
    }

    /// <summary>
    /// Creates fresh, empty session and session-value stores. Any tokens issued before this call
    /// are no longer known afterwards.
    /// </summary>
    protected ConnectionManager()
    {
      UserDictionary = new ConcurrentDictionary<string, UserInfo>();
      _sessionValueDictionary = new ConcurrentDictionary<string, Dictionary<string, string>>();
      TiereBeispielHandler.Register();
    }
    #endregion

    #region rights
    /// <summary>
    /// Validates the token and refreshes its activity time, then applies the optional company and
    /// employee checks. It returns normally on success and throws on any failure. An empty token
    /// throws ArgumentNullException, and an unknown or expired token throws through CheckToken.
    /// </summary>
    public static void CheckRights(string token, string companyId = null, string employeeId = null)
    {
      if (string.IsNullOrEmpty(token))
      {
        throw new ArgumentNullException("token");
      }
      CheckToken(token);

      // The company check runs only when a companyId is given. An empty companyId skips it
      // entirely.
      if (!string.IsNullOrEmpty(companyId) && !UserDictionary[token].LegalCompanyDictionary.ContainsKey(companyId))
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access company with id {1}", token, companyId));
      }

      // An employee id of "0" is treated as no specific employee and is not checked. Any other id
      // must appear in the legal employees of the given company.
      if (!string.IsNullOrEmpty(employeeId) && !employeeId.Equals("0") && !CheckEmployeeId(token, companyId, employeeId))
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access employee with id {1}", token, employeeId));
      }
    }

    /// <summary>
    /// Performs no token or timeout check of its own and indexes the dictionaries directly. Callers
    /// therefore run CheckRights or CheckToken first so that the token and company entries exist.
    /// </summary>
    public static bool CheckEmployeeId(string token, string companyId, string employeeId)
    {
      return UserDictionary[token].LegalCompanyDictionary[companyId].LegalEmployeeDictionary.ContainsKey(employeeId);
    }

    /// <summary>
    /// Takes the first key of the company's legal employees. This depends on CheckUserIsAllowed
    /// having admitted only sessions with exactly one employee in exactly one company.
    /// </summary>
    public static int GetEmployeeIdOfCurrentUser(string token, string companyId)
    {
      return Int32.Parse(UserDictionary[token].LegalCompanyDictionary[companyId].LegalEmployeeDictionary.First().Key);
    }
    #endregion

    #region middleware
    /// <summary>
    ///   http://localhost:9000/login/{user}?password={password}
    /// </summary>
    /// <param name="url">The URL. Example: /login/test@test.test?password=gaga</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    private string WebGetLogin(string url, out Dictionary<string, string> parameters)
    {

      System.Console.WriteLine(url?.Split('?')[0]);
      string result = null;

      // Handles the two login routes and returns null for any other URL, which tells WebGet to try
      // its remaining patterns. Both routes share the same steps and differ only in whether the
      // issued token gets the secure prefix.
      if (SecureHttpImpl.WebGetMatch(url, "/login/{user}?password={password}", out parameters))
      {
        User user = LogOn(parameters["user"], parameters["password"]);
        string token = user.Token;
        // A valid session token is a GUID, whereas the other token values here are status strings
        // passed through by RegisterUserSession. Those strings skip the online flag and the policy
        // check and are serialized back unchanged.
        if (!string.IsNullOrEmpty(token) && token != "db_error" && token != "dasi active")
        {
          SetOnlineUserProperty(parameters["user"], token);
          user = CheckUserIsAllowed(parameters, token, user);
        }
        result = SecureHttpImpl.SerializeToJson(user);
      }
      else if (SecureHttpImpl.WebGetMatch(url, "/loginsecure/{user}?password={password}", out parameters))
      {
        User user = LogOnWithSecureHttpOption(parameters["user"], parameters["password"]);
        string token = user.Token;
        if (!string.IsNullOrEmpty(token) && token != "db_error" && token != "dasi active")
        {
          SetOnlineUserProperty(parameters["user"], token);
          user = CheckUserIsAllowed(parameters, token, user);
        }
        result = SecureHttpImpl.SerializeToJson(user);
      }

      return result;
    }

    /// <summary>
    /// Enforces the login policy after a token has been issued. It returns the original user when
    /// every check passes. Otherwise it returns a User whose token field carries a reason string,
    /// and for policy failures it removes the session so the token stops working.
    /// </summary>
    private User CheckUserIsAllowed(Dictionary<string, string> parameters, string token, User user)
    {
      try
      {
        // CheckToken is called first so that an unknown or expired token throws into the catch
        // below. GetCompanyList must be overridden, because the base version throws
        // NotImplementedException and would turn every login into no_login.
        CheckToken(token);
        GetCompanyList(token);

        UserInfo userInfo = UserDictionary[token];

        // Mandantenrichtlinie: nur Benutzer mit genau einer Firma dürfen arbeiten
        if (userInfo.LegalCompanyDictionary.Count != 1)
        {
          UserInfo dummy;
          // TryRemove ignores a token that is already gone, and the removed entry is discarded.
          UserDictionary.TryRemove(token, out dummy);
          user = new User(parameters["user"], "multiple companies");
          return user;
        }

        // Mandantenrichtlinie: nur Benutzer mit Verweis auf genau einen Mitarbeiter duerfen arbeiten
        if (userInfo.LegalCompanyDictionary.Values.First().LegalEmployeeDictionary.Count == 0)
        {
          UserInfo dummy;
          UserDictionary.TryRemove(token, out dummy);
          user = new User(parameters["user"], "no employees");
          return user;
        }

        if (userInfo.LegalCompanyDictionary.Values.First().LegalEmployeeDictionary.Count != 1)
        {
          UserInfo dummy;
          UserDictionary.TryRemove(token, out dummy);
          user = new User(parameters["user"], "multiple employees");
          return user;
        }


        // The password check reads Instance.User.Id, so it has to run inside a RequestScope for
        // this token.
        using (new RequestScope(token))
        {
          // When this check returns true, the session is dropped and the login is refused.
          if (UserMustChangePasswordNow(Instance.User.Id, token))
          {
            UserInfo dummy;
            UserDictionary.TryRemove(token, out dummy);
            user = new User(parameters["user"], "user must change password now");
            return user;
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure during the checks, including a missing parameter, is logged and reported to
        // the client only as no_login. The session entry is not removed on this path.
        Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, $"Error on login - show no_login to user: {ex}", ex);
        user = new User(parameters["user"], "no_login");
      }

      return user;
    }


    /// <summary>
    /// Creates the per-token dictionary on first use, then adds the value or overwrites an existing
    /// one with the same name.
    /// </summary>
    public void SetSessionValue(string token, string name, string value)
    {
      if (!ConnectionManager._sessionValueDictionary.ContainsKey(token))
      {
        ConnectionManager._sessionValueDictionary[token] = new Dictionary<string, string>();
      }
      ConnectionManager._sessionValueDictionary[token][name] = value;
    }

    /// <summary>
    /// Values are read once: a successful read removes the entry. For example, after setting name x
    /// to 5, the first read returns "5" and the second returns an empty string. An unknown token or
    /// name also yields an empty string.
    /// </summary>
    public string GetSessionValue(string token, string name)
    {
      if (!ConnectionManager._sessionValueDictionary.ContainsKey(token))
      {
        return string.Empty;
      }
      if (!ConnectionManager._sessionValueDictionary[token].ContainsKey(name))
      {
        return string.Empty;
      }
      string val = ConnectionManager._sessionValueDictionary[token][name];
      ConnectionManager._sessionValueDictionary[token].Remove(name);
      return val;
    }
    #endregion

    /// <summary>
    /// Throws ArgumentException for an unknown token and TimeoutException when the idle time
    /// exceeds the limit. Otherwise it stamps the current time on the session, which makes the
    /// expiry a sliding window.
    /// </summary>
    internal static UserInfo CheckToken(string token)
    {
      if (!UserDictionary.ContainsKey(token))
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown token: {0}", token));
      }
      UserInfo user = UserDictionary[token];
      // With the default limit of 1 hour, a session last active at 10:00 and checked at 11:30 has
      // 1.5 idle hours and is rejected. It remains in UserDictionary until it is logged off or
      // expired.
      if ((DateTime.Now - user.LastActiveTime).TotalHours > _inactivityTimeoutExpiration)
      {
        throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, "Token {0} has timed out (after {1} hours of no activity).", token, _inactivityTimeoutExpiration));
      }
      // The time is refreshed only after the timeout test has passed, so an expired token cannot
      // revive itself.
      user.LastActiveTime = DateTime.Now;
      return user;
    }

    /// <summary>
    /// Maps a token to its named values for SetSessionValue and GetSessionValue.
    /// ExpireTimedOutUserSessions clears entries here, but LogOff does not.
    /// </summary>
    internal static ConcurrentDictionary<string, Dictionary<string, string>> _sessionValueDictionary;

    /// <summary>
    /// Only refreshes the activity time through CheckToken, and throws if the token is unknown or
    /// expired.
    /// </summary>
    public void StayAwake(string token)
    {
      CheckToken(token);
    }

    /// <summary>
    /// Removes sessions in two passes: first it collects tokens and drops their session values,
    /// then it removes the users. Nothing is thrown when the dictionary is empty.
    /// </summary>
    public static void ExpireTimedOutUserSessions(bool force)
    {
      List<string> removals = new List<string>();
      // Enumerates a snapshot of the keys, so sessions added or removed during the loop do not
      // disturb the iteration.
      foreach (string token in UserDictionary.Keys.ToList())
      {
        UserInfo userInfo = UserDictionary[token];
        // Guest sessions always take the age test. Other sessions take it only when neither
        // DasiRunning nor force is set, and otherwise they are removed without regard to age.
        if (!(DatabaseSessionManager.DasiRunning | force) || userInfo.Name == "guest") // guest sessions, and all others unless dasi is running or force is set, only expire when old
        {
          if (!((DateTime.Now - userInfo.LastActiveTime).TotalHours > 10)) //  remove old tokens after 10 hours
          {
            continue;
          }
        }
        // Reached either by a session that skipped the age test or by one idle for more than 10
        // hours.
        removals.Add(token);
        if (ConnectionManager._sessionValueDictionary.ContainsKey(token))
        {
          Dictionary<string, string> dummy;
          ConnectionManager._sessionValueDictionary.TryRemove(token, out dummy);
        }
      }
      foreach (string token in removals)
      {
        UserInfo dummy;
        UserDictionary.TryRemove(token, out dummy);
      }
    }

    public virtual IList<CompanyBase> GetCompanyList(string token)
    {
      throw new NotImplementedException();
    }

    public virtual IDictionary<string, EmployeeBase> GetLegalEmployeeDictionary(string token, string companyId)
    {
      throw new NotImplementedException();
    }

    public virtual IDictionary<string, EmployeeBase> GetAllEmployeeDictionary(string token, string companyId)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// When the given user string is already a token key in UserDictionary, no database logon
    /// happens. The result pairs that session's name with the same string as its token.
    /// </summary>
    public User LogOn(string user, string password)
    {
      if (UserDictionary.ContainsKey(user))
      {
        return new User(UserDictionary[user].Name, user);
      }

      return LogOn(user, password, false);
    }

    /// <summary>
    /// A logon with an empty id waits a random 1000 to 3999 milliseconds before continuing, since
    /// Random.Next excludes the upper bound. It still goes on to RegisterUserSession, which returns
    /// the empty id as the token.
    /// </summary>
    private User LogOn(string user, string password, bool secure)
    {
      string id = DatabaseSessionManager.LogOn(user, password);
      var random = new Random();
      if (string.IsNullOrEmpty(id))
      {
        Thread.Sleep(random.Next(1000, 4000));
      }
      return RegisterUserSession(user, id, secure);
    }

    public User LogOnWithSecureHttpOption(string user, string password)
    {
      return LogOn(user, password, true);
    }

    /// <summary>
    /// Only an id made entirely of decimal digits creates a session. Any other id, whether empty or
    /// text, is returned unchanged in the token field, and that field is what WebGetLogin inspects.
    /// </summary>
    private User RegisterUserSession(string name, string id, bool secure)
    {
      if (string.IsNullOrEmpty(id) || id.Any(c => c < '0' || c > '9'))
      {
        return new User(name, id);
      }
      // Secure logons get tokens of the form "s-" followed by a GUID. Plain logons get the bare
      // GUID.
      string token = string.Format("{0}{1}", secure ? "s-" : "", Guid.NewGuid());
      UserDictionary[token] = new UserInfo(this, token, id, name);
      return new User(name, token);
    }

    /// <summary>
    /// Removes only the user session and does not check whether the token exists. Stored session
    /// values for the token remain.
    /// </summary>
    public void LogOff(string token)
    {
      UserInfo dummy;
      UserDictionary.TryRemove(token, out dummy);
    }

    /// <summary>
    /// Checks rights for the company, then reads the active company inside a RequestScope for that
    /// token and company. The result is built before the scope is disposed.
    /// </summary>
    public CompanyBase GetCompany(string token, string companyId)
    {
      CheckRights(token, companyId, null);
      CompanyBase ret;
      // The ActiveCompany read here depends on this scope, so the data access has to stay inside
      // the using block.
      using (new RequestScope(token, companyId))
      {
        ICompany company = DatabaseSessionManager.CompanyManager.ActiveCompany;
        ret = new CompanyBase(companyId, company, true);
      }
      return ret;
    }

    public CompanyAddress GetCompanyAddress(string token, string companyId)
    {
      CheckRights(token, companyId, null);
      CompanyAddress ret;
      using (new RequestScope(token, companyId))
      {
        IAddress address = DatabaseSessionManager.CompanyManager.ActiveCompany.Address;
        ret = new CompanyAddress(companyId, address);
      }
      return ret;
    }

    public virtual string ChangePassword2(string userName, string oldPassword, string newPassword)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Both ids are parsed as invariant integers. A non-numeric value throws FormatException, which
    /// WebGet turns into a generic 500 error.
    /// </summary>
    internal static bool IsEmployeeLicenced(string companyId, string employee, string what)
    {
      return Instance.GetManager<ILexglobalmalizenzEntityManager>().IsEmployeeLicenced(Int32.Parse(companyId, CultureInfo.InvariantCulture), Int32.Parse(employee, CultureInfo.InvariantCulture), what);
    }

    protected static bool IsProductLicensed(string what)
    {
      return Instance.GetManager<ILexglobaldboptionsEntityManager>().IsProductLicenced(what);
    }

    protected static bool IsProductInstalled(string what)
    {
      return Instance.GetManager<ILexglobaldboptionsEntityManager>().IsProductInstalled(what);
    }

    /// <summary>
    /// Marks the user row in the global database by setting OUSER to 1 for the login name.
    /// </summary>
    private void SetOnlineUserProperty(string userName, string token)
    {
      using (new RequestScope(token))
      {
        // Single quotes are doubled so the name stays inside the SQL string literal, turning a'b
        // into a''b. Since the value is used with LIKE, wildcard characters in the name still act
        // as patterns.
        string safeUserName = (userName ?? string.Empty).Replace("'", "''");
        Instance.Context.GetProviderInstance("Global").NewCommand(string.Format(CultureInfo.InvariantCulture, "UPDATE LXG_USER SET OUSER = 1  WHERE USER_NAME LIKE '{0}'", safeUserName)).ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Selects HTR for the user, limited to rows where HTR is 1. It returns false as soon as a row
    /// with a non-null value is read, and returns true when no such row comes back.
    /// </summary>
    private bool UserMustChangePasswordNow(int userId, string token)
    {
      using (var reader = SessionInstance.Instance.Context.GetProviderInstance("Global").NewCommand($"SELECT HTR FROM LXG_USER WHERE USER_ID = {userId} AND HTR = 1").ExecuteReader())
      {
        while (reader.Read())
        {
          if (!reader.IsDBNull(0))
            return false;
        }
      }

      return true;
    }

    public virtual string ChangePassword(string token, string oldPassword, string newPassword)
    {
      throw new NotImplementedException();
    }

    public string StartOnboarding(string token, InternetRelayCredentials internetRelayCredentials)
    {
      return "ok";
    }

    /// <summary>
    /// Connects through the IInternetConnector service and forwards each progress message to the
    /// token's callback. An exception becomes a progress message with its text and any inner
    /// message, and the method then returns a failure string instead of throwing.
    /// </summary>
    private string StartOnboardingAzureCom(string token, InternetRelayCredentials internetRelayCredentials)
    {
      try
      {
        SessionInstance.Instance.Kernel.GetService<IInternetConnector>()
          .Connect(internetRelayCredentials, new Progress<string>(s => { ReportProgress(token, s); }))
          ;
      }
      catch (Exception e)
      {
        // security policy: do not send exceptions
        ReportProgress(token, "\t...fehlgeschlagen: " + string.Join(" - ", e.Message, e.InnerException?.Message) + ".\r\n");
        return "failed with exception";
      }

      return "ok";
    }

    /// <summary>
    /// Reuses the stored credentials when DatabaseSessionManager reports them initialized.
    /// Otherwise it creates new ones and creates encryption data for their TenantId. In both cases
    /// it starts the connection and returns the credentials, and on any exception it logs, reports
    /// progress and returns null.
    /// </summary>
    public InternetRelayCredentials CreateInternetRelayCredentials(string token)
    {
      Log<ConnectionManager>.Info(CultureInfo.InvariantCulture, "CreateInternetRelayCredentials called (Connector)");

      try
      {
        ReportProgress(token, "Lade myCenter Zugangsdaten von der Datenbank...");
        InternetRelayCredentials existingCredentials = DatabaseSessionManager.InternetRelayCredentialsNew;
        if (DatabaseSessionManager.IsInitialized(existingCredentials))
        {
          ReportProgress(token, "\t...beendet. Zugangsdaten vorhanden.\r\n");
          StartOnboardingAzureCom(token, existingCredentials);
          return existingCredentials;
        }
        ReportProgress(token, "\t...beendet. Keine Zugangsdaten vorhanden.\r\n");
        // Progress(token) is passed so creation messages reach the same callback URL as the
        // messages reported here.
        InternetRelayCredentials newCredentials = DatabaseSessionManager.CreateInternetRelayCredentialsNew("", Progress(token));
        EncryptionDataPersister.CreateEncryptionData(newCredentials.TenantId);
        StartOnboardingAzureCom(token, newCredentials);
        return newCredentials;
      }
      catch (Exception exception)
      {
        Log<ConnectionManager>.Error(CultureInfo.InvariantCulture, "Exception in CreateInternetRelayCredentialse: "+ exception.ToString(), exception);
        ReportProgress(token, "\t...fehlgeschlagen: " + string.Join(" - ", exception.Message, exception.InnerException?.Message) + ".\r\n");
        return null;
      }

    }

    /// <summary>
    /// Prefers the newer credentials when they exist and have a non-empty TenantId, and otherwise
    /// falls back to the older property. Exceptions become a progress message and a null result.
    /// </summary>
    public InternetRelayCredentials GetInternetRelayCredentials(string token)
    {
      try
      {
        ReportProgress(token, "Lade myCenter Zugangsdaten von der Datenbank...");
        InternetRelayCredentials internetRelayCredentialsNew = DatabaseSessionManager.InternetRelayCredentialsNew;
        if (internetRelayCredentialsNew != null && !string.IsNullOrEmpty(internetRelayCredentialsNew.TenantId))
        {
          return internetRelayCredentialsNew;
        }
        ReportProgress(token, "\t...beendet.\r\n");
        return DatabaseSessionManager.InternetRelayCredentials;

      }
      catch (Exception exception)
      {
        // security policy: do not send exceptions
        ReportProgress(token, "\t...fehlgeschlagen: " + string.Join(" - ", exception.Message, exception.InnerException?.Message) + ".\r\n");
        return null;
      }
    }


    public void DeleteSubscriptionFromAzureServiceBus(InternetRelayCredentials internetRelayCredentials)
    {
      SessionInstance.Instance.Kernel.GetService<IInternetConnector>().DeleteSubscriptionFromServiceBus(internetRelayCredentials);
    }
    #region SecureHttpService
    /// <summary>
    /// Patterns are tried in the order written and the first match handles the request. A URL that
    /// matches none raises a 404 HttpException.
    /// </summary>
    public virtual string WebGet(string url)
    {
      string result;
      try
      {
        Dictionary<string, string> parameters;

        // Login routes are tried first. A null result means the URL was not a login URL, not that
        // the login failed.
        result = WebGetLogin(url, out parameters);
        if (result == null)
        {
          if (SecureHttpImpl.WebGetMatch(url, "/{token}/logout", out parameters))
          {
            LogOff(parameters["token"]);
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/stayawake", out parameters))
          {
            StayAwake(parameters["token"]);
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/version", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(Version);
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/password?old={oldPassword}&new={newPassword}", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(ChangePassword(parameters["token"], parameters["oldPassword"], parameters["newPassword"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/password?old={oldPassword}&new={newPassword}&loginName={loginName}", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(ChangePassword2(parameters["loginName"], parameters["oldPassword"], parameters["newPassword"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/sessionvalues/{name}?value={value}", out parameters))
          {
            SetSessionValue(parameters["token"], parameters["name"], parameters["value"]);
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/sessionvalues/{name}", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(GetSessionValue(parameters["token"], parameters["name"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(GetCompany(parameters["token"], parameters["companyId"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/address", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(GetCompanyAddress(parameters["token"], parameters["companyId"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/files/{companyId}/{employeeId}/{path}", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(GetDirectoryContents(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["path"]));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/file/{companyId}/{employeeId}/{path}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            CheckRights(token, companyId, employeeId);
            result = SecureHttpImpl.SerializeToJson(RepositoryTools.ReadFileContents(token, companyId, employeeId, parameters["path"], false));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/file/{companyId}/{employeeId}/{path}?format={format}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            CheckRights(token, companyId, employeeId);
            // The format value is checked for substrings, so a value such as "encrypted-text" sets
            // both flags. Text format returns the raw file contents without JSON serialization.
            bool encrypted = parameters["format"].Contains("encrypted");
            bool textFormat = parameters["format"].Contains("text");
            result = RepositoryTools.ReadFileContents(token, companyId, employeeId, parameters["path"], encrypted);
            if (!textFormat)
            {
              result = SecureHttpImpl.SerializeToJson(result);
            }
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/file/{companyId}/{employeeId}/{path}?contents={contents}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            CheckRights(token, companyId, employeeId);
            // This pattern has no format parameter and always writes with encryption enabled.
            RepositoryTools.WriteFileContents(token, companyId, employeeId, parameters["path"], parameters["contents"], true);
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/file/{companyId}/{employeeId}/{path}?contents={contents}&format={format}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            CheckRights(token, companyId, employeeId);
            bool encrypted = parameters["format"].Contains("encrypted");
            if (parameters["format"].Contains("binary"))
            {
              RepositoryTools.WriteBinaryFileContents(token, companyId, employeeId, parameters["path"], parameters["contents"], encrypted);
            }
            else
            {
              RepositoryTools.WriteFileContents(token, companyId, employeeId, parameters["path"], parameters["contents"], encrypted);
            }

            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/inbox/{companyId}/{employeeIdTo}/{domain}/{area}?specifier={specifier}&from={employeeIdFrom}&contents={contents}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeIdTo = parameters["employeeIdTo"];
            string employeeIdFrom = parameters["employeeIdFrom"];
            CheckRights(token, companyId, null);
            // The user needs rights for the company and must own at least one of the sender or
            // recipient ids. Owning either side is enough to add the item.
            if (!CheckEmployeeId(token, companyId, employeeIdFrom) && !CheckEmployeeId(token, companyId, employeeIdTo))
            {
              throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access employee with id {1}", token, employeeIdTo));
            }
            // A new GUID becomes the item id and is returned to the caller. Both timestamps are
            // set to the current local time.
            var item = new InboxItemV1(Guid.NewGuid().ToString(), DateTime.Now, DateTime.Now, parameters["domain"], parameters["area"], parameters["specifier"], companyId, employeeIdTo, employeeIdFrom,
              parameters["contents"]);
            RepositoryTools.AddToInbox(item);
            result = SecureHttpImpl.SerializeToJson(item.Guid);
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/inbox/{companyId}/{employeeIdTo}/{domain}/{area}/{itemId}?specifier={specifier}&from={employeeIdFrom}&contents={contents}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeIdTo = parameters["employeeIdTo"];
            string employeeIdFrom = parameters["employeeIdFrom"];
            string itemId = parameters["itemId"];
            CheckRights(token, companyId, null);
            if (!CheckEmployeeId(token, companyId, employeeIdFrom) && !CheckEmployeeId(token, companyId, employeeIdTo))
            {
              throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access employee with id {1}", token, employeeIdTo));
            }
            // Same as the previous route, except that the caller supplies the item id, so an
            // existing id can be passed again.
            var item = new InboxItemV1(itemId, DateTime.Now, DateTime.Now, parameters["domain"], parameters["area"], parameters["specifier"], companyId, employeeIdTo, employeeIdFrom,
              parameters["contents"]);
            RepositoryTools.AddToInbox(item);
            result = SecureHttpImpl.SerializeToJson(item.Guid);
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/inbox/{companyId}/{employeeIdTo}/{domain}/{area}/{itemId}/dateCreated/{dateCreated}?specifier={specifier}&from={employeeIdFrom}&contents={contents}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeIdTo = parameters["employeeIdTo"];
            string employeeIdFrom = parameters["employeeIdFrom"];
            string itemId = parameters["itemId"];
            // This route checks access through the absence-request lookup instead of CheckRights
            // with the company only. It then applies the same sender-or-recipient rule.
            ValidateUserAccessForAbsenceRequest(token, companyId, itemId, true);
            if (!CheckEmployeeId(token, companyId, employeeIdFrom) && !CheckEmployeeId(token, companyId, employeeIdTo))
            {
              throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access employee with id {1}", token, employeeIdTo));
            }
            // The date is parsed in invariant culture, and a malformed value throws
            // FormatException, which becomes a 500 error.
            var dateCreated = DateTime.Parse(parameters["dateCreated"], CultureInfo.InvariantCulture);
            var item = new InboxItemV1(itemId, dateCreated, DateTime.Now, parameters["domain"], parameters["area"], parameters["specifier"], companyId, employeeIdTo, employeeIdFrom,
              parameters["contents"]);
            RepositoryTools.AddToInbox(item);
            result = SecureHttpImpl.SerializeToJson(item.Guid);
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/inbox/{companyId}/{employeeId}/{domain}/{area}/{itemId}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            string itemId = parameters["itemId"];
            // Passing no employeeId makes the validation use the caller's own employee id. It does
            // not use the employeeId from the URL, which is used only to locate the item.
            ValidateUserAccessForAbsenceRequest(token, companyId, itemId, true);
            result = SecureHttpImpl.SerializeToJson(GetInboxItem(companyId, employeeId, parameters["domain"], parameters["area"], itemId));
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/inbox/{companyId}/{employeeId}/{domain}/{area}/{itemId}?delete=true", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employeeId = parameters["employeeId"];
            string itemId = parameters["itemId"];
            // Here the URL employeeId is passed in, so deleting an item of another employee
            // depends on the repository lookup. includeAsGenehmiger is false for deletion.
            ValidateUserAccessForAbsenceRequest(token, companyId, itemId, false, employeeId);
            RepositoryTools.DeleteInboxItem(companyId, employeeId, parameters["domain"], parameters["area"], itemId);
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/report/{companyId}/{employeeId}/{path}", out parameters))
          {
            // The route itself does no rights check, and the report text is returned without JSON
            // serialization.
            result = RepositoryTools.GetReport(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["path"]);
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/jslibrary", out parameters))
          {
            result = SecureHttpImpl.SerializeToJson(CompatibleJSLibrary());
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/closeforbackup", out parameters))
          {
            // Only requires a valid token, with no company or employee restriction, before closing
            // the database for backup.
            CheckRights(parameters["token"]);
            CloseForBackup();
            result = SecureHttpImpl.SerializeToJson("ok");
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/isEmployeeLicenced/{employee}/{what}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            string employee = parameters["employee"];
            CheckRights(token, companyId, employee);
            // The licence lookups go through Instance, so they run inside a RequestScope for the
            // token.
            using (new RequestScope(token))
            {
              result = SecureHttpImpl.SerializeToJson(IsEmployeeLicenced(companyId, employee, parameters["what"]));
            }
          }

          else if (SecureHttpImpl.WebGetMatch(url, "/{token}/companies/{companyId}/isProductLicenced/{what}", out parameters))
          {
            string token = parameters["token"];
            string companyId = parameters["companyId"];
            CheckRights(token, companyId, null);
            using (new RequestScope(token))
            {
              result = SecureHttpImpl.SerializeToJson(IsProductLicensed(parameters["what"]));
            }
          }
          else
          {
            throw new System.Web.HttpException((int)HttpStatusCode.NotFound, "url nicht gefunden");
          }
        }
      }
      catch (HttpException ex)
      {
        // HTTP errors, including the 404 above, are reported and then rethrown unchanged.
        ErrorReport.HandleServerClientError<ConnectionManager>(ex, url);
        throw;
      }
      catch (TimeoutException)
      {
        // Timeouts are rethrown without being reported, so the caller sees the timeout message
        // from CheckToken.
        throw;
      }
      catch (Exception ex)
      {
        // security policy: do not send exceptions
        ErrorReport.HandleServerClientError<ConnectionManager>(ex, url);
        // Any other exception is reported with the URL and replaced by a 500 error with a fixed
        // message, so exception details are not sent to the client.
        throw new System.Web.HttpException((int)HttpStatusCode.InternalServerError, "zentrale");
      }
      return result;
    }
    /// <summary>
    /// Checks rights for the employee before listing, so an employeeId of "0" skips the employee
    /// check.
    /// </summary>
    public IList<FileInfo> GetDirectoryContents(string token, string companyId, string employeeId, string path)
    {
      CheckRights(token, companyId, employeeId);
      return RepositoryTools.StaticGetDirectoryContents(token, companyId, employeeId, path);
    }

    public virtual IList<string> GetAttachmentList(string token, string companyId, string itemId)
    {
      return new List<string>();
    }

    /// <summary>
    /// Performs no rights check itself. WebGet validates access before calling it.
    /// </summary>
    public static InboxItemV1 GetInboxItem(string companyId, string employeeId, string domain, string area, string itemId)
    {
      return RepositoryTools.StaticGetInboxItem(companyId, employeeId, domain, area, itemId);
    }

    /// <summary>
    /// Resolves the caller's own employee id from the session and uses it when employeeId is empty.
    /// The employee rights check runs only when the target is the caller. In every case the
    /// repository must confirm that the request belongs to that employee, or involves the caller as
    /// approver when includeAsGenehmiger is true.
    /// </summary>
    public static void ValidateUserAccessForAbsenceRequest(string token, string companyId, string itemId, bool includeAsGenehmiger, string employeeId = null)
    {
      string userEmployeeId = GetEmployeeIdOfCurrentUser(token, companyId).ToString(CultureInfo.InvariantCulture);
      string absenceTimeItemEmployeeId = String.IsNullOrEmpty(employeeId) ? userEmployeeId : employeeId;
      // When the target employee differs from the caller, only the company is checked here, and
      // access then rests on the repository lookup that follows.
      CheckRights(token, companyId, absenceTimeItemEmployeeId.Equals(userEmployeeId) ? absenceTimeItemEmployeeId : null);
      if (!RepositoryTools.DoesAbwesenheitsantragExistForEmployee(companyId, absenceTimeItemEmployeeId, userEmployeeId, itemId, includeAsGenehmiger))
      {
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User with token {0} may not access request with id {1}", token, itemId));
      }
    }
    #endregion
    #region Version
    /// <summary>
    /// Returns null for an unknown token and otherwise "U" followed by the session's Id. It does
    /// not call CheckToken, so it neither refreshes nor expires the session.
    /// </summary>
    public static string GetUserId(string token)
    {
      if (!UserDictionary.ContainsKey(token))
      {
        return null;
      }
      return string.Format(CultureInfo.InvariantCulture, "U{0}", UserDictionary[token].Id);
    }

    public abstract decimal Version { get; }

    /// <summary>
    /// Fixed value returned to clients by the /jslibrary route.
    /// </summary>
    public static string CompatibleJSLibrary()
    {
      return "1.0";
    }
    #endregion
    #region Backup

    public void CloseForBackup()
    {
      DatabaseSessionManager.CloseForBackup();
    }

    /// <summary>
    /// Shortcut to the process-wide SessionInstance, used for manager lookups and the current user.
    /// </summary>
    public static ISessionInstance Instance
    {
      get { return SessionInstance.Instance; }
    }
    #endregion
    #region StatusUpdate

    /// <summary>
    /// Creates a new Progress wrapper for each message, so every report is sent to the token's
    /// callback on its own.
    /// </summary>
    private static void ReportProgress(string token, string text)
    {
      Progress(token).Report(text);
    }

    /// <summary>
    /// Each reported message is appended to a callback URL for the token, without encoding. The
    /// request is then started on the thread pool without being awaited, so messages can arrive out
    /// of order and failures are not seen here.
    /// </summary>
    private static IProgress<string> Progress(string token)
    {
      return new Progress<string>(response =>
      {
        string url = "callback/" + token + "/send?key=none&message=" + response;
        Task.Run(() => SecureHttpServer.HandleServiceRequest(url));
      });
    }
    #endregion
  }
}
