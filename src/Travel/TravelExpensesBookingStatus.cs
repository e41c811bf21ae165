namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Beinhaltet Daten zu BookingStatus.
  /// </summary>
  [DataContract]
  public class TravelExpensesBookingStatus : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesBookingStatus"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public TravelExpensesBookingStatus(string id)
      : base(id)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesBookingStatus"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="bookingStatus">Instanz von <see cref="IBookingStatus"/>.</param>
    internal TravelExpensesBookingStatus(string id, IBookingStatus bookingStatus)
      : base(id)
    {
      // This is a straight copy of the status record.
      this.BookingStatusId = bookingStatus.Id;
      this.Name = bookingStatus.Name;
      this.ShortName = bookingStatus.ShortName;
      // StatusNumber can be null, and then a comparison with IntelligentChoice.ManualValue does
      // not apply.
      this.StatusNumber = bookingStatus.StatusNumber;
      // Level is passed on unchanged and is not checked here.
      this.Level = bookingStatus.Level;
    }

    /// <summary>
    /// Gets or sets eineindeutige Idenifizierung des Eintrags. 
    /// </summary>
    /// <remarks>
    /// Liegt der Wert unter der Konstante IntelligentChoice.ManualValue, so ist die Reisekostenabrechnung verbucht. 
    /// Bei einem Wert größer als IntelligentChoice.ManualValue ist die Reisekostenabrechnung noch nicht verbucht und kann somit teilweise bearbeitet werden. 
    /// </remarks>
    [DataMember]
    public int BookingStatusId { get; set; }

    /// <summary>
    /// Gets or sets bezeichnung.
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets kurzbezeichnung.
    /// </summary>
    [DataMember]
    public string ShortName { get; set; }

    /// <summary>
    /// Gets or sets statusnummer.
    /// </summary>
    /// <remarks>
    /// Liegt der Wert unter der Konstante IntelligentChoice.ManualValue, so ist die Reisekostenabrechnung verbucht. 
    /// Bei einem Wert größer als IntelligentChoice.ManualValue ist die Reisekostenabrechnung noch nicht verbucht und kann somit teilweise bearbeitet werden. 
    /// </remarks>
    [DataMember]
    public int? StatusNumber { get; set; }

    /// <summary>
    /// Gets or sets statuslevel.
    /// </summary>
    [DataMember]
    public int? Level { get; set; }
  }
}
