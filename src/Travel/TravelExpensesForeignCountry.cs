namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Repräsentiert die Basisdatenen eines Auslandes.
  /// </summary>
  [DataContract]
  public class TravelExpensesForeignCountry
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesForeignCountry"/> class.
    /// </summary>
    /// <param name="foreignCountry">Instanz von <see cref="IForeignCountry"/>.</param>
    internal TravelExpensesForeignCountry(IForeignCountry foreignCountry)
    {
      // This class has no id base, unlike most of the other objects here, and is only built from
      // the record.
      this.ForeignCountryId = foreignCountry.Id;
      this.ForeignCountryName = foreignCountry.Name;
      // IsCity and ParentId let a city point to its country, or a country to a region. The
      // nullable flags are passed on unchanged.
      this.IsCity = foreignCountry.IsCity;
      this.ParentId = foreignCountry.ParentId;
      // IsEU stays nullable, so null means the record holds no value.
      this.IsEU = foreignCountry.IsEU;
      this.Nationality = foreignCountry.Nationality;
      this.ForeignCountryCode = foreignCountry.CountryCode;
    }
    
    /// <summary>
    /// Gets or sets eineindeutige Idenifizierung des Eintrags. 
    /// </summary>
    [DataMember]
    public int ForeignCountryId { get; set; }
    
    /// <summary>
    /// Gets or sets textuelle Bezeichnung des Datensatzes.  
    /// </summary>
    [DataMember]
    public string ForeignCountryName { get; set; }
    
    /// <summary>
    /// Gets or sets soll die Kennzeichnung "Stadt".
    /// </summary>
    [DataMember]
    public bool? IsCity { get; set; }
    
    /// <summary>
    /// Gets or sets das übergeordnete Land oder der übergeordneten Bereich (z. B.: EU).
    /// </summary>
    [DataMember]
    public int? ParentId { get; set; }
    
    /// <summary>
    /// Gets or sets europäische Union.
    /// </summary>
    [DataMember]
    public bool? IsEU { get; set; }
    
    /// <summary>
    /// Gets or sets staatsangehörigkeit des Landes.
    /// </summary>
    [DataMember]
    public string Nationality { get; set; }
    
    /// <summary>
    /// Gets or sets länderkennzeichen.
    /// </summary>
    [DataMember]
    public string ForeignCountryCode { get; set; }
  }
}
