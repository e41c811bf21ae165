using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Basisklasse für Objekte, die an den Client übetragen werden sollen.
	/// </summary>
	[DataContract]
	public class DataObjectBase
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="DataObjectBase"/>.
		/// </summary>
		/// <param name="id">ID des Datensatzes</param>
		public DataObjectBase(string id)
		{
			// The lists are created here and have only private setters, so subclasses add entries
			// through Add and never replace the lists.
			this.Id = id;
			// An empty list is serialized as an empty array, never null.
			this.Formats = new List<Format>();
			this.Resources = new List<Resource>();
		}

		/// <summary>
		/// ID des Datensatzes.
		/// </summary>
		[DataMember]
		public string Id { get; private set; }

		/// <summary>
		/// Formate für die Ansicht des Datensatzes.
		/// </summary>
		[DataMember]
		public IList<Format> Formats { get; private set; }

		/// <summary>
		/// Verlinkte Ressourcen zum Datensatz.
		/// </summary>
		[DataMember]
		public IList<Resource> Resources { get; private set; }
	}
}
