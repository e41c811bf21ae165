namespace Lannetra.Service.Intranet.Travel
{
  using System;
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Beinhaltet Daten zu TaxRate.
  /// </summary>
  [DataContract]
  public class TravelExpensesTaxRates : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesTaxRates"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public TravelExpensesTaxRates(string id)
      : base(id)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesTaxRates"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="taxRate">Instanz von <see cref="ITaxRate"/>.</param>
    internal TravelExpensesTaxRates(string id, ITaxRate taxRate)
      : base(id)
    {
      // This is a straight copy. ValidFrom, Full and Half stay nullable, and a null rate is passed
      // to the client unchanged.
      this.TaxRateId = taxRate.Id;
      this.CurrencyId = taxRate.CurrencyId;
      // A rate is found by currency and ValidFrom. Picking the rate in force on a date is left to
      // the reader.
      this.ValidFrom = taxRate.ValidFrom;
      this.Full = taxRate.Full;
      this.Half = taxRate.Half;
    }

    /// <summary>
    /// Gets or sets eineindeutige Idenifizierung des Eintrags.
    /// </summary>
    [DataMember]
    public int TaxRateId { get; set; }

    /// <summary>
    /// Gets or sets referenz auf Währung.
    /// </summary>
    [DataMember]
    public int CurrencyId { get; set; }

    /// <summary>
    /// Gets or sets gültig ab.
    /// </summary>
    [DataMember]
    public DateTime? ValidFrom { get; set; }

    /// <summary>
    /// Gets or sets den vollen Pauschalsatz.
    /// </summary>
    [DataMember]
    public decimal? Full { get; set; }

    /// <summary>
    /// Gets or sets den halben Pauschalsatz.
    /// </summary>
    [DataMember]
    public decimal? Half { get; set; }
  }
}
