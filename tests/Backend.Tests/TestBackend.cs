using System;
using System.IO;
using System.Text.RegularExpressions;
using Lannetra.Service.Intranet.Absence;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Travel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The service as the start command joins it, over a stand-in installation in a temporary folder, started once per test run.
    /// </summary>
    public static class TestBackend
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly DatabaseSessionManager SessionManager;
        public static readonly AbsenceManager Absence;
        public static readonly TravelManager Travel;

        static TestBackend()
        {
            StandIn.Installation.EnsureCreated(Root, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql"));
            SessionManager = new DatabaseSessionManager();
            Absence = new AbsenceManager();
            Travel = new TravelManager();
        }

        public static string DataPath => Path.Combine(Root, "Daten");

        public static string DatabasePath => Path.Combine(Root, "Datenbank");

        /// <summary>Runs SQL on the global database of the installation and returns the first value.</summary>
        public static object GlobalScalar(string sql) => Scalar(Path.Combine(DatabasePath, "LEXGLOBAL.db"), sql);

        /// <summary>Runs SQL on the database of company 1 and returns the first value.</summary>
        public static object CompanyScalar(string sql) => Scalar(Path.Combine(DatabasePath, "F1", "LxCompany.db"), sql);

        private static object Scalar(string databaseFile, string sql)
        {
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + databaseFile))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>Makes the session look idle for the given hours.</summary>
        public static void SetIdle(string token, double hours)
        {
            typeof(UserInfo).GetProperty("LastActiveTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(ConnectionManager.UserDictionary[token], DateTime.Now.AddHours(-hours));
        }

        /// <summary>
        /// Calls the manager's WCF host as a client would. Host and client run on a thread of their own: Mono's WCF leaves a
        /// finished transaction scope on the thread that opens a host or channel.
        /// </summary>
        private static int _wcfPort = 9110;

        public static TResult Wcf<TContract, TResult>(Func<TContract, TResult> call)
        {
            object manager = typeof(TContract) == typeof(IAbsenceManager) ? (object)Absence : Travel;
            string address = "http://localhost:" + System.Threading.Interlocked.Increment(ref _wcfPort) + "/" + typeof(TContract).Name;
            TResult result = default(TResult);
            Exception error = null;
            var thread = new System.Threading.Thread(() =>
            {
                var host = Lannetra.Service.Intranet.Program.StartHost(manager, typeof(TContract), address);
                var factory = new System.ServiceModel.ChannelFactory<TContract>(new System.ServiceModel.BasicHttpBinding(), address);
                try
                {
                    result = call(factory.CreateChannel());
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    factory.Abort();
                    host.Close();
                }
            });
            thread.Start();
            thread.Join();
            if (error != null) throw new AggregateException(error);
            return result;
        }

        /// <summary>Logs the user in through the login URL and returns the session token ("" when refused).</summary>
        public static string Login(ConnectionManager manager, string user, string password)
        {
            string json = manager.WebGet("/login/" + user + "?password=" + Uri.EscapeDataString(password));
            return Regex.Match(json, "\"Token\":\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
