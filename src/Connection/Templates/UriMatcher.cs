/*
 * Matches a URL path against a UriTemplate and, on a match, runs a handler with the template
 * bindings and the parsed query parameters. Match resolves the path against a fixed dummy base, so
 * only the path takes part in matching. It returns false without calling the handler when the path
 * does not match. Query pairs are split by hand into a NameValueCollection, and the handler's
 * string becomes the result.
 */
using System.Collections.Specialized;
using System;

namespace Lannetra.Service.Intranet.Connection.Templates
{
    public class UriMatcher : IHandler
    {
        internal Func<UriTemplateMatch, NameValueCollection, string> Handler;
        private readonly UriTemplate template;

        public UriMatcher(string pattern, Func<UriTemplateMatch, NameValueCollection, string> funcHandler)
        {
            this.Handler = funcHandler;
            // Trailing question marks are removed from the pattern before the template is built.
            this.template = new UriTemplate(pattern.TrimEnd('?'));
        }

        public bool Match(string[] urlParts, out string result)
        {
            // urlParts[0] is the path and urlParts[1], when present, is the query without the
            // question mark.
            var path = urlParts[0];
            var queryParts = urlParts.Length > 1 ? urlParts[1] : "";
            result = "";
            var baseUrl = "http://anything";

            // The path is appended straight to the base, so it must begin with '/'. For example,
            // "foo" would produce the host "anythingfoo".
            var templateMatch = this.Template.Match(new Uri(baseUrl), new Uri(baseUrl + path));
            if (templateMatch == null)
            {
                return false;
            } 
            
            var queryParams = new NameValueCollection();
            // An empty query splits into a single empty piece, which the check below skips.
            foreach (var keyVal in queryParts.Split('&'))
            {
                if(!string.IsNullOrEmpty(keyVal))
                {
                    // Only the first '=' splits key and value, so "a=b=c" keeps "b=c" as value.
                    // Values are not URL-decoded, and a repeated key keeps its last value.
                    var parts = keyVal.Split(new[] { '=' }, 2);
                    var key = parts[0];
                    var val = parts.Length > 1 ? parts[1] : "";
                    queryParams[key] = val;
                }
            }

            // The handler is called only after a match and always receives a collection, which may
            // be empty.
            result = Handler(templateMatch, queryParams );

            return true;
        }

        public UriTemplate Template
        {
            get 
            {
                return this.template; 
            } 
        }
    }
}
