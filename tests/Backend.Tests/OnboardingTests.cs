using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.Encryption;
using Lannetra.Service.Intranet.SecureHttp;
using StandIn.Cloud;
using Tallatix.BusinessComponents.Core.Objects;
using Xunit;

namespace Backend.Tests
{
    /// <summary>myCenter onboarding (issue 9): relay credentials, encryption keys, connection at start.</summary>
    public class OnboardingTests
    {
        /// <summary>The cloud stand-in of stubs/Cloud at WebConnectionString, over a folder of tenants (a new one unless given).</summary>
        private static CloudServer StartCloud(string folder = null)
        {
            // Without a folder, each cloud gets a fresh GUID-named folder and so knows no tenants;
            // passing the same folder twice lets a second cloud keep the tenants of the first.
            var cloud = new CloudServer(SecureHttpImpl.WebConnectionString, folder ?? Path.Combine(TestBackend.Root, "cloud-" + Guid.NewGuid().ToString("N")));
            cloud.Start();
            return cloud;
        }

        /// <summary>A cloud that answers every request with 500.</summary>
        private static HttpListener StartFailingCloud()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(SecureHttpImpl.WebConnectionString);
            listener.Start();
            // Serves until the listener is disposed, at which point GetContext throws and the loop
            // returns.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            });
            return listener;
        }

        /// <summary>
        /// One login shared by every test, made at first use.
        /// </summary>
        private static readonly Lazy<string> Token = new Lazy<string>(() => TestBackend.Login(TestBackend.Absence, "anna", "Anna2024"));

        /// <summary>No credentials, no keys, nothing connected.</summary>
        private static void Reset()
        {
            TestBackend.GlobalScalar("DELETE FROM RELAY_CREDENTIALS");
            ForgetKeys();
            // Disconnects whichever tenant is connected now;
            // StartOnboardingAnswersOkAndDeleteSubscriptionDisconnects shows this leaves
            // ConnectedTenantId null.
            TestBackend.Absence.DeleteSubscriptionFromAzureServiceBus(new InternetRelayCredentials { TenantId = InternetConnector.ConnectedTenantId });
        }

        /// <summary>No stored keys, none cached.</summary>
        private static void ForgetKeys()
        {
            TestBackend.GlobalScalar("DELETE FROM MYCENTER_ENCRYPTION_DATA");
            // Clears the private static cache by reflection, since otherwise it could still hold
            // keys whose rows were just deleted.
            typeof(EncryptionDataPersister).GetField("_cachedEncryptionData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void SetCredentials(string kind, string tenantId)
        {
            using (new RequestScope(Token.Value))
            {
                // The tests store kind "old" or "new"; reading prefers "new" ones with a tenant,
                // as ReadCredentialsGivesNewOnesWhenTheyHaveATenantElseOldOnes checks.
                StandIn.Db.Execute("Global", "INSERT OR REPLACE INTO RELAY_CREDENTIALS (KIND, TENANT_ID) VALUES (@p0, @p1)", kind, tenantId);
            }
        }

        private static void AssertKeysStoredAndRegistered(CloudServer cloud, string tenantId)
        {
            MyCenterEncryptionData registered = cloud.Tenants[tenantId];
            // The encryption key must be 32 bytes, and both keys must be stored in base64 exactly
            // as the cloud registered them.
            Assert.Equal(32, registered.Key.Length);
            Assert.Equal(Convert.ToBase64String(registered.Key), TestBackend.GlobalScalar("SELECT ENC_KEY FROM MYCENTER_ENCRYPTION_DATA"));
            Assert.Equal(Convert.ToBase64String(registered.AuthKey), TestBackend.GlobalScalar("SELECT AUTH_KEY FROM MYCENTER_ENCRYPTION_DATA"));
        }

        /// <summary>Runs the start's background setup again and waits until it is done.</summary>
        private static async Task RunInitialSetup()
        {
            // Setting the private static _isFirstTime back to 1 lets InitialSetup do its
            // first-time work again.
            typeof(DatabaseSessionManager).GetField("_isFirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            var scheduler = new ConcurrentExclusiveSchedulerPair();
            // Task.Factory.StartNew without a scheduler uses TaskScheduler.Current, so work the
            // setup queues that way also lands on this exclusive scheduler. Complete followed by
            // awaiting Completion therefore waits for all of it, not only for InitialSetup to
            // return.
            await Task.Factory.StartNew(TestBackend.SessionManager.InitialSetup, CancellationToken.None, TaskCreationOptions.None, scheduler.ExclusiveScheduler);
            scheduler.Complete();
            await scheduler.Completion;
        }

        /// <summary>
        /// With nothing stored, creation registers exactly one tenant at the cloud and returns it.
        /// It also stores the tenant as kind 'new', stores and registers its keys, and connects to
        /// it.
        /// </summary>
        [Fact]
        public void CreateCredentialsRegistersTenantAndKeysAndConnects()
        {
            Reset();
            using (var cloud = StartCloud())
            {
                InternetRelayCredentials credentials = TestBackend.Absence.CreateInternetRelayCredentials(Token.Value);

                string tenant = Assert.Single(cloud.Tenants.Keys);
                Assert.Equal(tenant, credentials.TenantId);
                Assert.Equal(tenant, TestBackend.GlobalScalar("SELECT TENANT_ID FROM RELAY_CREDENTIALS WHERE KIND = 'new'"));
                AssertKeysStoredAndRegistered(cloud, tenant);
                Assert.Equal(tenant, InternetConnector.ConnectedTenantId);
            }
        }

        /// <summary>
        /// Stored 'new' credentials are returned unchanged and the cloud registers nothing. The
        /// connection to the stored tenant lasts beyond the cloud's disposal.
        /// </summary>
        [Fact]
        public void CreateCredentialsWithStoredOnesReturnsThemAndConnects()
        {
            Reset();
            SetCredentials("new", "bestand-1");
            using (var cloud = StartCloud())
            {
                Assert.Equal("bestand-1", TestBackend.Travel.CreateInternetRelayCredentials(Token.Value).TenantId);
                Assert.Empty(cloud.Tenants);
            }
            Assert.Equal("bestand-1", InternetConnector.ConnectedTenantId);
        }

        [Fact]
        public void CreateCredentialsWithCloudErrorEndsInNullAndFailedProgress()
        {
            Reset();
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Progress is written to the console, possibly from another thread, so it is captured
            // through a synchronized writer.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                using (StartFailingCloud())
                {
                    Assert.Null(TestBackend.Absence.CreateInternetRelayCredentials(Token.Value));
                }
                // Polls at most 100 times 50 ms, about 5 seconds, because the failure message can
                // appear after the call has returned.
                for (int i = 0; i < 100 && !output.ToString().Contains("fehlgeschlagen"); i++)
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // Restores the real console even if the wait throws.
                Console.SetOut(console);
            }
            Assert.Contains("callback " + Token.Value + ": \t...fehlgeschlagen", output.ToString());
            Assert.Null(InternetConnector.ConnectedTenantId);
            // After the failure nothing is connected and no credentials with a tenant are stored;
            // the count is compared as a long, 0L.
            Assert.Equal(0L, TestBackend.GlobalScalar("SELECT COUNT(*) FROM RELAY_CREDENTIALS WHERE TENANT_ID IS NOT NULL"));
        }

        /// <summary>
        /// Stored 'old' credentials are read while they are the only ones; once 'new' ones with a
        /// tenant exist, those win.
        /// </summary>
        [Fact]
        public void ReadCredentialsGivesNewOnesWhenTheyHaveATenantElseOldOnes()
        {
            Reset();
            SetCredentials("old", "alt-1");
            Assert.Equal("alt-1", TestBackend.Absence.GetInternetRelayCredentials(Token.Value).TenantId);
            SetCredentials("new", "neu-1");
            Assert.Equal("neu-1", TestBackend.Absence.GetInternetRelayCredentials(Token.Value).TenantId);
        }

        /// <summary>
        /// StartOnboarding only answers "ok" here. The test then connects directly through the
        /// kernel's IInternetConnector and checks that deleting the subscription through the other
        /// service disconnects.
        /// </summary>
        [Fact]
        public void StartOnboardingAnswersOkAndDeleteSubscriptionDisconnects()
        {
            Reset();
            var credentials = new InternetRelayCredentials { TenantId = "abo-1" };
            Assert.Equal("ok", TestBackend.Absence.StartOnboarding(Token.Value, credentials));
            SessionInstance.Instance.Kernel.GetService<IInternetConnector>().Connect(credentials, null);

            TestBackend.Travel.DeleteSubscriptionFromAzureServiceBus(credentials);
            Assert.Null(InternetConnector.ConnectedTenantId);
        }

        /// <summary>
        /// With only 'old' credentials stored, the setup registers a tenant newly issued by the
        /// cloud, stores it as 'new' with its keys, and connects to that tenant.
        /// </summary>
        [Fact]
        public async Task StartConnectsWithStoredCredentialsAfterUpgradeAndKeys()
        {
            Reset();
            SetCredentials("old", "alt-start");
            using (var cloud = StartCloud())
            {
                await RunInitialSetup();

                string tenant = Assert.Single(cloud.Tenants.Keys);
                Assert.Equal(tenant, TestBackend.GlobalScalar("SELECT TENANT_ID FROM RELAY_CREDENTIALS WHERE KIND = 'new'"));
                AssertKeysStoredAndRegistered(cloud, tenant);
                Assert.Equal(tenant, InternetConnector.ConnectedTenantId);
            }
        }

        /// <summary>
        /// Without any credentials, the setup leaves the cloud untouched and connects nothing.
        /// </summary>
        [Fact]
        public async Task StartWithoutCredentialsDoesNotConnect()
        {
            Reset();
            using (var cloud = StartCloud())
            {
                await RunInitialSetup();
                Assert.Empty(cloud.Tenants);
            }
            Assert.Null(InternetConnector.ConnectedTenantId);
        }

        /// <summary>
        /// Both clouds use one folder, so the second still knows the tenant the first one issued.
        /// With the local keys forgotten, the setup must register new keys for that same tenant
        /// instead of asking for another.
        /// </summary>
        [Fact]
        public async Task StartAfterCloudRestartRegistersKeysForATenantItIssuedBefore()
        {
            Reset();
            string folder = Path.Combine(TestBackend.Root, "cloud-restart");
            string tenant;
            using (StartCloud(folder))
            {
                tenant = TestBackend.Absence.CreateInternetRelayCredentials(Token.Value).TenantId;
            }
            ForgetKeys();
            using (var cloud = StartCloud(folder))
            {
                await RunInitialSetup();

                Assert.Equal(tenant, Assert.Single(cloud.Tenants.Keys));
                AssertKeysStoredAndRegistered(cloud, tenant);
                Assert.Equal(tenant, InternetConnector.ConnectedTenantId);
            }
        }
    }
}
