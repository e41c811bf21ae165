// Stand-in for the suite's persistence layer: providers that run real SQL on the SQLite file their parameters name,
// connection scopes, and the per-thread entity context that decides which provider a name stands for.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Valvavel.Core.Persistence
{
    public enum DatabaseParameter { DatabaseName, DatabaseFile, UserId, Password, ServerName, DataSourceName, Folder, ConnectString }

    public interface IDatabaseProvider : ICloneable, IDisposable
    {
        string this[DatabaseParameter key] { get; set; }
        IDbCommand NewCommand(string commandText = null);
    }

    public interface IEntityContext
    {
        IDatabaseProvider GetProviderInstance(string providerName);
    }

    /// <summary>Opens the provider's connection for the scope's lifetime; the provider closes it when it is disposed.</summary>
    public class DatabaseConnectionScope : IDisposable
    {
        public DatabaseConnectionScope(IDatabaseProvider provider)
        {
            ((Runtime.DatabaseProvider)provider).OpenConnection();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Providers set here stand for their name on this thread until the scope is disposed.</summary>
    public class EntityContextScope : IDisposable
    {
        [ThreadStatic] private static EntityContextScope _current;
        private readonly EntityContextScope _outer;
        private readonly Dictionary<string, IDatabaseProvider> _providers = new Dictionary<string, IDatabaseProvider>();

        public EntityContextScope()
        {
            _outer = _current;
            _current = this;
        }

        public static EntityContextScope Current => _current;

        public void SetProviderInstance(IDatabaseProvider provider)
        {
            _providers[((Runtime.DatabaseProvider)provider).Name] = provider;
        }

        internal static IDatabaseProvider Find(string providerName)
        {
            for (var scope = _current; scope != null; scope = scope._outer)
            {
                if (scope._providers.TryGetValue(providerName, out var provider)) return provider;
            }
            return null;
        }

        public void Dispose()
        {
            if (_current == this) _current = _outer;
        }
    }
}

namespace Valvavel.Core.Persistence.Runtime
{
    public class DatabaseProvider : IDatabaseProvider
    {
        private readonly Dictionary<DatabaseParameter, string> _values;
        private SqliteConnection _connection;

        public DatabaseProvider(string name) : this(name, new Dictionary<DatabaseParameter, string>())
        {
        }

        private DatabaseProvider(string name, Dictionary<DatabaseParameter, string> values)
        {
            Name = name;
            _values = values;
        }

        /// <summary>"Global" or "Company": the name the entity context hands the provider out under.</summary>
        public string Name { get; }

        public string this[DatabaseParameter key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set
            {
                if ((key == DatabaseParameter.DatabaseName || key == DatabaseParameter.DatabaseFile) && this[key] != value) CloseConnection();
                _values[key] = value;
            }
        }

        /// <summary>The file the parameters name: DatabaseFile, else DatabaseName.db in the installation's database folder.</summary>
        private string FilePath => string.IsNullOrEmpty(this[DatabaseParameter.DatabaseFile])
            ? Path.Combine(StandIn.Installation.DatabasePath, this[DatabaseParameter.DatabaseName] + ".db")
            : this[DatabaseParameter.DatabaseFile];

        public object Clone() => new DatabaseProvider(Name, new Dictionary<DatabaseParameter, string>(_values));

        public void OpenConnection()
        {
            if (_connection != null) return;
            string file = FilePath;
            if (!File.Exists(file)) throw new FileNotFoundException("database not found", file);
            var connection = new SqliteConnection("Data Source=" + file);
            // Mono's WCF leaves a finished transaction scope on its threads; the connection must not look at it.
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                connection.Open();
            }
            using (var command = connection.CreateCommand())
            {
                // The global database is reachable as LEXGLOBAL from every connection, as the suite's queries expect.
                command.CommandText = "PRAGMA busy_timeout = 10000; ATTACH DATABASE @file AS LEXGLOBAL";
                command.Parameters.Add(new SqliteParameter("@file", Path.Combine(StandIn.Installation.DatabasePath, "LEXGLOBAL.db")));
                command.ExecuteNonQuery();
            }
            _connection = connection;
        }

        public void CloseConnection()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public IDbCommand NewCommand(string commandText = null)
        {
            OpenConnection();
            var command = _connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }

        public void Dispose() => CloseConnection();
    }

    /// <summary>Stand-in for the suite's password handling: user passwords are kept as SHA-256 hashes, database passwords base64 encoded.</summary>
    public static class PasswordCrypter
    {
        public static string GetLoginPassword() => "login";

        public static string DecryptDbPassword(string encrypted)
        {
            try
            {
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));
            }
            catch (FormatException ex)
            {
                throw new ApplicationException("database password is not encrypted", ex);
            }
        }

        public static string HashUserPassword(string password)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
