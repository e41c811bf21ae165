using System;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Abrufdaten für einen erfolgreichen Ping
	/// </summary>
	[DataContract]
	public class PingResult
	{
		/// <summary>
		/// Version des Serverdienstes.
		/// </summary>
		[DataMember]
		public decimal Version { get; set; }

		/// <summary>
		/// Aktuelles Datum und Zeit auf dem Server.
		/// </summary>
		[DataMember]
		public DateTime Date { get; set; }
	}
}
