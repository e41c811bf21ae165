using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using Lannetra.Service.Intranet.Absence;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.SecureHttp;
using Lannetra.Service.Intranet.Travel;

namespace Lannetra.Service.Intranet
{
    /// <summary>
    /// Starts the service: the session manager, both managers over GET URLs and WCF, until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var sessionManager = new DatabaseSessionManager())
            {
                var absenceManager = new AbsenceManager();
                var travelManager = new TravelManager();
                SecureHttpServer.Register("fehlzeiten", absenceManager);
                SecureHttpServer.Register("reisekosten", travelManager);

                string httpAddress = ConfigurationManager.AppSettings["HttpAddress"];
                string wcfAddress = ConfigurationManager.AppSettings["WcfAddress"];
                var listener = SecureHttpServer.Start(httpAddress);
                ServiceHost absenceHost = StartHost(absenceManager, typeof(IAbsenceManager), wcfAddress + "fehlzeiten");
                ServiceHost travelHost = StartHost(travelManager, typeof(ITravelManager), wcfAddress + "reisekosten");
                Console.WriteLine("Backend listening on {0} (fehlzeiten, reisekosten) and {1}; Ctrl+C stops it.", httpAddress, wcfAddress);

                var stopped = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                stopped.WaitOne();

                absenceHost.Close();
                travelHost.Close();
                listener.Stop();
            }
        }

        public static ServiceHost StartHost(object singleton, Type contract, string address)
        {
            var host = new ServiceHost(singleton, new Uri(address));
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            host.AddServiceEndpoint(contract, new BasicHttpBinding(), string.Empty);
            host.Open();
            return host;
        }
    }
}
