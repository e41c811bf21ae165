using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Format für die Darstellung des Datensatzes.
	/// </summary>
	[DataContract]
	public class Format
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="Format"/>.
		/// </summary>
		/// <param name="name">Name des Formates</param>
		/// <param name="url">URL für den Abruf des Formates</param>
		public Format(string name, string url)
		{
			// Values are set once here; the private setters keep the object fixed after
			// construction while still letting the serializer fill it.
			Name = name;
			Url = url;
		}

		/// <summary>
		/// Name des Formates.
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// URL für den Abruf des Formates.
		/// </summary>
		[DataMember]
		public string Url { get; private set; }
	}
}
