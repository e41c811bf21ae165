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
            var absenceManager = new AbsenceManager();
            var travelManager = new TravelManager();
            SecureHttpServer.Register("fehlzeiten", absenceManager);
            SecureHttpServer.Register("reisekosten", travelManager);

            // The front end and the hosts open before the session manager starts its setup thread: Mono's configuration,
            // which both read on first use, is not safe for a first read from two threads at once.
            string httpAddress = ConfigurationManager.AppSettings["HttpAddress"];
            string wcfAddress = ConfigurationManager.AppSettings["WcfAddress"];
            var listener = SecureHttpServer.Start(httpAddress);
            ServiceHost absenceHost = StartHost(absenceManager, typeof(IAbsenceManager), wcfAddress + "fehlzeiten");
            ServiceHost travelHost = StartHost(travelManager, typeof(ITravelManager), wcfAddress + "reisekosten");
            using (var sessionManager = new DatabaseSessionManager())
            {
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
            host.AddServiceEndpoint(contract, new BasicHttpBinding(), string.Empty);
            host.Open();
            return host;
        }
    }
}
