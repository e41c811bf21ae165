using System;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Ein Element der Anwendungs-Inbox.
	/// </summary>
	[DataContract]
	public class InboxItem : IComparable<InboxItem>
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="InboxItem"/>.
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <param name="creation">Erstellungszeit</param>
		/// <param name="domain">Name der Anwendung</param>
		/// <param name="area">Bereich</param>
		/// <param name="specifier">Spezifizierer</param>
		/// <param name="companyId">Id Unternehmen</param>
		/// <param name="employeeIdTo">Empänger</param>
		/// <param name="employeeIdFrom">Absender</param>
		/// <param name="contents">Inhalt</param>
		public InboxItem(string guid, DateTime creation, string domain, string area, string specifier, string companyId, string employeeIdTo, string employeeIdFrom, string contents)
		{
			Guid = guid;
			Creation = creation;
			Domain = domain;
			Area = area;
			Specifier = specifier;
			CompanyId = companyId;
			EmployeeIdTo = employeeIdTo;
			EmployeeIdFrom = employeeIdFrom;
			Contents = contents;
		}

		/// <summary>
		/// Vergleicht zwei InboxItem-Objekte zur Sortierung; sortiert nach Erstellungsdatum absteigend.
		/// </summary>
		/// <param name="other">Anderes Element</param>
		/// <returns>Sortierungsschlüssel</returns>
		public int CompareTo(InboxItem other)
		{
			// A null argument throws, so Compare and the comparison operators inherit this.
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			else if (Creation < other.Creation)
			{
				// The order is reversed, so newer items sort first: an item created 10:00 compared
				// with one created 11:00 returns 1.
				return 1;
			}
			else if (Creation > other.Creation)
			{
				return -1;
			}

			// Items with the same timestamp are ordered by Guid, so only the same item counts as equal.
			return string.CompareOrdinal(Guid, other.Guid);
		}
		
		/// <summary>
		/// Liefert einen Hashcode für dieses Objekt als int32 zurück.
		/// </summary>
		public override int GetHashCode()
		{
			// Equal items share their Guid, so they share the hash code.
			return Guid == null ? 0 : Guid.GetHashCode();
		}

		/// <summary>
		/// Liefert einen Wert, der angibt, ob eine angegebene Instanz dieser Klasse gleich der aktuellen Instanz ist.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// If obj is not an InboxItem, rhs is null and the items are not equal.
			InboxItem rhs = obj as InboxItem;
			return ((object)rhs) != null && CompareTo(rhs) == 0;
		}

		/// <summary>
		/// Vergleicht zwei bestimmte Instanzen der Klasse miteinander.
		/// </summary>
		public static int Compare(InboxItem left, InboxItem right)
		{
			// Only left is checked here; a null right throws ArgumentNullException from CompareTo.
			if (left == null)
			{
				throw new ArgumentNullException("left");
			}

			return left.CompareTo(right);
		}

		/// <summary>
		/// Gibt an, ob die Instanzen der Klasse gleich sind.
		/// </summary>
		public static bool operator ==(InboxItem left, InboxItem right)
		{
			// The casts to object avoid calling this operator recursively.
			if (((object)left) != null)
			{
				return left.Equals(right);
			}
			else
			{
				return ((object)right) == null;
			}
		}

		/// <summary>
		/// Gibt an, ob die Instanzen der Klasse ungleich sind.
		/// </summary>
		public static bool operator !=(InboxItem left, InboxItem right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Gibt an, dass die Instanz der ersten Klasse kleiner als die der zweiten ist.
		/// </summary>
		public static bool operator <(InboxItem left, InboxItem right)
		{
			return Compare(left, right) < 0;
		}

		/// <summary>
		/// Gibt an, dass die Instanz der ersten Klasse größer als die der zweiten ist.
		/// </summary>
		public static bool operator >(InboxItem left, InboxItem right)
		{
			return Compare(left, right) > 0;
		}

		/// <summary>
		/// Version des Datenaustauschformats; bestimmt die Deserialisierung des Tragobjekts
		/// </summary>
		[DataMember]
		public int Version { get; protected set; }

		/// <summary>
		/// GUID
		/// </summary>
		[DataMember]
		public string Guid { get; private set; }

		/// <summary>
		/// Erstellungszeit
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime Creation { get; private set; }

		/// <summary>
		/// Name der Anwendung
		/// </summary>
		[DataMember]
		public string Domain { get; private set; }

		/// <summary>
		/// Bereich der Anwendung
		/// </summary>
		[DataMember]
		public string Area { get; private set; }

		/// <summary>
		/// Spezifizierer
		/// </summary>
		[DataMember]
		public string Specifier { get; private set; }

		/// <summary>
		/// ID des Unternehmens
		/// </summary>
		[DataMember]
		public string CompanyId { get; private set; }

		/// <summary>
		/// Empfänger (Mitarbeiter) im Unternehmen
		/// </summary>
		[DataMember]
		public string EmployeeIdTo { get; private set; }

		/// <summary>
		/// Absender (Mitarbeiter) im Unternehmen
		/// </summary>
		[DataMember]
		public string EmployeeIdFrom { get; set; }

		/// <summary>
		/// Eigentlicher Inhalt
		/// </summary>
		[DataMember]
		public string Contents { get; set; }

		/// <summary>
		/// Datum und Zeit der letzten Änderung
		/// </summary>
		[DataMember(IsRequired = false)]
		public DateTime? Modification { get; set; }
	}
}
