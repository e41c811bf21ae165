using Tallatix.BusinessComponents.Administration.Objects;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Adresse eines Unternehmens.
	/// </summary>
	[DataContract]
	public class CompanyAddress : DataObjectBase
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="CompanyAddress"/>.
		/// </summary>
		/// <param name="id">ID des Unternehmens</param>
		/// <param name="source">Unternehmensdaten</param>
		internal CompanyAddress(string id, IAddress source)
			: base(id)
		{
			// The source StreetNumber is exposed as HouseNumber, so the client-side name differs
			// from the source field.
			Street = source.Street;
			HouseNumber = source.StreetNumber;
			PostalCode = source.PostalCode;
			// All four fields are copied as they are, and a null source throws.
			City = source.City;
		}

		/// <summary>
		/// Adressname (Straße) des Unternehmens.
		/// </summary>
		[DataMember]
		public string Street { get; set; }

		/// <summary>
		/// Hausnummer des Unternehmens.
		/// </summary>
		[DataMember]
		public string HouseNumber { get; set; }

		/// <summary>
		/// Postleitzahl des Unternehmens.
		/// </summary>
		[DataMember]
		public string PostalCode { get; set; }

		/// <summary>
		/// Ort des Unternehmens.
		/// </summary>
		[DataMember]
		public string City { get; set; }
	}
}
