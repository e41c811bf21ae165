/*
 * Sets up database access for a background thread. It clones the global database provider, makes
 * the clone the current entity context's provider and opens a permanent "global" connection on it.
 * Dispose releases the connection scope before the entity context scope.
 */
using System;
using Lannetra.Service.Intranet.Connection;
using Valvavel.Core.Persistence;

namespace Lannetra.Service.Intranet.Absence
{
    /// <summary>
    /// Scope to be used in background threads
    /// </summary>
    internal class GlobalOnlyThreadScope : IDisposable
    {
        private readonly DatabaseConnectionScope _globalConnection;
        private readonly EntityContextScope _contextScope = new EntityContextScope();

        public GlobalOnlyThreadScope()
        {
            // Without a global provider only the entity context scope is created, and Dispose then
            // only disposes that scope.
            if (DatabaseSessionManager.GlobalProvider == null)
                return;
            IDatabaseProvider globalNew = (IDatabaseProvider)DatabaseSessionManager.GlobalProvider.Clone();
            EntityContextScope.Current.SetProviderInstance(globalNew);
            DatabaseSessionManager.OpenPermanentConnection("global", globalNew);
            this._globalConnection = new DatabaseConnectionScope(globalNew);
        }

        public void Dispose()
        {
            if (this._globalConnection != null)
                this._globalConnection.Dispose();
            if (this._contextScope == null)
                return;
            this._contextScope.Dispose();
        }
    }
}
