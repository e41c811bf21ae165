using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Tallatix.BusinessComponents.TravelExpenses.Objects.Interfaces.v3;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 2 des Eintrags in der Inbox - Absenzmodul
	/// Inhalt: date info list
	/// </summary>
	[DataContract]
	public class DateInfoList
	{
		/// <summary>Gets or sets the begin.
		/// </summary>
		[DataMember(Name = "begin")]
		public string Begin { get; set; }

		/// <summary>Gets or sets the end.
		/// </summary>
		[DataMember(Name = "end")]
		public string End { get; set; }

		/// <summary>Gets or sets the id of representative.
		/// </summary>
		[DataMember(Name = "repId")]
		public Int64 RepId { get; set; }

		/// <summary>Gets or sets the name of representative.
		/// </summary>
		[DataMember(Name = "repName")]
		public string RepName { get; set; }
	}
}
