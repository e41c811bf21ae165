/*
 * Obtains relay credentials and registers or removes tenant data through HTTP endpoints rooted at
 * a shared web connection string. Every endpoint URI is built by finding the first host key
 * contained in that base string and appending a path plus the matching access code as the code
 * query parameter. All credential requests funnel into one private method that issues a blocking
 * GET, deserializes the JSON body with DataContractJsonSerializer and reports progress text when a
 * reporter is given. Encryption data goes the other way as a JSON PUT whose outcome is returned as
 * a boolean instead of an exception.
 */
using System;
using System.Net.Http;
using System.Globalization;
using System.IO;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Lannetra.AbsentTimes.Bo.Objects.Lx.v3.Manual;
using Lannetra.AbsentTimes.Internal.Generated.Lx;
using System.Runtime.Serialization.Json;
using Lannetra.Service.Intranet.SecureHttp;
using VALVAVEL.Core.Diagnostics;
using System.Net;

namespace Lannetra.Service.Intranet.Connection
{
	public class ConnectionInfo
	{
        /// <summary>
        /// Maps a host fragment to its access code; lookups use substring matching, so a key only
        /// has to appear somewhere in the base string.
        /// </summary>
        private static readonly Dictionary<string, string> s_azureFunctionAccessKeys = new Dictionary<string, string>() { { "localhost", "" }, { "test.portal.example", "<AZURE_FUNCTION_KEY_TEST>" },
            { "portal.example", "<AZURE_FUNCTION_KEY>" } };

        private static string WebConnectionString => SecureHttpImpl.WebConnectionString;

        public InternetRelayCredentials RequestInternetRelayCredentials(IProgress<string> progress)
        {
            return RequestInternetRelayCredentialsImpl(progress, null);
        }

        private InternetRelayCredentials RequestInternetRelayCredentialsImpl(IProgress<string> progress, string tenantId)
        {
            VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Info(CultureInfo.InvariantCulture, "RequestInternetRelayCredentialsImpl called");

            // this code is intended to handle security protocol TLS 1.2 to target az functions (incl tests!)
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A base string that fails to parse as a URI yields an empty credentials object
            // instead of an exception, whereas a non-success HTTP status further down throws.
            Uri azureFunctionUri;
            try
            {
                azureFunctionUri = new Uri(WebConnectionString);
            }
            catch (Exception)
            {
                VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Error(CultureInfo.InvariantCulture, "RequestInternetRelayCredentialsImpl failed : " + WebConnectionString);
                return new InternetRelayCredentials();
            }

            using (HttpClient client = new HttpClient { BaseAddress = azureFunctionUri })
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Throws ArgumentException when no host key matches the base string, and that
                // exception propagates out of the request.
                string registerTenantUri = GetRegisterTenantUri();

                progress?.Report("Fordere neue Zugangsdaten bei Azure Function an...");

                // Blocks on the asynchronous call, so transport failures surface wrapped in
                // AggregateException from Result.
                HttpResponseMessage response = client.GetAsync(registerTenantUri).Result;

                VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Info(CultureInfo.InvariantCulture, "RequestInternetRelayCredentialsImpl 2 called new2020: ");
                if (response.IsSuccessStatusCode)
                {
                    // The body is copied into a stream because DataContractJsonSerializer reads
                    // from a stream, not from a string.
                    string jsonString = response.Content.ReadAsStringAsync().Result;
                    var jsonSerializer = new DataContractJsonSerializer(typeof(InternetRelayCredentials));
                    using (var ms = GenerateStreamFromString(jsonString))
                    {
                        InternetRelayCredentials result = (InternetRelayCredentials)jsonSerializer.ReadObject(ms);
                        VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Info(CultureInfo.InvariantCulture, "RequestInternetRelayCredentialsImpl 3 called new2020: ");
                        progress?.Report("\t...beendet.\r\n");
                        return result;
                    }
                }
                else
                {
                    // The status code is reported to progress first, so the reporter shows why the
                    // request stopped before the exception is thrown.
                    progress?.Report(string.Format("\t...fehlgeschlagen. Response Status Code: {0}\r\n", response.StatusCode));
                    throw new Exception("Failed to request internet credentials with error " + response.StatusCode);
                }
            }
        }

        /// <summary>
        /// Writes the text with StreamWriter's default UTF-8 encoding and rewinds to position 0 so
        /// a reader starts at the first byte. The writer is flushed but not disposed, because
        /// disposing it would also close the returned stream; the caller owns the stream and must
        /// dispose it.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Concatenates without adding a separator, so the base string must already end with a
        /// slash; the result is that base, then api/RegisterTenant?code=, then the matched host's
        /// code.
        /// </summary>
        private static string GetRegisterTenantUri()
        {
            string baseUri = WebConnectionString;
            foreach (string host in s_azureFunctionAccessKeys.Keys)
            {
                if (baseUri.Contains(host))
                {
                    return (baseUri + "api/RegisterTenant?code=" + s_azureFunctionAccessKeys[host]);
                }
            }

            throw new ArgumentException($"No access code available for '{baseUri}'");
        }

        /// <summary>
        /// tenantId is inserted as a path segment exactly as given, so it must already be valid
        /// inside a URI path; the host lookup and the ArgumentException follow the same rule as the
        /// register URI.
        /// </summary>
        public static string GetDeleteTenantUri(string tenantId)
        {
            string baseUri = WebConnectionString;
            foreach (string host in s_azureFunctionAccessKeys.Keys)
            {
                if (baseUri.Contains(host))
                {
                    return (baseUri + "api/DeleteTenant/" + tenantId + "?code=" + s_azureFunctionAccessKeys[host]);
                }
            }

            throw new ArgumentException($"No access code available for '{baseUri}'");
        }

        private static string GetRegisterEncryptionDataUri(string tenantId)
        {
            string baseUri = WebConnectionString;
            foreach (string host in s_azureFunctionAccessKeys.Keys)
            {
                if (baseUri.Contains(host))
                {
                    return (baseUri + "api/RegisterEncryptionData/" + tenantId + "?code=" + s_azureFunctionAccessKeys[host]);
                }
            }

            throw new ArgumentException($"No access code available for '{baseUri}'");
        }

        /// <summary>
        /// Passing null as progress turns every Report call in the shared method into a no-op
        /// through the null-conditional operator.
        /// </summary>
        public InternetRelayCredentials RequestInternetRelayCredentials()
        {
            return RequestInternetRelayCredentials(null);
        }

        public InternetRelayCredentials RequestInternetRelayCredentialsNew(string originalTenantId, IProgress<string> progress = null)
        {
            return RequestInternetRelayCredentialsImpl(progress, originalTenantId);
        }

        public InternetRelayCredentials RequestInternetRelayCredentialsNew()
        {
            return RequestInternetRelayCredentialsImpl(null, null);
        }

        /// <summary>
        /// Unlike the credential request, a malformed base string throws here from the Uri
        /// constructor, while an HTTP failure returns false after logging the status code and
        /// response body.
        /// </summary>
        public static bool RegisterEncryptionData(string tenantId, MyCenterEncryptionData encryptionData)
        {
            Uri azureFunctionUri = new Uri(SecureHttpImpl.WebConnectionString);
            using (HttpClient client = new HttpClient { BaseAddress = azureFunctionUri })
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var jsonSerializer = new DataContractJsonSerializer(typeof(MyCenterEncryptionData));
                HttpContent content;
                using (var memoryStream = new MemoryStream())
                {
                    jsonSerializer.WriteObject(memoryStream, encryptionData);
                    // ToArray copies the bytes, so the content stays valid after the memory stream
                    // is disposed at the end of the using block.
                    content = new ByteArrayContent(memoryStream.ToArray());
                }

                var response = client.PutAsync(GetRegisterEncryptionDataUri(tenantId), content).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Info(CultureInfo.InvariantCulture, "Encryption password successfully registered on Azure.");
                    return true;
                }
                else
                {
                    string message = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    VALVAVEL.Core.Diagnostics.LoggingV4.Log<ConnectionInfo>.Error(CultureInfo.InvariantCulture, "Registering the encryption password on azure failed. status-code={0}, error-message={1}", response.StatusCode, message);
                    return false;
                }
            }
        }
    }
}
