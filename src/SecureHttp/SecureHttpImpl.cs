using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Lannetra.Service.Intranet.SecureHttp
{
    /// <summary>
    /// URL matching and JSON serialisation shared by the services.
    /// </summary>
    public static class SecureHttpImpl
    {
        /// <summary>
        /// Version of the myCenter back end.
        /// </summary>
        public const double MyCenterVersion = 6.0;

        /// <summary>
        /// Base URL of the myCenter cloud's functions (App.config).
        /// </summary>
        public static string WebConnectionString => ConfigurationManager.AppSettings["WebConnectionString"];

        /// <summary>
        /// True only when the URL has exactly the template's path segments and exactly its query keys (in any order).
        /// A {name} segment or query value binds a non-empty value, anything else must match literally; values are
        /// percent-decoded after splitting.
        /// </summary>
        public static bool WebGetMatch(string url, string template, out Dictionary<string, string> parameters)
        {
            parameters = new Dictionary<string, string>();
            string[] urlParts = url.Split(new[] { '?' }, 2);
            string[] templateParts = template.Split(new[] { '?' }, 2);

            string[] urlSegments = urlParts[0].Split('/');
            string[] templateSegments = templateParts[0].Split('/');
            if (urlSegments.Length != templateSegments.Length)
            {
                return false;
            }
            for (int i = 0; i < templateSegments.Length; i++)
            {
                if (!Bind(templateSegments[i], urlSegments[i], parameters))
                {
                    return false;
                }
            }

            Dictionary<string, string> urlQuery = Query(urlParts.Length > 1 ? urlParts[1] : string.Empty);
            Dictionary<string, string> templateQuery = Query(templateParts.Length > 1 ? templateParts[1] : string.Empty);
            if (urlQuery.Count != templateQuery.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> pair in templateQuery)
            {
                if (!urlQuery.TryGetValue(pair.Key, out string value) || !Bind(pair.Value, value, parameters))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Bind(string templateValue, string rawValue, Dictionary<string, string> parameters)
        {
            string value = Uri.UnescapeDataString(rawValue);
            if (templateValue.Length > 2 && templateValue.StartsWith("{", StringComparison.Ordinal) && templateValue.EndsWith("}", StringComparison.Ordinal))
            {
                parameters[templateValue.Substring(1, templateValue.Length - 2)] = value;
                return value.Length > 0;
            }
            return templateValue == value;
        }

        private static Dictionary<string, string> Query(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in query.Split('&').Where(p => p.Length > 0))
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                result[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// JSON of the value with the DataContractJsonSerializer of its runtime type; null gives "null".
        /// </summary>
        public static string SerializeToJson(this object value)
        {
            if (value == null)
            {
                return "null";
            }
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
