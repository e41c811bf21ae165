/*
 * Runs a process-wide database session layer whose state is static and shared by every instance.
 * The first construction starts a background setup that waits for an external setup mutex, loads
 * the kernel, starts a login thread and a permanent-connection thread, starts a one-minute expiry
 * timer and watches a status file. Callers never touch those threads directly: LogOn and
 * OpenPermanentConnection enqueue request objects into blocking queues and block on each request's
 * TaskCompletionSource until the worker thread sets the result. The named Mutex serializes LogOn,
 * the timer, the file-change handler and CloseForBackup. Close reverses the setup, and it waits
 * for setup to finish first.
 */
using Lannetra.Service.Intranet.SecureHttp;
using LoggingFW = VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;
using Tallatix.BusinessComponents.Administration.Objects;
using Tallatix.BusinessComponents.AbsentTimes.Objects;
using Tallatix.BusinessComponents.Core.Objects;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using Lannetra.Service.Intranet.Connection.Encryption;
using System.Resources;
using System.Security.Authentication;
using System.Threading.Tasks;


namespace Lannetra.Service.Intranet.Connection
{
    /// <summary>
    /// All fields except _isDisposed are static, so every instance shares one set of threads,
    /// queues, providers and connections.
    /// </summary>
    public class DatabaseSessionManager : IDisposable
    {
        #region Structs

        /// <summary>
        /// Carries one credential pair to the login thread. LoginResult is completed with DoLogin's
        /// string: a numeric user id, an empty string for a bad user or password, or "db_error".
        /// </summary>
        private class LoginRequest
        {
            internal string LoginUser { get; set; }
            internal string LoginPassword { get; set; }
            /// <summary>
            /// Each request gets its own completion source, and LogOn blocks on its Task.
            /// </summary>
            internal readonly TaskCompletionSource<string> LoginResult = new TaskCompletionSource<string>();
        }

        /// <summary>
        /// Base for work run on the permanent-connection thread. In this class Execute is called
        /// only from PermanentConnectionThreadMethod, so connection scopes are opened and disposed
        /// on that one thread, in queue order.
        /// </summary>
        private abstract class PermanentConnectionRequest
        {
            /// <summary>
            /// Completed only through SetResult, never SetException, so a waiter gets back a string
            /// rather than an exception.
            /// </summary>
            internal readonly TaskCompletionSource<string> Result = new TaskCompletionSource<string>();
            internal abstract void Execute();
        }

        /// <summary>
        /// Close queues this just before CompleteAdding, so it is the last request the permanent
        /// thread runs before its loop ends.
        /// </summary>
        private class DisposeAllPermanentConnectionsRequest : PermanentConnectionRequest
        {
            internal override void Execute()
            {
                // Keys on a ConcurrentDictionary is a snapshot, so clearing the dictionary
                // afterwards does not disturb the loop.
                foreach (string key in _permanentConnectionDictionary.Keys)
                {
                    _permanentConnectionDictionary[key].DatabaseConnectionScope.Dispose();
                }
                _permanentConnectionDictionary.Clear();
                Result.SetResult("ok");
            }
        }

        /// <summary>
        /// Disposes the named scope but leaves the dictionary entry in place; ExpireTimedOutObjects
        /// removes the entry after this request completes.
        /// </summary>
        private class DisposePermanentConnectionRequest : PermanentConnectionRequest
        {
            internal string PermanentConnectionName { get; set; }

            /// <summary>
            /// Any failure is logged, including an unknown name, which makes the indexer throw
            /// KeyNotFoundException. The finally block still sets "ok", so the caller waiting in
            /// ExpireTimedOutObjects is released.
            /// </summary>
            internal override void Execute()
            {
                try
                {
                    _permanentConnectionDictionary[PermanentConnectionName].DatabaseConnectionScope.Dispose();
                }
                catch (Exception e)
                {
                    LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "Exception while disposing db connection " + e, e);
                }
                finally
                {
                    Result.SetResult("ok");
                }
            }
        }
        
        /// <summary>
        /// Opens a connection scope on a clone of the caller's provider and stores it under the
        /// name, replacing any entry already there. Result is null on success or the exception text
        /// on failure, and OpenPermanentConnection treats any non-empty text as an error.
        /// </summary>
        private class CreatePermanentConnectionRequest : PermanentConnectionRequest
        {
            internal IDatabaseProvider ProviderForPermanentConnection { get; set; }
            internal string PermanentConnectionName { get; set; }

            internal override void Execute()
            {
                IDatabaseProvider providerForPermanentConnection = (IDatabaseProvider)ProviderForPermanentConnection.Clone();
                try
                {
                    // Both values are copied explicitly from the source onto the clone, so the
                    // scope opens against the database name and file the source holds at the time
                    // of the request.
                    providerForPermanentConnection[DatabaseParameter.DatabaseName] = ProviderForPermanentConnection[DatabaseParameter.DatabaseName];
                    providerForPermanentConnection[DatabaseParameter.DatabaseFile] = ProviderForPermanentConnection[DatabaseParameter.DatabaseFile];
                    _permanentConnectionDictionary[PermanentConnectionName] = new PermanentConnectioninfo(new DatabaseConnectionScope(providerForPermanentConnection));
                    Result.SetResult(null);
                }
                catch (Exception ex)
                {
                    // On failure the clone is disposed and no dictionary entry is added.
                    Result.SetResult(ex.ToString());
                    providerForPermanentConnection.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Has a single consumer, the login thread, so logins run one at a time in arrival order.
        /// After Close calls CompleteAdding, any further Add throws InvalidOperationException.
        /// </summary>
        private static readonly BlockingCollection<LoginRequest> LoginRequestQueue = new BlockingCollection<LoginRequest>();
        /// <summary>
        /// Has a single consumer, the permanent-connection thread, so create and dispose requests
        /// run strictly in the order they were added.
        /// </summary>
        private static readonly BlockingCollection<PermanentConnectionRequest> PermanentConnectionRequestQueue = new BlockingCollection<PermanentConnectionRequest>();


        #region Constructor

        /// <summary>
        /// Starts at 1. InitialSetup swaps it to 0 atomically, so only the first caller in the
        /// process starts the background setup, however many instances are constructed.
        /// </summary>
        private static int _isFirstTime = 1;
        /// <summary>
        /// Held by the background setup task for its whole run. Close acquires and releases it only
        /// so that it waits until setup is over.
        /// </summary>
        private static readonly Mutex StartupMutex = new Mutex(false);

        public DatabaseSessionManager()
        {
            // Replaces the shared static Mutex on every construction. Because the mutex is named,
            // it also serializes the guarded methods with any other process that opens the same
            // name.
            Mutex = new Mutex(false, "Lannetra.Service.Intranet.Connection");

            InitialSetup();
        }
        #endregion

        #region Properties
        /// <summary>
        /// A Mutex is owned per thread and is re-entrant for its owner, which matters for
        /// OnDasiFileChanged.
        /// </summary>
        internal static Mutex Mutex { get; private set; }
        /// <summary>
        /// Set from the status file by CheckDasiRunning. While it is true, LogOn refuses to log in
        /// and ExpireTimedOutObjects closes every permanent connection, whatever its age.
        /// </summary>
        internal static bool DasiRunning { get; private set; }
        /// <summary>
        /// Template with empty credentials and database, set by ConfigureProviders.
        /// SetUpCompanyProvider clones it once per company.
        /// </summary>
        static IDatabaseProvider _companyProvider;
        static Timer _timer;
        static Thread _loginThread;
        /// <summary>
        /// Cache of configured providers keyed by company id. ClearProviderDictionary disposes and
        /// empties it.
        /// </summary>
        static ConcurrentDictionary<string, IDatabaseProvider> _providerDictionary;
        /// <summary>
        /// Maps "0" (the global database) and each company id to the password read from the
        /// USER_ID=0 row. The presence of key "0" tells ConfigureProviders and
        /// ReopenPermanentConnectionOnLoginFailure that the global provider has already been set
        /// up.
        /// </summary>
        static ConcurrentDictionary<string, string> _u0Dictionary;
        static Thread _permanentConnectionThread;
        static string _dataPath;
        /// <summary>
        /// Maps each connection name to its open scope and last activity time. Entries are added
        /// and cleared on the permanent thread, removed by ExpireTimedOutObjects after disposal,
        /// and refreshed by OpenPermanentConnection.
        /// </summary>
        static ConcurrentDictionary<string, PermanentConnectioninfo> _permanentConnectionDictionary;
        /// <summary>
        /// The path and server name fields below are filled lazily from the registry by their
        /// properties and then reused.
        /// </summary>
        static string _databasePath;
        static string _serverName;
        static FileSystemWatcher _dasiWatcher;
        /// <summary>
        /// Re-entrance guard for OnDasiFileChanged, read and written only while Mutex is held.
        /// </summary>
        static bool _inOnChanged;
        protected internal static ISessionInstance Instance { get; private set; }
        public static ICompanyManager CompanyManager { get; private set; }

        /// <summary>
        /// Replaced by a new provider instance on every ConfigureProviders call.
        /// </summary>
        internal static IDatabaseProvider GlobalProvider { get; private set; }
        /// <summary>
        /// DoLogin sets this, and DoLogin runs only on the login thread, so it holds that thread's
        /// id.
        /// </summary>
        internal static int MainThreadId { get; private set; }
        #endregion

        /// <summary>
        /// True only for non-null credentials that have a non-empty TenantId.
        /// </summary>
        internal static bool IsInitialized(Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials creds)
        {
            return creds != null && !string.IsNullOrEmpty(creds.TenantId);
        }

        private bool _isDisposed;

        /// <summary>
        /// Logs, and on the first call in the process starts setup on a pool task. It returns
        /// without waiting, so "InitialSetup finished" is logged before setup has actually run.
        /// Every exception inside the task is logged and swallowed.
        /// </summary>
        public void InitialSetup()
        {
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "InitialSetup");
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "DLL version/date: " + Assembly.GetExecutingAssembly().GetName().Version + "/" + File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToShortDateString());

            // Interlocked.Exchange returns the previous value. When two constructors race, the
            // first sees 1 and leaves 0 behind, and the second sees 0 and skips setup.
            if (1 == Interlocked.Exchange(ref _isFirstTime, 0))
            {
                Task.Factory.StartNew(() =>
                {
                    // Mutex ownership is tied to a thread, so it is acquired and released inside
                    // the same delegate on the same pool thread.
                    StartupMutex.WaitOne();
                    try
                    {
                        // Returns false only when Close sets _closing while an external setup is
                        // still running; the whole setup is then skipped.
                        if (CheckForSetupMutex())
                        {
                            // SetupEinsteinKernel already calls LogOn, so that first login runs
                            // while DasiRunning still has its default false, before
                            // CheckDasiRunning reads the file.
                            SetupEinsteinKernel();
                            SetupDasiWatcher();
                            CheckDasiRunning();
                            
                            var connector = SessionInstance.Instance.Kernel.GetService<IInternetConnector>();
                            var creds = InternetRelayCredentials;
                            var credsNew = InternetRelayCredentialsNew;

                            // With neither credential set present, nothing is connected. The
                            // return still passes through the finally block that releases
                            // StartupMutex.
                            if (!IsInitialized(creds) && !IsInitialized(credsNew))
                            {
                                return;
                            }

                            // here we need to have some kind of upgrade maybe writing the newed version of the credentials. 
                            // we should do this only here because the data store should be setup.
                            if (!IsInitialized(credsNew))
                            {
                                // This point is reached only when the old credentials are
                                // initialized, so their TenantId is used to create the new set,
                                // with no progress reporting.
                                credsNew = CreateInternetRelayCredentialsNew(creds.TenantId, null);
                            }

                            // Checked again because the created credentials are whatever the
                            // remote request returned and may not be initialized.
                            if (IsInitialized(credsNew))
                            {
                                EncryptionDataPersister.EnsureEncryptionKeyCreated(credsNew.TenantId);
                                LaunchAzureConnectorNew(credsNew, connector);
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "InitialSetup failed", x);
                    }
                    finally
                    {
                        StartupMutex.ReleaseMutex();
                    }
                });
            }
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "InitialSetup finished");
        }
        
        /// <summary>
        /// Each get opens a GlobalOnlyThreadScope and a fresh entity manager, reads the value and
        /// disposes both; nothing is cached, so every access reads the store again.
        /// </summary>
        public static Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials InternetRelayCredentials
        {
            get
            {
                using (new Lannetra.Service.Intranet.Absence.GlobalOnlyThreadScope())
                using (var em = SessionInstance.Instance.GetManager<Lannetra.AbsentTimes.Internal.Generated.Lx.ILexglobaldboptionsEntityManager>())
                {
                    return em.GetInternetRelayCredentials();
                }
            }
        }
        
        /// <summary>
        /// Same pattern as InternetRelayCredentials, but reads the new credential set.
        /// </summary>
        public static Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials InternetRelayCredentialsNew
        {
            get
            {
                using (new Lannetra.Service.Intranet.Absence.GlobalOnlyThreadScope())
                using (var em = SessionInstance.Instance.GetManager<Lannetra.AbsentTimes.Internal.Generated.Lx.ILexglobaldboptionsEntityManager>())
                {
                    return em.GetInternetRelayCredentialsNew();
                }
            }
        }
        
        /// <summary>
        /// Throws ArgumentException if new credentials already exist. Otherwise it writes empty
        /// credentials, requests real ones through ConnectionInfo, stores them and returns them. A
        /// failed read is reported to progress and rethrown.
        /// </summary>
        public static Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials CreateInternetRelayCredentialsNew(string tenantId, IProgress<string> progress)
        {
            LoggingFW.Log<ConnectionManager>.Info(CultureInfo.InvariantCulture, "CreateInternetRelayCredentials called");

            if (progress != null) { progress.Report("Erzeuge neue myCenter Zugangsdaten..."); }

            using (new Lannetra.Service.Intranet.Absence.GlobalOnlyThreadScope())
            {
                LoggingFW.Log<ConnectionManager>.Info(CultureInfo.InvariantCulture, "CreateInternetRelayCredentialsNew .. with GlobalOnlyThreadScope");
                Lannetra.AbsentTimes.Internal.Generated.Lx.ILexglobaldboptionsEntityManager lexglobaldboptionsEntityManager;
                Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials creds;

                try
                {
                    // The manager obtained here is kept and reused for every later write in this
                    // method.
                    lexglobaldboptionsEntityManager = SessionInstance.Instance.GetManager<Lannetra.AbsentTimes.Internal.Generated.Lx.ILexglobaldboptionsEntityManager>();
                    creds = lexglobaldboptionsEntityManager.GetInternetRelayCredentialsNew();
                }
                catch (Exception ex)
                {
                    // string.Join turns a missing inner exception into an empty part, so a message
                    // "x" with no inner exception is reported as "x - ".
                    if (progress != null) { progress.Report("\t...fehlgeschlagen: " + string.Join(" - ", new[] { ex.Message, ex.InnerException?.Message }) + ".\r\n"); }
                    LoggingFW.Log<DatabaseSessionManager>.Error("reply from server: could not get read access to office database: " + ex.ToString());
                    throw;
                }

                // Refuses to overwrite credentials that are already initialized.
                if (IsInitialized(creds))
                {
                    throw new ArgumentException("CreateInternetRelayCredentials - Credentials already exist");
                }

                // management credentials don't exists anymore so save a new one (empty one to serilaize the structure to database!)
                // is done with two calls because of lexglobalowl problem
                lexglobaldboptionsEntityManager.SetInternetRelayCredentialsNew(new Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials());
                lexglobaldboptionsEntityManager.SetInternetRelayCredentialsNew(new Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials());

                ConnectionInfo connectionInfo = new ConnectionInfo();
                // Both empty writes have already happened, so if this request throws, the empty
                // credentials stay stored and the exception propagates to the caller.
                Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials internetRelayCredentials = connectionInfo.RequestInternetRelayCredentialsNew(tenantId, progress);

                if (progress != null) { progress.Report("Speichere neue myCenter Zugangsdaten..."); }

                // Save received management credentials
                lexglobaldboptionsEntityManager.SetInternetRelayCredentialsNew(internetRelayCredentials);

                if (progress != null) { progress.Report("\t...beendet.\r\n"); }
                // Returned exactly as received; InitialSetup checks it again with IsInitialized.
                return internetRelayCredentials;
            }
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing and the given default "0" when
        /// the value is missing. Only a present value other than "0" yields true.
        /// </summary>
        private static bool IsDevRegkeySet()
        {
            const string HKLM = @"HKEY_LOCAL_MACHINE\Software\Tallatix\Gemeinsame Dateien\Optionen";
            string keyvalue = (string)(Registry.GetValue(HKLM, "AzureIOTConnector", "0"));
            return keyvalue != null && keyvalue != "0";
        }
        
        /// <summary>
        /// Passes the credentials to the connector with null as the second argument.
        /// </summary>
        private static void LaunchAzureConnectorNew(Lannetra.AbsentTimes.Internal.Generated.Lx.InternetRelayCredentials credentials, IInternetConnector azureConnector)
        {
            azureConnector.Connect(credentials, null);
        }

        /// <summary>
        /// Opens the external setup mutex if it exists and waits in slices, checking _closing
        /// between them. Once acquired, the mutex is released at once, so the method only waits for
        /// the other holder to finish. A missing mutex, a disposed one, or any other exception
        /// (including AbandonedMutexException from WaitOne) is logged and treated as permission to
        /// continue.
        /// </summary>
        private static bool CheckForSetupMutex()
        {
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Waiting on Setup to complete");
            try
            {
                using (Mutex mutex = Mutex.OpenExisting(@"Global\Tallatix Setup Applikation", MutexRights.Synchronize | MutexRights.Modify))
                {
                    // Each wait lasts 5 * 1000 ms, so Close is noticed within about five seconds.
                    while (!mutex.WaitOne(5 * 1000))
                    {
                        if (_closing)
                        {
                            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture,
                                "Shutting down while setup is running");
                            return false;
                        }
                    }

                    mutex.ReleaseMutex();
                    LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Setup is complete");
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Setup is not running at all");
            }
            catch (ObjectDisposedException)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Setup Mutex disposed");
            }
            catch (Exception e)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Setup Mutex exception", e);
            }

            return true;
        }

        /// <summary>
        /// Creates the watcher only once. It reports last-write changes to that single file in
        /// DataPath. DataPath throws when neither registry key exists, and InitialSetup's catch
        /// logs that.
        /// </summary>
        private static void SetupDasiWatcher()
        {
            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "InitialSetup 6");
            if (_dasiWatcher == null)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture,
                    "DasiWatcher watching " + DataPath);
                _dasiWatcher = new FileSystemWatcher
                {
                    Path = DataPath,
                    NotifyFilter = NotifyFilters.LastWrite,
                    Filter = "LX_Dasi.dat"
                };

                _dasiWatcher.Changed += OnDasiFileChanged;
                // Changed events arrive on pool threads, and OnDasiFileChanged serializes them
                // through Mutex.
                _dasiWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Sets static state even though it is an instance method. The order matters: the final
        /// LogOn blocks until the login thread runs DoLogin, and DoLogin reaches
        /// ConfigureProviders, which needs _u0Dictionary and which opens the "global" connection
        /// through the permanent thread and its dictionary. All of these must exist before that
        /// call.
        /// </summary>
        private void SetupEinsteinKernel()
        {
            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "Loading Fragments");
            Instance = SessionInstance.Instance;
            var directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var path = Path.Combine(directoryName, "Fragments");
            path = Path.GetFullPath(path);
            Instance.InitKernel(path);
            Instance.InitContext("Professional");

            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "Initializing Company Manager");
            CompanyManager = Instance.GetManager<ICompanyManager>();

            _providerDictionary = new ConcurrentDictionary<string, IDatabaseProvider>();
            _u0Dictionary = new ConcurrentDictionary<string, string>();

            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "Setup token and connection expiration");
            if (_timer != null)
                _timer.Dispose();
            // Due time and period are both 60,000 ms, so the first expiry check runs one minute
            // after setup and then once a minute.
            _timer = new Timer(OnTimer, null, 1000 * 60, 1000 * 60);

            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "Setup login thread");
            _loginThread = new Thread(LoginThreadMethod) { Name = "Login Thread" };
            _loginThread.Start();

            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "Setup connection thread");
            _permanentConnectionDictionary = new ConcurrentDictionary<string, PermanentConnectioninfo>();
            _permanentConnectionThread = new Thread(PermanentConnectionThreadMethod) { Name = "Open Connection Thread" };
            _permanentConnectionThread.Start();

            // The returned string is discarded. DoLogin starts the database and configures
            // providers before it tries these credentials, so providers and the "global"
            // connection exist even if this logon fails.
            LogOn("fake", "fake"); // pro tests use static Database Connection, updating to new version breaks all tests.
        }

        /// <summary>
        /// Disposes cached company providers, force-closes every user session and permanent
        /// connection, cycles the global provider's connection and then re-reads the USER_ID=0
        /// password onto GlobalProvider.
        /// </summary>
        public static void RestartServices()
        {
            // get rid of all connections
            ClearProviderDictionary();
            ExpireTimedOutObjects(true);
            var provider = GlobalProvider as DatabaseProvider;
            provider.CloseConnection();
            provider.OpenConnection();
            SetUpGlobalProvider();
        }

        /// <summary>
        /// Set by Close and polled by CheckForSetupMutex on the setup task's thread.
        /// </summary>
        private static bool _closing;
        /// <summary>
        /// Ordering: _closing lets a pending setup wait give up, and the StartupMutex round trip
        /// blocks until setup is done. The login queue is then completed and its thread joined
        /// after it drains pending requests. The permanent thread gets a final DisposeAll, then the
        /// providers are disposed. If setup never ran, the thread fields are null and those steps
        /// are skipped.
        /// </summary>
        public virtual void Close()
        {
            _closing = true;
            // Waits for the background setup task to release the mutex, then releases it straight
            // away; it is taken only to wait.
            StartupMutex.WaitOne();
            StartupMutex.ReleaseMutex();
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            LoginRequestQueue.CompleteAdding();
            // GetConsumingEnumerable ends once the queue is completed and empty, so requests still
            // queued are answered before the join returns.
            _loginThread?.Join();

            // tell permanent thread to dispose all permanent connection and then wait for the thread to exit
            if (_permanentConnectionThread != null)
            {
                try
                {
                    // On a second Close the queue is already completed and Add throws
                    // InvalidOperationException; that lands in the catch below and is logged.
                    PermanentConnectionRequestQueue.Add(new DisposeAllPermanentConnectionsRequest());
                    PermanentConnectionRequestQueue.CompleteAdding();
                    _permanentConnectionThread.Join();
                }
                catch (Exception e)
                {
                    //ASP .Net is shutting down all threads to early
                    Console.WriteLine(e);
                    LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture,
                        "on close PermanentConnectionRequestQueue.Add: ", e);
                }
            }

            if (CompanyManager != null)
                CompanyManager.Dispose();
            if (GlobalProvider != null)
            {
                GlobalProvider.Dispose();
                GlobalProvider = null;
            }
            if (_companyProvider != null)
            {
                _companyProvider.Dispose();
                _companyProvider = null;
            }
            // Runs after the permanent connections are gone, which also covers a Close that
            // happens before setup, when the dictionary is still null.
            ClearProviderDictionary();
        }

        /// <summary>
        /// Does nothing before SetupEinsteinKernel creates the dictionary. Otherwise it disposes
        /// every cached company provider and empties the cache, so SetUpCompanyProvider builds a
        /// fresh one on the next request.
        /// </summary>
        private static void ClearProviderDictionary()
        {
            if (_providerDictionary != null)
            {
                foreach (var key in _providerDictionary.Keys)
                {
                    _providerDictionary[key].Dispose();
                }
                _providerDictionary.Clear();
            }
        }

        /// <summary>
        /// When the file shows the state switching from off to on, every permanent connection is
        /// closed. A switch from on to off closes nothing; the "global" connection comes back
        /// through OpenPermanentConnection on the next login.
        /// </summary>
        private static void OnDasiFileChanged(object source, FileSystemEventArgs e)
        {
            try
            {

                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "OnDasiFileChanged()");

                                
                // Mutex is re-entrant for its owning thread, so a nested call on the same thread
                // passes WaitOne. The _inOnChanged flag catches that case, and the early return
                // still releases that extra acquisition in finally. Calls on other threads block
                // here until release, by which time the flag is false again.
                Mutex.WaitOne();
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "got OnDasiFileChanged() mutex");

                // Skips a re-entrant call; the flag is cleared on the normal path and after an
                // exception.
                if (_inOnChanged)
                {
                    return;
                }
                _inOnChanged = true;

                // Waits one second while holding Mutex before the file is read.
                Thread.Sleep(1000 * 1);

                // Only an off-to-on transition triggers closing; if the state was already on, the
                // connections were closed earlier.
                bool oldDasi = DasiRunning;
                CheckDasiRunning();

                if (DasiRunning && !oldDasi)
                {
                    LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "shutting down connections for dasi");
                    // With DasiRunning now true, passing false still closes every permanent
                    // connection.
                    ExpireTimedOutObjects(false);
                }

                _inOnChanged = false;
            }
            catch (Exception ex)
            {
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "Error in OnDasiFileChanged: " + ex);
                _inOnChanged = false;
            }
            finally
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "releasing OnDasiFileChanged() mutex");
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Resets the state to false first, so a missing file or a missing marker counts as off.
        /// The character after the first "Aktiv=" (6 characters long) decides the result: "Aktiv=1"
        /// gives true, and "Aktiv=0" or any other character gives false.
        /// </summary>
        private static void CheckDasiRunning()
        {
            DasiRunning = false;
            string fileName = Path.Combine(DataPath, "LX_Dasi.dat");
            if (File.Exists(fileName))
            {
                string contents = File.ReadAllText(fileName);
                int markerIndex = contents.IndexOf("Aktiv=", StringComparison.Ordinal);
                if (markerIndex >= 0)
                {
                    DasiRunning = contents[markerIndex + 6] == '1';
                }
            }
        }

        /// <summary>
        /// Timer callback, run once a minute on a pool thread. It takes Mutex so expiry never
        /// overlaps a login, a file-change check or CloseForBackup.
        /// </summary>
        private void OnTimer(object state)
        {
            try
            {
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "OnTimer() started");
                
                Mutex.WaitOne();
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "got OnTimer mutex");

                // Uses the default force=false, so only idle connections are closed unless
                // DasiRunning is set.
                ExpireTimedOutObjects();
            }
            finally
            {
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "releasing OnTimer mutex");
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Expires user sessions first, then permanent connections. Each disposal is queued to the
        /// permanent thread and awaited before the next one starts, and the entries are removed
        /// from the dictionary only after every disposal has finished.
        /// </summary>
        private static void ExpireTimedOutObjects(bool force = false)
        {
            ConnectionManager.ExpireTimedOutUserSessions(force);

            // Keep a max of 2 permanent connections, except when dasi is running
            // If too many are closed because of max count, DASI might fail later
            int max = _permanentConnectionDictionary.Count > 2 ? 1 : 60;
            List<string> removals = new List<string>();
            foreach (string connectionName in _permanentConnectionDictionary.Keys)
            {
                PermanentConnectioninfo permanentConnectionInfo = _permanentConnectionDictionary[connectionName];
                // TotalMinutes is fractional, so an idle time of 1.5 minutes exceeds a limit of 1.
                // DasiRunning or force closes every connection regardless of age.
                if ((DasiRunning || force) ||
                    (DateTime.Now - permanentConnectionInfo.LastActiveTime).TotalMinutes > max)
                {
                    var request = new DisposePermanentConnectionRequest { PermanentConnectionName = connectionName };
                    PermanentConnectionRequestQueue.Add(request);
                    // DisposePermanentConnectionRequest sets its result in finally, so this wait
                    // returns even when the dispose fails.
                    request.Result.Task.Wait();
                    removals.Add(connectionName);
                }
            }
            foreach (string connectionName in removals)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "removing permanent connection: {0}",
                                                     connectionName);

                PermanentConnectioninfo value;
                // TryRemove returns false instead of throwing when the entry has already gone, for
                // example after a DisposeAll.
                _permanentConnectionDictionary.TryRemove(connectionName, out value);

            }
        }

        /// <summary>
        /// Dispose(false) returns at once, so finalization never runs Close.
        /// </summary>
        ~DatabaseSessionManager()
        {
            Dispose(false);
        }



        /// <summary>
        /// Connects as the login account to read the stored password of USER_ID=0, decrypts it,
        /// caches it under "0", then switches GlobalProvider to U0 with that password. If the read
        /// or decryption throws, the exception propagates with GlobalProvider still on the login
        /// credentials and "0" still absent.
        /// </summary>
        private static void SetUpGlobalProvider()
        {
            GlobalProvider[DatabaseParameter.UserId] = "_login_";
            GlobalProvider[DatabaseParameter.Password] = Tallatix.Common.Encryption.EncodeString(PasswordCrypter.GetLoginPassword());

            using IDbCommand dbCommand = GlobalProvider.NewCommand();
            dbCommand.CommandText = "SELECT PASSWORD FROM LXG_USER WHERE USER_ID=0";
            using (IDataReader dataReader = dbCommand.ExecuteReader())
            {
                dataReader.Read();
                _u0Dictionary["0"] = PasswordCrypter.DecryptDbPassword(dataReader.GetString(0));
            }
            GlobalProvider[DatabaseParameter.UserId] = "U0";
            GlobalProvider[DatabaseParameter.Password] = _u0Dictionary["0"];
        }

        /// <summary>
        /// Returns the cached provider for the company, building it on first use. Example:
        /// companyId "12" gives database name "F12" and file &lt;DatabasePath&gt;\F12\LxCompany.db.
        /// Any exception other than ApplicationException while decrypting is rethrown and nothing
        /// is cached, so the next call tries again.
        /// </summary>
        internal static IDatabaseProvider SetUpCompanyProvider(string companyId)
        {

            if (!_providerDictionary.TryGetValue(companyId, out IDatabaseProvider ret))
            {
                String databaseName = string.Format(CultureInfo.InvariantCulture, "F{0}", companyId);
                String databaseFile = Path.Combine(DatabasePath, databaseName);
                databaseFile = Path.Combine(databaseFile, "LxCompany.db");

                // Needs _companyProvider from ConfigureProviders, so at least one DoLogin must
                // have run first.
                ret = (IDatabaseProvider)_companyProvider.Clone();
                ret[DatabaseParameter.DatabaseName] = databaseName;
                ret[DatabaseParameter.DatabaseFile] = databaseFile;

                ret[DatabaseParameter.UserId] = "_login_";
                ret[DatabaseParameter.Password] = Tallatix.Common.Encryption.EncodeString(PasswordCrypter.GetLoginPassword());

                // The scope is disposed before the credentials switch to U0, so the password is
                // read over a connection opened with the login account.
                using (var dbConnectionScope = new DatabaseConnectionScope(ret))
                {
                    using var dbCommand = ret.NewCommand();
                    dbCommand.CommandText = "SELECT PASSWORD FROM LXG_USER WHERE USER_ID=0";
                    using (var dataReader = dbCommand.ExecuteReader())
                    {
                        dataReader.Read();
                        string password = dataReader.GetString(0);
                        try
                        {
                            _u0Dictionary[companyId] = PasswordCrypter.DecryptDbPassword(password);
                        }
                        catch (ApplicationException ex)
                        {
                            _u0Dictionary[companyId] = password; // Workaround: Use password as it is, i.e. without decrypting it
                            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Error in SetUpCompanyProvider() we use workaround" + ex, ex);
                        }
                        catch (Exception ex)
                        {
                            LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture,
                                "Error in SetUpCompanyProvider(): " + ex, ex);
                            throw;
                        }
                    }
                }

                ret[DatabaseParameter.UserId] = "U0";
                // Only set after the password is known, so the provider stored in the cache always
                // carries the U0 credentials.
                ret[DatabaseParameter.Password] = _u0Dictionary[companyId];

                _providerDictionary[companyId] = ret;
            }
            return ret;
        }

        /// <summary>
        /// Forwards the change to CompanyManager, which SetupEinsteinKernel assigns; it is null
        /// until setup has run.
        /// </summary>
        public static void SetActiveCompany(string companyId)
        {
            CompanyManager.ActiveCompanyChanged(companyId);
        }

        /// <summary>
        /// A known name only refreshes LastActiveTime, and the provider passed in is ignored. A new
        /// name logs the provider's settings, queues a create request to the permanent thread and
        /// blocks until it finishes, and throws ArgumentException if it reports an error.
        /// </summary>
        internal static void OpenPermanentConnection(string connectionName, IDatabaseProvider databaseProvider)
        {
            if (_permanentConnectionDictionary.ContainsKey(connectionName))
            {
                _permanentConnectionDictionary[connectionName].LastActiveTime = DateTime.Now;
                return;
            }
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "opening permanent connection: " + connectionName);

            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "ServerName: " + databaseProvider[DatabaseParameter.ServerName]);
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "DataSourceName: " + databaseProvider[DatabaseParameter.DataSourceName]);
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "UserId: " + databaseProvider[DatabaseParameter.UserId]);
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "DatabaseName: " + databaseProvider[DatabaseParameter.DatabaseName]);
            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "DatabaseFile: " + databaseProvider[DatabaseParameter.DatabaseFile]);

            var request = new CreatePermanentConnectionRequest
            {
                PermanentConnectionName = connectionName,
                ProviderForPermanentConnection = databaseProvider
            };
            PermanentConnectionRequestQueue.Add(request);
            //thread pool without task returns as soon the call is start being processed
            string errormessage = request.Result.Task.GetAwaiter().GetResult();
            // Null or empty means the connection was created.
            if (!String.IsNullOrEmpty(errormessage))
            {
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "Error opening permanent connection " + connectionName + ": " + errormessage);
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "ServerName: " + databaseProvider[DatabaseParameter.ServerName]);
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "DataSourceName: " + databaseProvider[DatabaseParameter.DataSourceName]);
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "UserId: " + databaseProvider[DatabaseParameter.UserId]);
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "DatabaseName: " + databaseProvider[DatabaseParameter.DatabaseName]);
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "DatabaseFile: " + databaseProvider[DatabaseParameter.DatabaseFile]);
                throw new ArgumentException("Permanent connection " + connectionName + " could not be opened");
            }
        }

        /// <summary>
        /// Runs every queued request in order until Close completes the queue and it drains.
        /// </summary>
        private void PermanentConnectionThreadMethod()
        {
            foreach (var request in PermanentConnectionRequestQueue.GetConsumingEnumerable())
            {
                request.Execute();
            }
        }

        /// <summary>
        /// Holds Mutex for the whole blocking wait, so no expiry, file-change check or backup close
        /// can run in the middle of a login. It returns "dasi active" without queuing while
        /// DasiRunning is set. The login thread must already be running, or the wait below never
        /// ends.
        /// </summary>
        internal static string LogOn(string user, string password)
        {
            try
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "Login user: " + user);

                Mutex.WaitOne();
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "got login mutex");

                if (DasiRunning)
                {
                    return "dasi active";
                }

                var request = new LoginRequest { LoginUser = user, LoginPassword = password };
                LoginRequestQueue.Add(request);
                return request.LoginResult.Task.GetAwaiter().GetResult();
            }
            finally
            {
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "releasing login mutex");
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The single consumer of LoginRequestQueue. DoLogin converts failures into result strings,
        /// so the waiting LogOn receives a string rather than an exception.
        /// </summary>
        private void LoginThreadMethod()
        {
            foreach (var request in LoginRequestQueue.GetConsumingEnumerable())
            {
                var userId = DoLogin(request.LoginUser, request.LoginPassword);
                request.LoginResult.SetResult(userId);
            }
        }


        /// <summary>
        /// Starts the database and configures providers, logs off, logs on with the given
        /// credentials only to read the user id, logs off again and reconfigures providers. A user
        /// id of 5 is returned as "5". A bad user name or password gives an empty string after the
        /// "global" connection is reopened; any other error gives "db_error".
        /// </summary>
        private static string DoLogin(string user, string password)
        {
            LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "starting DoLogin()");

            MainThreadId = Thread.CurrentThread.ManagedThreadId;

            int userId;
            try
            {
                // The kernel needs the server name and database path in its information block
                // before StartDatabase is called.
                Instance.Information.DatabaseInformation[DatabaseInformationParameter.ServerName] = ServerName;
                Instance.Information.Paths[PathParameter.DataSource] = DatabasePath;

                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "ServerName: " + ServerName);
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "DatabasePath: " + DatabasePath);

				((ILogOn) Instance).StartDatabase();
                // Providers and the "global" connection are in place before the user logon is
                // attempted, so they exist even when that logon fails.
                ConfigureProviders();

                ((ILogOn)Instance).LogOff();

				((ILogOn)Instance).LogOn(user, password);
                userId = Instance.User.Id;
                ((ILogOn)Instance).LogOff();
                // Runs after LogOff. The "global" entry normally still exists, so
                // OpenPermanentConnection only refreshes its timestamp.
                ConfigureProviders();
            }
            catch (KeyNotFoundException)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "bad user name");
                ((ILogOn)Instance).LogOff();
                // Puts the U0 credentials back on GlobalProvider and makes sure the "global"
                // connection is present after the failed logon.
                ReopenPermanentConnectionOnLoginFailure();

                return string.Empty;
            }
            catch (AuthenticationException)
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "bad password");
                ((ILogOn)Instance).LogOff();
                ReopenPermanentConnectionOnLoginFailure();

                return string.Empty;
            }
            catch (Exception ex)
            {
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "Error in DoLogin(): " + ex, ex);
                try
                {
                    ((ILogOn)Instance).LogOff();
                }
                catch (Exception)
                {
                    // ignored
                }
                // Unlike the two credential failures above, this path does not reopen the "global"
                // connection.
                return "db_error";
            }

            LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "DoLogin() returning user Id: " + userId);

            return userId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Does nothing until the USER_ID=0 password has been cached under "0". If "global" is
        /// already open, OpenPermanentConnection only refreshes its timestamp.
        /// </summary>
        private static void ReopenPermanentConnectionOnLoginFailure()
        {
            if (!_u0Dictionary.ContainsKey("0")) //if user U0 does not exist this will be fixed later and new database connection will be opened
            {
                return;
            }
            GlobalProvider[DatabaseParameter.UserId] = "U0";
            GlobalProvider[DatabaseParameter.Password] = _u0Dictionary["0"];
            OpenPermanentConnection("global", GlobalProvider);
        }

        /// <summary>
        /// Gets a new GlobalProvider and a new company template from the entity context, using the
        /// names in the kernel's database information. It reads the USER_ID=0 password only the
        /// first time, when "0" is not yet cached.
        /// </summary>
        private static void ConfigureProviders()
        {
            IEntityContext entityContext = Instance.Context;
            var databaseInformation = Instance.Information.DatabaseInformation;


            GlobalProvider = entityContext.GetProviderInstance(databaseInformation[DatabaseInformationParameter.GlobalProviderName]);
            GlobalProvider[DatabaseParameter.ServerName] = databaseInformation[DatabaseInformationParameter.ServerName];
            GlobalProvider[DatabaseParameter.DataSourceName] = databaseInformation[DatabaseInformationParameter.DataSourceParameter];
            GlobalProvider[DatabaseParameter.DatabaseName] = databaseInformation[DatabaseInformationParameter.GlobalDatabaseName];
            if (!_u0Dictionary.ContainsKey("0"))
            {
                SetUpGlobalProvider(); // presumes DatabaseName is set on globalProvider so needs to happen after
            }

            // The template's user, password, database name and file are left empty;
            // SetUpCompanyProvider fills them in each clone.
            _companyProvider = entityContext.GetProviderInstance(databaseInformation[DatabaseInformationParameter.CompanyProviderName]);

            _companyProvider[DatabaseParameter.ServerName] = databaseInformation[DatabaseInformationParameter.ServerName];
            _companyProvider[DatabaseParameter.DataSourceName] = databaseInformation[DatabaseInformationParameter.DataSourceParameter];
            _companyProvider[DatabaseParameter.UserId] = string.Empty;
            _companyProvider[DatabaseParameter.Password] = string.Empty;
            _companyProvider[DatabaseParameter.DatabaseName] = string.Empty;
            _companyProvider[DatabaseParameter.DatabaseFile] = string.Empty;

            // When "global" already exists, this only updates its activity time, and the provider
            // instance just created is not used for that connection.
            OpenPermanentConnection("global", GlobalProvider); // otherwise it closes between calls
        }


        #region Registry access
        /// <summary>
        /// Read once from the registry and cached. The default literal assigned first is replaced
        /// by the registry value before returning, and if that value is missing the field becomes
        /// null again, so the next access reads the registry again.
        /// </summary>
        private static string ServerName
        {
            get
            {
                if (_serverName == null)
                {
                    _serverName = "LXDBEZ";
                    using (RegistryKey registryKey = Registry.LocalMachine)
                    {
                        const string professionalKeyPath = @"SOFTWARE\Tallatix\Tallatix professional";
                        using (RegistryKey professionalKey = registryKey.OpenSubKey(professionalKeyPath))
                        {
                            _serverName = (string)professionalKey.GetValue("EngineName");
                            return _serverName;
                        }
                    }
                }
                return _serverName;
            }
        }

        /// <summary>
        /// Uses the professional key's database value if that key exists. Otherwise it uses the
        /// server key's root value plus "Datenbank", for example &lt;root&gt;\Datenbank. It throws
        /// ArgumentException when neither key exists. After the first successful read the value is
        /// cached.
        /// </summary>
        private static string DatabasePath
        {
            get
            {
                if (_databasePath == null)
                {
                    //Try Tallatix professional for VisualStudio Tests, otherwise Tallatix Server in UseProduksi
                    using (RegistryKey tallatixProfessionalHklm = Registry.LocalMachine)
                    {
                        const string professionalKeyPath = @"SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse";
                        RegistryKey registryKey = tallatixProfessionalHklm.OpenSubKey(professionalKeyPath);
                        if (registryKey != null)
                        {
                            _databasePath = (string)registryKey.GetValue("Datenbank");
                        }
                        else
                        {
                            const string serverKeyPath = @"SOFTWARE\Tallatix\Server\Verzeichnisse";
                            registryKey = tallatixProfessionalHklm.OpenSubKey(serverKeyPath);

                            if (registryKey == null)
                            {
                                throw new ArgumentException("Reg Path doesn't exist");
                            }

                            _databasePath = (string)registryKey.GetValue("DatenRoot");
                            _databasePath = Path.Combine(_databasePath, "Datenbank");
                        }
                        registryKey.Close();
                    }
                }
                return _databasePath;
            }
        }

        /// <summary>
        /// Same lookup as DatabasePath but for the data folder: the professional key's value, or
        /// the server root plus "Daten". It throws InvalidOperationException when neither key
        /// exists.
        /// </summary>
        internal static string DataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    using (RegistryKey registryKey = Registry.LocalMachine)
                    {
                        const string professionalKeyPath = @"SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse";
                        RegistryKey directoriesKey = registryKey.OpenSubKey(professionalKeyPath);
                        if (directoriesKey != null)
                        {
                            _dataPath = (string)directoriesKey.GetValue("Daten");
                        }
                        else
                        {
                            const string serverKeyPath = @"SOFTWARE\Tallatix\Server\Verzeichnisse";
                            directoriesKey = registryKey.OpenSubKey(serverKeyPath);
                            if (directoriesKey == null)
                            {
                                throw new InvalidOperationException("Reg Path doesn't exist");
                            }
                            _dataPath = (string)directoriesKey.GetValue("DatenRoot");
                            _dataPath = Path.Combine(_dataPath, "Daten");
                        }
                        directoriesKey.Close();
                    }
                }
                return _dataPath;
            }
        }
        #endregion
        /// <summary>
        /// Closes every permanent connection for a backup by forcing DasiRunning on for the
        /// duration of ExpireTimedOutObjects and then turning it off again. If the state was
        /// already on, nothing is done. Errors are logged and not rethrown. Mutex is held
        /// throughout, so no login can reopen a connection in the meantime.
        /// </summary>
        public static void CloseForBackup()
        {
            try
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "CloseForBackup()");

                Mutex.WaitOne();
                LoggingFW.Log<DatabaseSessionManager>.Debug(CultureInfo.InvariantCulture, "got CloseForBackup() mutex");

                bool oldDasi = DasiRunning;
                DasiRunning = true; // gets randomly overridden by EXPORTER.EXE(?) writing to p:\lx\e.56.99.01\doc\dasi\lx_dasi.dat

                // DasiRunning was just set to true, so this reduces to !oldDasi.
                if (DasiRunning && !oldDasi)
                {
                    LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "shutting down connections for dasi");
                    ExpireTimedOutObjects(false);
                    DasiRunning = false; // gets randomly overridden by EXPORTER.EXE(?) writing to p:\lx\e.56.99.01\doc\dasi\lx_dasi.dat

                }
            }
            catch (Exception ex)
            {
                LoggingFW.Log<DatabaseSessionManager>.Error(CultureInfo.InvariantCulture, "Error in CloseForBackup: " + ex);
            }
            finally
            {
                LoggingFW.Log<DatabaseSessionManager>.Info(CultureInfo.InvariantCulture, "releasing CloseForBackup() mutex");
                Mutex.ReleaseMutex();
            }

        }
        /// <summary>
        /// Standard dispose pattern; suppressing finalization makes the finalizer's no-op path
        /// unnecessary.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose reaches Close, and it does so at most once per instance.
        /// Because the state is static, disposing any one instance shuts down the threads,
        /// connections and providers shared by all instances.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (!_isDisposed)
            {
                Close();
                _isDisposed = true;
            }
        }
    }
}
