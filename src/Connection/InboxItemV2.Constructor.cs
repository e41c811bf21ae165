namespace Lannetra.Service.Intranet.Connection
{
	public partial class InboxItemV2
	{
		/// <summary>
		/// Erstellt einen Eintrag der Version 2 aus den Daten des Eintrags item1 und der Antragszusammenfassung request.
		/// </summary>
		public InboxItemV2(InboxItemV1 item1, RequestListItem request)
			: base(item1.Guid, item1.Creation, item1.Modification ?? item1.Creation, item1.Domain, item1.Area, item1.Specifier, item1.CompanyId, item1.EmployeeIdTo, item1.EmployeeIdFrom, item1.Contents)
		{
			Version = 2;
			Modification = item1.Modification;
			Request = request;
		}
	}
}
