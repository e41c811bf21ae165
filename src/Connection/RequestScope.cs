/*
 * Sets up the database context for one request. While holding the session mutex it validates the
 * token, switches to the token's user, opens the global connection and, when a company id is
 * given, the company connection, then makes that company active. Off the main thread it registers
 * cloned copies of the session providers with the new EntityContextScope and uses them. Dispose
 * tears everything down company-first, and a failure during construction disposes whatever was
 * already opened before rethrowing, so callers hold the scope in a using block.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence;

namespace Lannetra.Service.Intranet.Connection
{
    /// <summary>
    /// takes care of database connections
    /// </summary>
    public class RequestScope : IDisposable
    {
        public RequestScope(string token, string companyId = null)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            // A running DasiRunning state refuses the request before the mutex is taken, so no
            // connection state is touched.
            if (DatabaseSessionManager.DasiRunning)
            {
                Log<RequestScope>.Warn(CultureInfo.InvariantCulture, "pro dasi running");
                throw new OperationCanceledException("Datensicherung aktiv");
            }

            Log<RequestScope>.Debug(CultureInfo.InvariantCulture, "opening RequestScope for token: " + token + ", companyId: " + (companyId ?? "null"));

            // Set when a catch block below has already released the mutex, so the finally does not
            // release it again; releasing a mutex the thread no longer owns throws
            // ApplicationException.
            bool releaseMutexManual = false;
            try
            {
                // Construction up to the finally runs under this mutex, which serializes scope
                // creation across threads; a later Dispose by the caller runs without it.
                DatabaseSessionManager.Mutex.WaitOne();
                Log<RequestScope>.Debug(CultureInfo.InvariantCulture, "got mutex");

                ConnectionManager.CheckToken(token);
                // The token's UserInfo supplies the user id, parsed as an invariant integer for
                // the user switch, and the list of legal companies.
                UserInfo userInfo = ConnectionManager.UserDictionary[token];

                ConnectionManager.Instance.FastUserSwitch(int.Parse(userInfo.Id, CultureInfo.InvariantCulture), userInfo.Name);
                _contextScope = new EntityContextScope();
                IDatabaseProvider globalProvider = DatabaseSessionManager.GlobalProvider;
                IDatabaseProvider companyProvider = null;
                if (companyId != null)
                {
                    // LegalCompanyDictionary throws InvalidOperationException until
                    // GenerateLegalCompanyDictionary has run for this user, so a company id is
                    // accepted only after that.
                    if (!userInfo.LegalCompanyDictionary.ContainsKey(companyId))
                    {
                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "User with token {0} may not access company with id {1}", token, companyId));
                    }

                    // for performance reasons company database provider's are prepared at beginning of the session (or later when the company has changed), and then
                    // only cloned instead of created everytime
                    companyProvider = DatabaseSessionManager.SetUpCompanyProvider(companyId);
                }

                if (DatabaseSessionManager.MainThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    // we are in separate thread, where the session's providers are not usable -clone them
                    Log<RequestScope>.Debug(CultureInfo.InvariantCulture, "In different thread, cloning providers");

                    _clonedGlobalProvider = (IDatabaseProvider)globalProvider.Clone();
                    globalProvider = _clonedGlobalProvider;
                    //Note: if we ever remove the global database connection, the next line must be removed too
                    EntityContextScope.Current.SetProviderInstance(globalProvider);
                    // now simulate, that we still use the same (root folder) database:
                    if (companyProvider != null)
                    {
                        _clonedCompanyProvider = (IDatabaseProvider)companyProvider.Clone();
                        // copy the connection string settings, otherwise we will use the (iSaldo!) root
                        _clonedCompanyProvider[DatabaseParameter.Folder] = companyProvider[DatabaseParameter.Folder];
                        _clonedCompanyProvider[DatabaseParameter.ConnectString] = companyProvider[DatabaseParameter.ConnectString];
                        companyProvider = _clonedCompanyProvider;
                        EntityContextScope.Current.SetProviderInstance(companyProvider);
                    }
                    //note: the EntityContextScope's providers are no Persistent providers, only Open providers, this should not
                    //  change anything in the active connection state
                }

                // The provider, cloned or not, is registered as permanent under the key global
                // before this scope's connection on it is opened.
                DatabaseSessionManager.OpenPermanentConnection("global", globalProvider);

                try
                {
                    _globalConnection = new DatabaseConnectionScope(globalProvider);
                }
                catch (Exception ex)
                {
                    Log<RequestScope>.Error(CultureInfo.InvariantCulture, "Error opening global connection (U0 changed password?): " + ex);
                    // Released before RestartServices is called, so the restart does not run while
                    // this thread holds the mutex; releaseMutexManual keeps the finally from
                    // releasing it a second time.
                    DatabaseSessionManager.Mutex.ReleaseMutex();
                    releaseMutexManual = true;
                    DatabaseSessionManager.RestartServices();
                    throw;
                }

                if (companyProvider != null)
                {
                    DatabaseSessionManager.OpenPermanentConnection(companyId, companyProvider);
                    try
                    {
                        _companyConnection = new DatabaseConnectionScope(companyProvider);
                    }
                    catch (Exception ex)
                    {
                        Log<RequestScope>.Error(CultureInfo.InvariantCulture, "Error opening company connection (U0 changed password?): " + ex);
                        DatabaseSessionManager.Mutex.ReleaseMutex();
                        releaseMutexManual = true;
                        DatabaseSessionManager.RestartServices();
                        throw;
                    }

                    // Reached only when both the global and the company connection opened without
                    // error.
                    DatabaseSessionManager.SetActiveCompany(companyId);
                }
            }
            catch
            {
                // the caller gets no scope to dispose, so what was opened so far is released here
                Dispose();
                throw;
            }
            finally
            {
                if (!releaseMutexManual)
                {
                    DatabaseSessionManager.Mutex.ReleaseMutex();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = ".....")]
        ~RequestScope()
        {
            // The finalizer passes false, and Dispose(false) returns immediately, so an undisposed
            // scope never closes its connections from the finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // CompanyManager is disposed on every Dispose, including scopes opened without a
            // company id.
            DatabaseSessionManager.CompanyManager.Dispose();

            // The company connection and its clone are released before the global ones, and the
            // context scope comes last. Each field is set to null, so a second Dispose repeats
            // only the CompanyManager call.
            if (_companyConnection != null)
            {
                _companyConnection.Dispose();
                _companyConnection = null;
            }

            if (_clonedCompanyProvider != null)
            {
                _clonedCompanyProvider.Dispose();
                _clonedCompanyProvider = null;
            }

            if (_globalConnection != null)
            {
                _globalConnection.Dispose();
                _globalConnection = null;
            }

            if (_clonedGlobalProvider != null)
            {
                _clonedGlobalProvider.Dispose();
                _clonedGlobalProvider = null;
            }

            if (_contextScope != null)
            {
                _contextScope.Dispose();
                _contextScope = null;
            }
        }

        /// <summary>
        /// The cloned providers are set only for scopes built off the main thread; otherwise they
        /// stay null and Dispose skips them.
        /// </summary>
        private IDatabaseProvider _clonedCompanyProvider;
        private IDatabaseProvider _clonedGlobalProvider;
        private DatabaseConnectionScope _companyConnection;
        private EntityContextScope _contextScope;
        private DatabaseConnectionScope _globalConnection;
    }
}
