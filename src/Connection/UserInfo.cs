/*
 * Represents one logged-in user identified by token, holding the id and name that RequestScope
 * uses for the user switch, plus a last-activity time. The legal company dictionary is built
 * lazily by GenerateLegalCompanyDictionary, which opens its own RequestScope without a company;
 * until then, reading LegalCompanyDictionary throws.
 */
using System;
using System.Collections.Generic;

namespace Lannetra.Service.Intranet.Connection
{
    /// <summary>
    /// User information
    /// </summary>
    public class UserInfo
    {
        private Dictionary<string, CompanyInfo> _legalCompanyDictionary;

        internal UserInfo(ConnectionManager manager, string token, string id, string name)
        {
            Manager = manager;
            Token = token;
            Id = id;
            Name = name;
            // Uses the local clock, not UTC.
            LastActiveTime = DateTime.Now;
        }

        internal ConnectionManager Manager { get; private set; }

        internal string Token { get; private set; }

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The user's legal company dictionary (will  throw an exception, if the dictionary was not generated yet)
        /// </summary>
        public IDictionary<string, CompanyInfo> LegalCompanyDictionary
        {
            get
            {
                if (_legalCompanyDictionary == null)
                {
                    throw new InvalidOperationException("Access to company not allowed before list of legal companies has been requested.");
                }
                return _legalCompanyDictionary;
            }
        }

        internal DateTime LastActiveTime { get; set; }

        /// <summary>
        /// This generates the dictionary of `CompanyInfo`'s related to this `UserInfo` and does not change if the function is called again
        /// </summary>
        /// <param name="filter">to be used by the filter when requesting the list of companies</param>
        /// <returns>The user's legal company dictionary</returns>
        public IDictionary<string, CompanyInfo> GenerateLegalCompanyDictionary(Tallatix.BusinessComponents.Administration.Objects.CompanyShortInfoFilter filter)
        {
            // The filter matters only on the first successful call; later calls return the cached
            // dictionary whatever filter they pass.
            if (_legalCompanyDictionary == null)
            {
                var legalCompanyDictionary = new Dictionary<string, CompanyInfo>();
                // A scope without a company is enough here, because RequestScope reads
                // LegalCompanyDictionary only when a company id is passed; with one, it would
                // throw before the dictionary exists.
                using (new RequestScope(Token, null))
                {
                    foreach (Tallatix.BusinessComponents.Administration.Objects.CompanyShortInfo companyInfo
                        in DatabaseSessionManager.CompanyManager.GetCompanyShortInfoList(filter))
                    {
                        string id = companyInfo.Id.ToString();
                        CompanyBase companyBase = new CompanyBase(id, companyInfo);
                        // Dictionary.Add throws on a repeated id, which aborts generation and
                        // leaves the field null so a later call retries.
                        legalCompanyDictionary.Add(id, new CompanyInfo(Token, companyBase));
                    }
                }
                // Assigned only after the loop completes, so a failure never leaves a half-filled
                // dictionary visible.
                _legalCompanyDictionary = legalCompanyDictionary;
            }
            return _legalCompanyDictionary;
        }
    }
}
