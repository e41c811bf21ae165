using System;
using Valvavel.Core.Persistence;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Kommunikationsinformation.
	/// </summary>
	internal class PermanentConnectioninfo
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="PermanentConnectioninfo"/>.
		/// </summary>
		/// <param name="databaseConnectionScope">Datenbankscope</param>
		internal PermanentConnectioninfo(DatabaseConnectionScope databaseConnectionScope)
		{
			// The scope is not created here, and the constructor sets the activity time, so a new
			// entry starts out as just used.
			DatabaseConnectionScope = databaseConnectionScope;
			// Local time is used; anything compared with this value must also use DateTime.Now.
			LastActiveTime = DateTime.Now;
		}

		/// <summary>
		/// Ein mit Datenbankkommunikationsinformationen gefuellter DatabaseConnectionScope.
		/// </summary>
		internal DatabaseConnectionScope DatabaseConnectionScope { get; private set; }

		/// <summary>
		/// Letzter Zeitpunkt einer Datenbankkommunikationsbenutzung.
		/// </summary>
		internal DateTime LastActiveTime { get; set; }
	}
}
