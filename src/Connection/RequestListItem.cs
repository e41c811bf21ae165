using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Tallatix.BusinessComponents.TravelExpenses.Objects.Interfaces.v3;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 2 des Eintrags in der Inbox - Absenzmodul
	/// Inhalt: Informationen der Antragsanforderung
	/// </summary>
	[DataContract]
	public class RequestListItem
	{
		/// <summary>Gets or sets the absence type.
		/// </summary>
		[DataMember]
		public string absenceType { get; set; }

		/// <summary>Gets or sets the employee name.
		/// </summary>
		[DataMember]
		public string employeeName { get; set; }

		/// <summary>Gets or sets the superior name.
		/// </summary>
		[DataMember]
		public string superiorName { get; set; }

		/// <summary>Gets or sets the status.
		/// </summary>
		[DataMember]
		public string status { get; set; }

		/// <summary>Gets or sets the begin.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime begin { get; set; }

		/// <summary>Gets or sets the end.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime end { get; set; }

		/// <summary>Gets or sets the request date from employee.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime written { get; set; }

		/// <summary>Gets or sets the last change of status date.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public DateTime changed { get; set; }

		/// <summary>Gets or sets the specifier.
		/// </summary>
		[DataMember]
		public string Specifier { get; set; }

		/// <summary>Gets or sets the unique key (guid).
		/// </summary>
		[DataMember]
		public string Guid { get; set; }

		/// <summary>Gets or sets the area.
		/// </summary>
		[DataMember]
		public string Area { get; set; }
	}
}
