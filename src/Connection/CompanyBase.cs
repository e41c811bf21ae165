using Tallatix.BusinessComponents.Administration.Objects;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Unternehmensdaten - Basisklasse.
	/// </summary>
	[DataContract]
	public class CompanyBase : DataObjectBase
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="CompanyBase"/>.
		/// </summary>
		/// <param name="id">ID des Unternehmens</param>
		/// <param name="shortInfo">Unternehmensdaten</param>
		internal CompanyBase(string id, CompanyShortInfo shortInfo)
			: base(id)
		{
			// Takes only the name from the short info, so no resource links are added in this
			// overload.
			Name = shortInfo.Name;
		}

		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="CompanyBase"/>.
		/// </summary>
		/// <param name="id">ID des Unternehmens</param>
		/// <param name="source">Unternehmensdaten</param>
		/// <param name="withCatalogs">Sollen Links zu Katalogdatensätzen mit aufgenommen werden?</param>
		internal CompanyBase(string id, ICompany source, bool withCatalogs)
			: base(id)
		{
			Name = source.Name;

			// The employee link is relative ("./employees") and is resolved by the client against
			// the company URL; without withCatalogs no links are added.
			if (withCatalogs)
			{
				Resources.Add(new Resource("List of employees", "./employees"));
			}
		}

		/// <summary>
		/// Name des Unternehmens.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
	}
}
