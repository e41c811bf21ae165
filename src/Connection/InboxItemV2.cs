using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 2 des Eintrags in der Inbox - Absenzmodul
	/// Inhalt: Administrations-Objekt "Absent.Domain.AbsenceRequestListItem"
	/// </summary>
	[DataContract]
	public partial class InboxItemV2 : InboxItemV1
	{
		/// <summary>
		/// Liefert oder setzt die von HRMA zur Verfügung stehenden Daten.
		/// </summary>
		[DataMember]
		public RequestListItem Request { get; set; }

		/// <summary>
		/// Liefert oder setzt die Liste der verfügbaren Anhänge.
		/// </summary>
		[DataMember]
		public System.Collections.Generic.IList<string> AttachmentList { get; set; }
	}
}
