using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Verlinke Ressource in Bezug auf den Datensatz.
	/// </summary>
	[DataContract]
	public class Resource
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="Resource"/>.
		/// </summary>
		/// <param name="name">Bezeichnung der Ressource</param>
		/// <param name="url">URL für den Abruf der Ressource</param>
		public Resource(string name, string url)
		{
			// Name and Url are stored as given, without checks; a null url is passed on to the
			// client unchanged.
			Name = name;
			Url = url;
		}

		/// <summary>
		/// Bezeichnung der Ressource.
		/// </summary>
		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// URL für den Abruf der Ressource.
		/// </summary>
		[DataMember]
		public string Url { get; private set; }
	}
}
