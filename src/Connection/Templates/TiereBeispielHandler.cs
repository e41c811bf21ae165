/*
 * Registers two sample URL templates with HandlerList. The tiere template checks rights for the
 * token, company and employee taken from the URL, then returns a fixed JSON array. The pflanzen
 * template returns a fixed array without any check.
 */
using Lannetra.Service.Intranet.Connection;

namespace Lannetra.Service.Intranet.Connection.Templates
{
    using System;
    using System.Collections.Specialized;

    internal class TiereBeispielHandler
    {
        internal static void Register()
        {
            // HandlerList.Parse can route these URLs only after Register has run.
            HandlerList.Handlers.Add(new UriMatcher("{token}/{company}/{employee}/tiere?", GetTiere));
            HandlerList.Handlers.Add(new UriMatcher("pflanzen?", (match, boundVariables) => "[ \"Blume\", \"Baum\", \"Moos\" ]"));
        }

        private static string GetTiere(System.UriTemplateMatch match, NameValueCollection boundVariables)
        {
            // Building the struct parses the employee segment, so a non-numeric employee throws
            // here before any rights check.
            var tce = new TokenComanyEmployee(match);
            ConnectionManager.CheckRights(tce.token, tce.company, tce.usersEmployee);

            var type = boundVariables["type"];
            var groesse = boundVariables["groesse"];
            return "[ \"Hund\", \"Katze\", \"Maus\" ]";
        }
    }
}
