/*
 * Routes local HTTP requests to registered services by the first path segment and sends each
 * service's string reply back as UTF-8 JSON. Register fills a process-wide concurrent table keyed
 * by name. Start runs an accept loop on a background task, and that loop hands every request to
 * Answer on its own task. Answer strips the leading slash and calls HandleServiceRequest, turning
 * an HttpException into its status code and any other exception into 500. Lookups happen per
 * request, so services may be registered before or after Start.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Lannetra.Service.Intranet.SecureHttp
{
    /// <summary>
    /// The table of named services and the local HTTP front end that hands each GET URL to them.
    /// </summary>
    public static class SecureHttpServer
    {
        /// <summary>
        /// Names match ordinally and case-sensitively, so "HR" and "hr" are different services.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IRestService> Services = new ConcurrentDictionary<string, IRestService>();

        public static void Register(string name, IRestService service)
        {
            // Registering a name again replaces the earlier service instead of throwing.
            Services[name] = service;
        }

        /// <summary>
        /// "&lt;service&gt;/&lt;path&gt;?&lt;query&gt;": the named service gets WebGet("/&lt;path&gt;?&lt;query&gt;").
        /// A progress message to "callback/{token}/send?…&amp;message=…" is written to the console.
        /// </summary>
        public static string HandleServiceRequest(string url)
        {
            // For "hr/employees?id=3" the name is "hr" and rest is "/employees?id=3", keeping the
            // slash. A bare "hr" gets rest "/".
            int slash = url.IndexOf('/');
            string name = slash < 0 ? url : url.Substring(0, slash);
            string rest = slash < 0 ? "/" : url.Substring(slash);
            // Registered services are checked first, so a service registered as "callback" takes
            // these URLs before the console branch below.
            if (Services.TryGetValue(name, out IRestService service))
            {
                return service.WebGet(rest);
            }
            // The marker is 23 characters long. For rest "/abc/send?key=none&message=hi" the index
            // is 4, the token is Substring(1, 3) = "abc", and the message is Substring(27) = "hi",
            // printed without URL decoding. Index 0 would mean an empty token and is rejected.
            int message = rest.IndexOf("/send?key=none&message=", StringComparison.Ordinal);
            if (name == "callback" && message > 0)
            {
                Console.WriteLine("callback {0}: {1}", rest.Substring(1, message - 1), rest.Substring(message + 23).TrimEnd());
                return "ok";
            }
            // Unknown names and callback URLs without the marker become a 404 reply in Answer.
            throw new HttpException((int)HttpStatusCode.NotFound, "url nicht gefunden");
        }

        /// <summary>
        /// Starts the HTTP front end at the prefix (e.g. http://localhost:9000/); each request is answered on its own task.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The loop is not awaited, so Start returns right away with the running listener.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Stopping or closing the listener makes this call throw; the filter ends
                        // the loop quietly only in that case, and any other exception escapes and
                        // ends the loop.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    // Discarding the task lets the loop accept the next request while this one is
                    // still being answered.
                    _ = Task.Run(() => Answer(context));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                // RawUrl keeps the path and query undecoded, so "/hr/x?y=1" is passed on as
                // "hr/x?y=1". A null reply goes out as an empty body with status 200.
                body = HandleServiceRequest(context.Request.RawUrl.TrimStart('/')) ?? string.Empty;
            }
            catch (HttpException ex)
            {
                status = ex.GetHttpCode();
                body = ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.Message;
            }
            // The content length counts UTF-8 bytes, not characters, because one character may
            // take several bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            // The JSON content type is also sent for plain-text error messages.
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Close sends the response and releases the context.
            context.Response.Close();
        }
    }
}
