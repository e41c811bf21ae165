using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Selektierten Mitarbeiter eines Unternehmens - Basisklasse.
	/// </summary>
	[DataContract]
	public class EmployeeBase : DataObjectBase
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="EmployeeBase"/>.
		/// </summary>
		/// <param name="id">ID des Mitarbeiters</param>
		public EmployeeBase(string id)
			: base(id)
		{
		}

		/// <summary>
		/// Mitarbeiter-Nummer des Unternehmens.
		/// </summary>
		[DataMember]
		public string PersonnelNumber { get; set; }

		/// <summary>
		/// Vorname des Mitarbeiters.
		/// </summary>
		[DataMember]
		public string FirstName { get; set; }

		/// <summary>
		/// Nachname des Mitarbeiters.
		/// </summary>
		[DataMember]
		public string LastName { get; set; }
	}
}
