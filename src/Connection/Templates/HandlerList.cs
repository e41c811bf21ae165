/*
 * Keeps a global registry of URL handlers and tries them in registration order, returning true
 * with the first match's result.
 */
namespace Lannetra.Service.Intranet.Connection.Templates
{
    using System.Collections.Generic;
    using System;

    public static class HandlerList
    {
        public static IList<IHandler> Handlers = new List<IHandler>();

        public static bool Parse(string url, out string result)
        {
            // Handlers receive every part of the URL split at '?'. If none matches, result holds
            // whatever the last handler assigned, or "failed" when the list is empty.
            string[] urlTokenized = url.Split(new char[] { '?' });

            result = "failed";
            foreach (IHandler uriMatcher in Handlers)
            {
                if (uriMatcher.Match(urlTokenized, out result)) {
                    return true;
                }
            }
            return false;
        }
    }
}
