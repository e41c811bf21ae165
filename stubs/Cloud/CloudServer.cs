// Stands in for the myCenter cloud's functions: issues tenants (api/RegisterTenant) and keeps their encryption data (api/RegisterEncryptionData/{tenantId}).
// Each issued tenant is a file <tenantId>.json in the folder the cloud is given (empty until its encryption data is registered), read again at start.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using Lannetra.AbsentTimes.Internal.Generated.Lx;

namespace StandIn.Cloud
{
    public sealed class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>Issued tenants and the encryption data registered for each (null until registered).</summary>
        public ConcurrentDictionary<string, MyCenterEncryptionData> Tenants { get; } = new ConcurrentDictionary<string, MyCenterEncryptionData>();

        public CloudServer(string prefix, string folder)
        {
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            _folder = Directory.CreateDirectory(folder).FullName;
            foreach (string file in Directory.GetFiles(_folder, "*.json"))
            {
                using (var stream = File.OpenRead(file))
                {
                    Tenants[Path.GetFileNameWithoutExtension(file)] = stream.Length == 0 ? null : (MyCenterEncryptionData)Serializer<MyCenterEncryptionData>().ReadObject(stream);
                }
            }
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                Handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] segments = request.Url.AbsolutePath.Trim('/').Split('/');
            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath);
            if (request.HttpMethod == "GET" && segments.Length == 2 && segments[0] == "api" && segments[1] == "RegisterTenant")
            {
                var credentials = new InternetRelayCredentials { TenantId = Guid.NewGuid().ToString("D") };
                File.WriteAllBytes(TenantFile(credentials.TenantId), new byte[0]);
                Tenants[credentials.TenantId] = null;
                response.ContentType = "application/json";
                Serializer<InternetRelayCredentials>().WriteObject(response.OutputStream, credentials);
            }
            else if (request.HttpMethod == "PUT" && segments.Length == 3 && segments[0] == "api" && segments[1] == "RegisterEncryptionData"
                && Tenants.ContainsKey(segments[2]))
            {
                var data = (MyCenterEncryptionData)Serializer<MyCenterEncryptionData>().ReadObject(request.InputStream);
                using (var stream = File.Create(TenantFile(segments[2])))
                {
                    Serializer<MyCenterEncryptionData>().WriteObject(stream, data);
                }
                Tenants[segments[2]] = data;
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private string TenantFile(string tenantId) => Path.Combine(_folder, tenantId + ".json");

        private static DataContractJsonSerializer Serializer<T>() => new DataContractJsonSerializer(typeof(T));

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>Cloud.exe &lt;prefix&gt; &lt;folder of the tenants&gt;</summary>
        public static void Main(string[] args)
        {
            using (var server = new CloudServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("myCenter cloud stand-in listening on " + args[0] + ", tenants in " + args[1]);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
