namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Repräsentiert die Basisdatenen eines Währungsumrechnungskurses.
  /// </summary>
  [DataContract]
  public class TravelExpensesCurrencyExchangeRate
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesCurrencyExchangeRate"/> class.
    /// </summary>
    /// <param name="currencyExchangeRate">Instanz von <see cref="ICurrencyExchangeRate"/>.</param>
    internal TravelExpensesCurrencyExchangeRate(ICurrencyExchangeRate currencyExchangeRate)
    {
      // The rate converts from CurrencyFromId to CurrencyToId, in relation to Unit units.
      this.CurrencyFromId = currencyExchangeRate.CurrencyFromId;
      this.CurrencyToId = currencyExchangeRate.CurrencyToId;
      // The rate is a double here, while receipts hold a decimal rate, so converting between them
      // may change the last digits.
      this.ExchangeRate = currencyExchangeRate.ExchangeRate;
      this.Unit = currencyExchangeRate.Unit;
    }

    /// <summary>
    /// Gets or sets referenz auf Ausgangswährung.
    /// </summary>
    [DataMember]
    public int CurrencyFromId { get; set; }
    
    /// <summary>
    /// Gets or sets referenz auf Zielwährung.
    /// </summary>
    [DataMember]
    public int CurrencyToId { get; set; }
    
    /// <summary>
    /// Gets or sets wechselkurs.
    /// </summary>
    [DataMember]
    public double? ExchangeRate { get; set; }
    
    /// <summary>
    /// Gets or sets bezugswert für den Wechselkurs.
    /// </summary>
    [DataMember]
    public int? Unit { get; set; }
  }
}
