using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Tallatix.BusinessComponents.TravelExpenses.Objects.Interfaces.v3;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 2 des Eintrags in der Inbox - Absenzmodul
	/// Inhalt: Administrations-Objekt "Absent.Domain.AbsenceRequestListItem" und Inhalt V2
	/// </summary>
	[DataContract]
	public class InboxItemV2Content : InboxItemV2
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="InboxItemV2Content"/>.
		/// </summary>
		/// <param name="item1">Version 1</param>
		/// <param name="absenceRequestItem">Abwesenheitsanforderung</param>
		public InboxItemV2Content(InboxItemV1 item1, RequestListItem resultItem, AbsenceRequestItem absenceRequestItem)
			: base(item1, resultItem)
		{
			// Passes item1 and resultItem to an InboxItemV2 constructor, so the V1 data and the
			// request summary come from that base.
			ContentaAsItem = absenceRequestItem;
		}

		/// <summary>
		/// Liefert oder setzt den Inhalt als Administrations-Objekt.
		/// </summary>
		[DataMember]
		public AbsenceRequestItem ContentaAsItem { get; set; }

	}
}
