/*
 * Packs an exception's type, message and stack trace into a data contract for the client, with a
 * fixed class name and the target action given as text.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Lannetra.Service.Intranet.Connection
{
	/// <summary>
	/// Exceptionclass which is createt on the Server and sent to the Client.
	/// </summary>
	[DataContract]
	public class MyCenterServerException
	{
		public MyCenterServerException(Exception ex)
		{
			this.ExceptionType = ex.GetType().ToString();
			this.Message = ex.Message;
			this.StackTrace = ex.StackTrace;
			this.ExceptionTarget = ExceptionTarget.ShowToast;
			Text = string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2} {3}", ExceptionType, Message, ExceptionTarget, StackTrace);
		}

		/// <summary>
		/// Text is built again after the target is set, because the chained constructor formatted
		/// it with ShowToast.
		/// </summary>
		public MyCenterServerException(Exception ex, ExceptionTarget target)
			: this(ex)
		{
			this.ExceptionTarget = target;
			Text = string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2} {3}", ExceptionType, Message, ExceptionTarget, StackTrace);
		}

		/// <summary>
		/// Always serializes as "ServerException"; the empty setter discards any value.
		/// </summary>
		[DataMember]
		public string ClassName { get { return "ServerException"; } set { } }

		[DataMember]
		public string ExceptionType { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public string StackTrace { get; set; }

		/// <summary>
		/// Not a data member itself; Action sends its name instead.
		/// </summary>
		public ExceptionTarget ExceptionTarget { get; set; }

		[DataMember]
		public string Action { get { return ExceptionTarget.ToString(); } set { } }

		[DataMember]
		public string Text { get; set; }
	}
}
