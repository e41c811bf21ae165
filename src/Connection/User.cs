using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Authentifizierter Nutzer einer WebAPI, enthält Links zu Datenbereichen und stellt die Identifizerung dar.
	/// </summary>
	[DataContract]
	public class User : DataObjectBase
	{
		/// <summary>
		/// Erstellt eine Instanz der Klasse <see cref="User"/>.
		/// </summary>
		/// <param name="name">Benutzername</param>
		/// <param name="token">Zur Authentifizierung benötigter Schlüssel</param>
		internal User(string name, string token)
			: base(name)
		{
			// The user name serves as the record Id, and the token is both exposed and used as the
			// path prefix of the company list link, e.g. "abc" gives "abc/companies".
			Token = token;
			Resources.Add(new Resource("Company List", token + "/companies"));
		}

		/// <summary>
		/// Zur Authentifizierung benötigter Schlüssel.
		/// </summary>
		[DataMember]
		public string Token { get; private set; }
	}
}
