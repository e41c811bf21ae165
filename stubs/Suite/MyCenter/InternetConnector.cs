// Stands in for the suite's relay connector (kernel service IInternetConnector): records which tenant is connected.
using System;
using System.Globalization;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Tallatix.BusinessComponents.Core.Objects
{
    public interface IInternetConnector
    {
        void Connect(InternetRelayCredentials credentials, IProgress<string> progress);
        void DeleteSubscriptionFromServiceBus(InternetRelayCredentials credentials);
    }

    public class InternetConnector : IInternetConnector
    {
        /// <summary>Tenant the relay is connected for (null: none).</summary>
        public static string ConnectedTenantId { get; private set; }

        public void Connect(InternetRelayCredentials credentials, IProgress<string> progress)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.TenantId))
                throw new ArgumentException("Keine Zugangsdaten mit Mandant.");
            progress?.Report("Verbinde mit myCenter (Mandant " + credentials.TenantId + ")...");
            ConnectedTenantId = credentials.TenantId;
            Log<InternetConnector>.Info(CultureInfo.InvariantCulture, "relay connected for tenant {0}", credentials.TenantId);
            progress?.Report("\t...verbunden.\r\n");
        }

        public void DeleteSubscriptionFromServiceBus(InternetRelayCredentials credentials)
        {
            if (credentials != null && credentials.TenantId == ConnectedTenantId)
            {
                ConnectedTenantId = null;
                Log<InternetConnector>.Info(CultureInfo.InvariantCulture, "relay subscription deleted for tenant {0}", credentials.TenantId);
            }
        }
    }
}
