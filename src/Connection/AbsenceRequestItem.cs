using System;
using System.Runtime.Serialization.Json;

using Tallatix.BusinessComponents.TravelExpenses.Objects.Interfaces.v3;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Version 2 des Eintrags in der Inbox - Absenzmodul
	/// Inhalt: Assenstype request item
	/// </summary>
	[DataContract]
	public class AbsenceRequestItem
	{
		/// <summary>
		/// Gets or sets the ArtNr.
		/// </summary>
		[DataMember(Name = "absenceTypeId")]
		public Int64 AbsenceTypeId { get; set; }

		/// <summary>Gets or sets the absence type.
		/// </summary>
		[DataMember(Name = "absenceType")]
		public string AbsenceType { get; set; }

		/// <summary>Gets or sets the company id.
		/// </summary>
		[DataMember(Name = "companyId")]
		public Int64 CompanyId { get; set; }
		/// <summary>Gets or sets the employee id.
		/// </summary>
		[DataMember(Name = "employeeId")]
		public Int64 EmployeeId { get; set; }

		/// <summary>Gets or sets the employee name.
		/// </summary>
		[DataMember(Name = "employeeName")]
		public string EmployeeName { get; set; }

		/// <summary>Gets or sets the half day.
		/// </summary>
		[DataMember(Name = "halfDay")]
		public string HalfDay { get; set; }

		/// <summary>Gets or sets the begin.
		/// </summary>
		[DataMember(Name = "begin")]
		public string Begin { get; set; }

		/// <summary>Gets or sets the end.
		/// </summary>
		[DataMember(Name = "end")]
		public string End { get; set; }

		/// <summary>Gets or sets the date info list.
		/// </summary>
		[DataMember(Name = "dateInfoList")]
		public DateInfoList[] DateInfoList { get; set; }

		/// <summary>Gets or sets the superior id.
		/// </summary>
		[DataMember(Name = "superiorId")]
		public Int64 SuperiorId { get; set; }

		/// <summary>Gets or sets the superior name.
		/// </summary>
		[DataMember(Name = "superiorName")]
		public string SuperiorName { get; set; }

		/// <summary>Gets or sets the comments.
		/// </summary>
		[DataMember(Name = "comments")]
		public string Comments { get; set; }

		/// <summary>Gets or sets the comments2.
		/// </summary>
		[DataMember(Name = "comments2")]
		public string Comments2 { get; set; }

		/// <summary>Gets or sets the reply comments.
		/// </summary>
		[DataMember(Name = "replyComments")]
		public string ReplyComments { get; set; }

		/// <summary>Gets or sets the reply comments2.
		/// </summary>
		[DataMember(Name = "replyComments2")]
		public string ReplyComments2 { get; set; }

		/// <summary>Gets or sets the status.
		/// </summary>
		[DataMember(Name = "status")]
		public string Status { get; set; }

		/// <summary>Gets or sets the antrag id.
		/// </summary>
		[DataMember(Name = "antragId")]
		public System.Guid AntragId { get; set; }
	}
}
