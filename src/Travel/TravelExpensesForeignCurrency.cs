namespace Lannetra.Service.Intranet.Travel
{
  using System;
  using System.Runtime.Serialization;
  using Lannetra.TravelExpenses.Constants;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Repräsentiert die Basisdatenen einer Fremdwährungen.
  /// </summary>
  [DataContract]
  public class TravelExpensesForeignCurrency
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesForeignCurrency"/> class.
    /// </summary>
    /// <param name="foreignCurrency">Instanz von <see cref="IForeignCurrency"/>.</param>
    internal TravelExpensesForeignCurrency(IForeignCurrency foreignCurrency)
    {
      // Each row ties a country to one currency for the range from BeginDate to EndDate. Choosing
      // the row for a date is left to the reader.
      this.ForeignCountryId = foreignCurrency.CountryId;
      this.ForeignCurrencyId = foreignCurrency.CurrencyId;
      this.BeginDate = foreignCurrency.BeginDate;
      this.EndDate = foreignCurrency.EndDate;
      this.ForeignCurrencyName = foreignCurrency.CurrencyName;
      this.ForeignCurrencyShortName = foreignCurrency.CurrencyShortName;
      // The rate can be null, and Status must be checked before the rate is used.
      this.ForeignCurrencyRate = foreignCurrency.CurrencyRate;
      this.Status = foreignCurrency.CurrencyStatus;
    }
    
    /// <summary>
    /// Gets or sets referenz auf ein Staat.
    /// </summary>
    [DataMember]
    public int ForeignCountryId { get; set; }
    
    /// <summary>
    /// Gets or sets eineindeutige Idenifizierung des Eintrags.
    /// </summary>
    [DataMember]
    public int ForeignCurrencyId { get; set; }
    
    /// <summary>
    /// Gets or sets gültig ab.
    /// </summary>
    [DataMember]
    public DateTime BeginDate { get; set; }
    
    /// <summary>
    /// Gets or sets gültig bis.
    /// </summary>
    [DataMember]
    public DateTime EndDate { get; set; }
    
    /// <summary>
    /// Gets or sets textuelle Bezeichnung des Datensatzes.
    /// </summary>
    [DataMember]
    public string ForeignCurrencyName { get; set; }
    
    /// <summary>
    /// Gets or sets internationale Bezeichnung des Datensatzes. Oder ein zweistelliger Buchstabenkürzel (z.B.: EUR) für Währungen die im SWIF-Format hinterlegt sindoder die Länderkennung (z.B.: USA) für Dollarwerte.
    /// </summary>
    [DataMember]
    public string ForeignCurrencyShortName { get; set; }
    
    /// <summary>
    /// Gets or sets wechselkurs.
    /// </summary>
    [DataMember]
    public decimal? ForeignCurrencyRate { get; set; }
    
    /// <summary>
    /// Gets or sets status zum Datensatz.
    /// </summary>
    [DataMember]
    public CurrencyStatusType Status { get; set; }
  }
}
