// Stands in for the suite's global-database options manager (product licences, myCenter relay credentials, encryption data).
using System;
using System.Linq;
using StandIn;

namespace Lannetra.AbsentTimes.Internal.Generated.Lx
{
    public interface ILexglobaldboptionsEntityManager : IDisposable
    {
        InternetRelayCredentials GetInternetRelayCredentials();
        InternetRelayCredentials GetInternetRelayCredentialsNew();
        void SetInternetRelayCredentialsNew(InternetRelayCredentials credentials);
        bool IsProductLicenced(string product);
        bool IsProductInstalled(string product);
        void SetMyCenterEncryptionData(MyCenterEncryptionData data);
        MyCenterEncryptionData GetMyCenterEncryptionData();
    }

    public class LexglobaldboptionsEntityManager : ILexglobaldboptionsEntityManager
    {
        private class EncryptionRow
        {
            public string EncKey { get; set; }
            public string AuthKey { get; set; }
            public long Version { get; set; }
        }

        // licence checks stay in force
        public bool IsProductLicenced(string product) => false;

        public bool IsProductInstalled(string product) => false;

        public InternetRelayCredentials GetInternetRelayCredentials() => Read("old");

        public InternetRelayCredentials GetInternetRelayCredentialsNew() => Read("new");

        public void SetInternetRelayCredentialsNew(InternetRelayCredentials credentials)
        {
            Db.Execute("Global", "INSERT OR REPLACE INTO RELAY_CREDENTIALS (KIND, TENANT_ID) VALUES (@p0, @p1)", "new", credentials?.TenantId);
        }

        public void SetMyCenterEncryptionData(MyCenterEncryptionData data)
        {
            Db.Execute("Global", "INSERT OR REPLACE INTO MYCENTER_ENCRYPTION_DATA (ID, ENC_KEY, AUTH_KEY, VERSION) VALUES (1, @p0, @p1, @p2)",
                Convert.ToBase64String(data.Key), Convert.ToBase64String(data.AuthKey), data.Version);
        }

        public MyCenterEncryptionData GetMyCenterEncryptionData()
        {
            var row = Db.Query<EncryptionRow>("Global", "SELECT ENC_KEY, AUTH_KEY, VERSION FROM MYCENTER_ENCRYPTION_DATA WHERE ID = 1").FirstOrDefault();
            return row == null ? null : new MyCenterEncryptionData
            {
                Key = Convert.FromBase64String(row.EncKey), AuthKey = Convert.FromBase64String(row.AuthKey), Version = row.Version
            };
        }

        private static InternetRelayCredentials Read(string kind)
        {
            return Db.Query<InternetRelayCredentials>("Global", "SELECT TENANT_ID FROM RELAY_CREDENTIALS WHERE KIND = @p0", kind).FirstOrDefault();
        }

        public void Dispose()
        {
        }
    }
}
