// Stand-in for the suite's session and kernel: one process-wide session that logs users on against LXG_USER,
// hands out managers and kernel services, and resolves provider names through the current thread's scopes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;

namespace Tallatix.BusinessComponents.Core.Objects
{
    public enum DatabaseInformationParameter { ServerName, DataSourceParameter, GlobalDatabaseName, GlobalProviderName, CompanyProviderName }

    public enum PathParameter { DataSource }

    public interface ISessionInstance
    {
        Kernel Kernel { get; }
        IEntityContext Context { get; }
        SessionUser User { get; }
        SessionInformation Information { get; }
        T GetManager<T>();
        void InitKernel(string fragmentsDirectory);
        void InitContext(string contextName);
        void FastUserSwitch(int userId, string userName);
    }

    public interface ILogOn
    {
        void StartDatabase();
        void LogOn(string userName, string password);
        void LogOff();
    }

    public class SessionUser
    {
        public int Id { get; set; }
    }

    public class ParameterTable<TKey>
    {
        private readonly ConcurrentDictionary<TKey, string> _values = new ConcurrentDictionary<TKey, string>();

        public string this[TKey key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }
    }

    public class SessionInformation
    {
        public ParameterTable<DatabaseInformationParameter> DatabaseInformation { get; } = new ParameterTable<DatabaseInformationParameter>();
        public ParameterTable<PathParameter> Paths { get; } = new ParameterTable<PathParameter>();
    }

    /// <summary>Finds the one class of the stand-in that implements a requested interface.</summary>
    public class Kernel
    {
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public T GetService<T>() => (T)_services.GetOrAdd(typeof(T), Create);

        internal static object Create(Type type) => Activator.CreateInstance(
            typeof(Kernel).Assembly.GetTypes().Single(t => !t.IsAbstract && !t.IsInterface && type.IsAssignableFrom(t)));
    }

    public sealed class SessionInstance : ISessionInstance, ILogOn, IEntityContext
    {
        private readonly ConcurrentDictionary<string, IDatabaseProvider> _providers = new ConcurrentDictionary<string, IDatabaseProvider>();

        private SessionInstance()
        {
            Information.DatabaseInformation[DatabaseInformationParameter.GlobalProviderName] = "Global";
            Information.DatabaseInformation[DatabaseInformationParameter.CompanyProviderName] = "Company";
            Information.DatabaseInformation[DatabaseInformationParameter.GlobalDatabaseName] = "LEXGLOBAL";
            Information.DatabaseInformation[DatabaseInformationParameter.DataSourceParameter] = "SQLite";
        }

        public static ISessionInstance Instance { get; } = new SessionInstance();

        public Kernel Kernel { get; private set; }
        public IEntityContext Context => this;
        public SessionUser User { get; private set; }
        public SessionInformation Information { get; } = new SessionInformation();

        public T GetManager<T>() => (T)Kernel.Create(typeof(T));

        public void InitKernel(string fragmentsDirectory) => Kernel = new Kernel();

        public void InitContext(string contextName) { }

        public void FastUserSwitch(int userId, string userName) => User = new SessionUser { Id = userId };

        /// <summary>The provider a scope of this thread set for the name, else the session's own provider of that name.</summary>
        public IDatabaseProvider GetProviderInstance(string providerName) =>
            EntityContextScope.Find(providerName) ?? _providers.GetOrAdd(providerName, name => new DatabaseProvider(name));

        public void StartDatabase()
        {
            if (!Directory.Exists(Information.Paths[PathParameter.DataSource]))
            {
                throw new DirectoryNotFoundException("database folder not found: " + Information.Paths[PathParameter.DataSource]);
            }
        }

        /// <summary>Unknown user: KeyNotFoundException; wrong password: AuthenticationException.</summary>
        public void LogOn(string userName, string password)
        {
            var user = StandIn.Db.Query<LogOnUser>("Global", "SELECT USER_ID, PASSWORD FROM LXG_USER WHERE USER_NAME = @p0 AND USER_ID <> 0", userName).FirstOrDefault();
            if (user == null) throw new KeyNotFoundException("unknown user " + userName);
            if (user.Password != PasswordCrypter.HashUserPassword(password)) throw new AuthenticationException("wrong password");
            User = new SessionUser { Id = user.UserId };
        }

        public void LogOff() => User = null;

        private class LogOnUser
        {
            public int UserId { get; set; }
            public string Password { get; set; }
        }
    }
}

namespace Tallatix.BusinessComponents.Core.Objects.Interfaces.v3
{
    internal static class NamespaceMarker { }
}

namespace Tallatix.BusinessComponents.Core.Objects.SessionContext
{
    internal static class NamespaceMarker { }
}
