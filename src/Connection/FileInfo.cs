using System;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Beschreibung einer abgelegten Datei.
	/// </summary>
	[DataContract]
	public class FileInfo
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="FileInfo"/>.
		/// </summary>
		/// <param name="creation">Erstellungsdatum</param>
		/// <param name="fileName">Dateiname</param>
		public FileInfo(DateTime creation, string fileName)
		{
			// Creation carries EmitDefaultValue false, so DateTime.MinValue is left out of the
			// serialized data.
			Creation = creation;
			FileName = fileName;
		}

		/// <summary>
		/// Zeitpunkt der Erstellung der Datei.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime Creation { get; private set; }

		/// <summary>
		/// Name der Datei (kein Pfad).
		/// </summary>
		[DataMember]
		public string FileName { get; private set; }
	}
}
