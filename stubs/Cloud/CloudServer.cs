// Stands in for the myCenter cloud's functions: issues tenants (api/RegisterTenant) and keeps their encryption data (api/RegisterEncryptionData/{tenantId}).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace StandIn.Cloud
{
    [DataContract(Name = "InternetRelayCredentials")]
    public class InternetRelayCredentials
    {
        [DataMember]
        public string TenantId { get; set; }
    }

    [DataContract(Name = "MyCenterEncryptionData")]
    public class MyCenterEncryptionData
    {
        [DataMember]
        public byte[] Key { get; set; }

        [DataMember]
        public byte[] AuthKey { get; set; }

        [DataMember]
        public long Version { get; set; }
    }

    public sealed class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Issued tenants and the encryption data registered for each (null until registered).</summary>
        public ConcurrentDictionary<string, MyCenterEncryptionData> Tenants { get; } = new ConcurrentDictionary<string, MyCenterEncryptionData>();

        public CloudServer(string prefix)
        {
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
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
                Tenants[credentials.TenantId] = null;
                byte[] body = Serialize(credentials);
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
            }
            else if (request.HttpMethod == "PUT" && segments.Length == 3 && segments[0] == "api" && segments[1] == "RegisterEncryptionData")
            {
                if (!Tenants.ContainsKey(segments[2]))
                {
                    response.StatusCode = 404;
                    return;
                }
                var data = (MyCenterEncryptionData)new DataContractJsonSerializer(typeof(MyCenterEncryptionData)).ReadObject(request.InputStream);
                if (data.Key == null || data.AuthKey == null)
                {
                    response.StatusCode = 400;
                    return;
                }
                Tenants[segments[2]] = data;
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:9010/";
            using (var server = new CloudServer(prefix))
            {
                server.Start();
                Console.WriteLine("myCenter cloud stand-in listening on " + prefix);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
