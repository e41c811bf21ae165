using System;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 1 des Eintrags in der Inbox - Absenzmodul
	/// </summary>
	[DataContract]
	public class InboxItemV1 : InboxItem
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="InboxItemV1"/>.
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <param name="creation">Erstellungszeit</param>
		/// <param name="modification">Datum der letzten Änderung</param>
		/// <param name="domain">Name der Anwendung</param>
		/// <param name="area">Bereich</param>
		/// <param name="specifier">Spezifizierer</param>
		/// <param name="companyId">Id Unternehmen</param>
		/// <param name="employeeIdTo">Empänger</param>
		/// <param name="employeeIdFrom">Absender</param>
		/// <param name="contents">Inhalt</param>
		public InboxItemV1(string guid, DateTime creation, DateTime modification, string domain, string area, string specifier, string companyId, string employeeIdTo, string employeeIdFrom, string contents)
			: base(guid, creation, domain, area, specifier, companyId, employeeIdTo, employeeIdFrom, contents)
		{
			// Version 1 marks how the payload is read; Modification is always set here, whereas
			// the base class leaves it null.
			Version = 1;
			Modification = modification;
		}
	}
}
