namespace Lannetra.Service.Intranet.Travel
  {
    using System.Runtime.Serialization;
    using Lannetra.Service.Intranet.Connection;
    using Lannetra.TravelExpenses.Interfaces;

    /// <summary>
    /// Beinhaltet Daten zu Car.
    /// </summary>
    [DataContract]
    public class TravelExpensesCar : DataObjectBase
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="TravelExpensesCar"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      public TravelExpensesCar(string id)
        : base(id)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="TravelExpensesCar"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      /// <param name="car">Instanz von <see cref="ICar"/>.</param>
      internal TravelExpensesCar(string id, ICar car)
        : base(id)
      {
        // A car whose record has a null Official is treated as not official.
        this.CarId = car.Id;
        // LicenseNumber is copied as is, even when it is null.
        this.LicenseNumber = car.LicenseNumber;
        this.Official = car.Official ?? false;
      }

      /// <summary>
      /// Gets or sets eindeutige Identifizierung des Eintrags.
      /// </summary>
      [DataMember]
      public int CarId { get; set; }

      /// <summary>
      /// Gets or sets kennzeichen.
      /// </summary>
      [DataMember]
      public string LicenseNumber { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether dienstfahrzeug.
      /// </summary>
      [DataMember]
      public bool Official { get; set; }
    }
  }
