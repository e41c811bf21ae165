/*
 * Pairs a company with the token used to query it, and lazily loads two employee lookups keyed by
 * string. Each lookup is fetched on first use and then cached in a field for the object's
 * lifetime. The legal-employee lookup comes from a static call, while the full lookup needs a
 * ConnectionManager supplied by the caller.
 */
using Lannetra.Service.Intranet.Absence;
using System.Collections.Generic;
using System;

namespace Lannetra.Service.Intranet.Connection
{
	public class CompanyInfo
	{
		internal CompanyInfo(string token, CompanyBase company)
		{
			this.Token = token;
			this.Company = company;
		}

		public CompanyBase Company { get; private set; }
		public IDictionary<string, EmployeeBase> LegalEmployeeDictionary
		{
			get
			{
				if (this._legalEmployeeDictionary == null)
				{
					this._legalEmployeeDictionary = AbsenceManager.GetLegalEmployeeDictionaryStatic(this.Token, this.Company.Id);
				}
				return this._legalEmployeeDictionary;
			}
		}

		public IDictionary<string, EmployeeBase> GetAllEmployeeDictionary(ConnectionManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}

			// Once cached, later calls return the first result even when a different manager is
			// passed.
			if (this._allEmployeeDictionary == null)
			{
				this._allEmployeeDictionary = manager.GetAllEmployeeDictionary(this.Token, this.Company.Id);
			}
			return this._allEmployeeDictionary;
		}

		internal string Token { get; private set; }

		private IDictionary<string, EmployeeBase> _allEmployeeDictionary;
		private IDictionary<string, EmployeeBase> _legalEmployeeDictionary;
	}
}
