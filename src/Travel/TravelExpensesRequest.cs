namespace Lannetra.Service.Intranet.Travel
{
  using System;
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Repräsentiert einen Antrag auf Dienstreise.
  /// </summary>
  [DataContract]
  public class TravelExpensesRequest : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesRequest"/> class.
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public TravelExpensesRequest(string id)
      : base(id)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesRequest"/> class.
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="travelRequest">Instanz von <see cref="ITravelRequestInfo"/>.</param>
    internal TravelExpensesRequest(string id, ITravelRequestInfo travelRequest)
      : base(id)
    {
      // All fields are copied one to one except TravelType, which is turned into text.
      this.RequestId = travelRequest.RequestId;
      this.EmployeeId = travelRequest.EmployeeId;
      this.TravelId = travelRequest.TravelId;
      // RequestTypeId is the numeric key, and RequestType below is its display name.
      this.RequestTypeId = travelRequest.RequestTypeId;
      // Superior data is copied as given and can be null when no approver is set.
      this.SuperiorId = travelRequest.SuperiorId;
      // RequestState and TravelState stay as raw numbers and are not mapped to an enum here.
      this.RequestState = travelRequest.RequestState;
      this.TravelState = travelRequest.TravelState;
      // Domestic trips are sent as the text "Inland". All other types are sent as the enum name,
      // so renaming an enum member changes what clients receive.
      this.TravelType = travelRequest.Type != Lannetra.TravelExpenses.Constants.TravelKeyType.Domestic ? travelRequest.Type.ToString() : "Inland";
      this.EmployeeNumber = travelRequest.EmployeeNumber;
      this.LastName = travelRequest.LastName;
      this.FirstName = travelRequest.FirstName;
      this.SuperiorNumber = travelRequest.SuperiorNumber;
      this.SuperiorLastName = travelRequest.SuperiorLastName;
      this.SuperiorFirstName = travelRequest.SuperiorFirstName;
      this.TravelNumber = travelRequest.TravelNumber;
      this.RequestType = travelRequest.RequestType;
      this.Remark = travelRequest.Remark;
      // Guid is passed through as a string and is not parsed.
      this.Guid = travelRequest.Guid;
      this.DepartureLocation = travelRequest.DepartureLocation;
      this.CrossingLocation = travelRequest.CrossingLocation;
      this.TargetLocation = travelRequest.TargetLocation;
      this.Purpose = travelRequest.Purpose;
      // TravelGross is not nullable here.
      this.TravelGross = travelRequest.TravelGross;
      // All the dates stay nullable, and a missing date is passed on as null.
      this.TravelStartDate = travelRequest.TravelStartDate;
      this.TravelEndDate = travelRequest.TravelEndDate;
      this.CreatedDate = travelRequest.CreatedDate;
      this.ModifiedDate = travelRequest.ModifiedDate;
    }

    /// <summary>
    /// Gets or sets eindeutige Identifizierung des Eintrags. 
    /// </summary>
    [DataMember]
    public int RequestId { get; set; }

    /// <summary>
    /// Gets or sets zuordnung auf den Mitarbeiter.
    /// </summary>
    [DataMember]
    public int? EmployeeId { get; set; }

    /// <summary>
    /// Gets or sets zuordnung auf den Trip (bei Buchung gesetzt).
    /// </summary>
    [DataMember]
    public int? TravelId { get; set; }

    /// <summary>
    /// Gets or sets zuordnung auf den Antragstyp.
    /// </summary>
    [DataMember]
    public int? RequestTypeId { get; set; }

    /// <summary>
    /// Gets or sets speichert zuordnung auf den Genehmiger (Vorgesetzter).
    /// </summary>
    [DataMember]
    public int? SuperiorId { get; set; }

    /// <summary>
    /// Gets or sets speichert ob Antrage noch genehmigt werden muss.
    /// </summary>
    [DataMember]
    public int? RequestState { get; set; }

    /// <summary>
    /// Gets or sets travelstate.
    /// </summary>
    [DataMember]
    public int? TravelState { get; set; }

    /// <summary>
    /// Gets or sets ausland/inland (Domestic = Inland, alles andere = Ausland).
    /// </summary>
    [DataMember]
    public string TravelType { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string EmployeeNumber { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string LastName { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string FirstName { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string SuperiorNumber { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string SuperiorLastName { get; set; }

    /// <summary>
    /// Gets or sets name der beteiligten Mitarbeiter.
    /// </summary>
    [DataMember]
    public string SuperiorFirstName { get; set; }

    /// <summary>
    /// Gets or sets trip number.
    /// </summary>
    [DataMember]
    public string TravelNumber { get; set; }

    /// <summary>
    /// Gets or sets antragstyp-bezeichnung.
    /// </summary>
    [DataMember]
    public string RequestType { get; set; }

    /// <summary>
    /// Gets or sets grund der ablehnung u.dgl. 
    /// </summary>
    [DataMember]
    public string Remark { get; set; }

    /// <summary>
    /// Gets or sets eindeutige id.
    /// </summary>
    [DataMember]
    public string Guid { get; set; }

    /// <summary>
    /// Gets or sets abreiseort.
    /// </summary>
    [DataMember]
    public string DepartureLocation { get; set; }

    /// <summary>
    /// Gets or sets grenzübergang.
    /// </summary>
    [DataMember]
    public string CrossingLocation { get; set; }

    /// <summary>
    /// Gets or sets zielort.
    /// </summary>
    [DataMember]
    public string TargetLocation { get; set; }

    /// <summary>
    /// Gets or sets reisegrund.
    /// </summary>
    [DataMember]
    public string Purpose { get; set; }

    /// <summary>
    /// Gets or sets auslandsreisepauschale.
    /// </summary>
    [DataMember]
    public decimal TravelGross { get; set; }

    /// <summary>
    /// Gets or sets reisebeginn.
    /// </summary>
    [DataMember]
    public DateTime? TravelStartDate { get; set; }

    /// <summary>
    /// Gets or sets reiseende.
    /// </summary>
    [DataMember]
    public DateTime? TravelEndDate { get; set; }

    /// <summary>
    /// Gets or sets wann der antrag erstellt wurde.
    /// </summary>
    [DataMember]
    public DateTime? CreatedDate { get; set; }

    /// <summary>
    /// Gets or sets wann der antrag bearbeitet wurde.
    /// </summary>
    [DataMember]
    public DateTime? ModifiedDate { get; set; }
  }
}
