namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Deklariert grundlegende Optionen für das Reisekostenmodul.
  /// </summary>
  [DataContract]
  public class TravelExpensesOptions : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesOptions"/> class.
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public TravelExpensesOptions(string id)
      : base(id)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesOptions"/> class.
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="options"> Instanz von <see cref="IOptions"/>.</param>
    internal TravelExpensesOptions(string id, IOptions options)
      : base(id)
    {
      // Each option carries both a number and a text. Which of the two applies is decided by the
      // reader, since both are always filled.
      this.OptionsId = options.Id;
      this.Name = options.Name;
      // FriendlyName is turned into a string with ToString, so a null source throws here.
      this.FriendlyName = options.FriendlyName.ToString();
      // NumericalValue is a non-nullable int here, unlike in TravelExpensesAppOptions.
      this.NumericalValue = options.NumericalValue;
      this.TextualValue = options.TextualValue;
    }
  
    /// <summary>
    /// Gets or sets options identifier.
    /// </summary>
    [DataMember]
    public int OptionsId { get; set; }
    
    /// <summary>
    /// Gets or sets internal name (key) of the option.
    /// </summary>
    [DataMember]
    public string Name { get; set; }
    
    /// <summary>
    /// Gets or sets friendly name of the option.
    /// </summary>
    [DataMember]
    public string FriendlyName { get; set; }
    
    /// <summary>
    /// Gets or sets numerical value of the option.
    /// </summary>
    [DataMember]
    public int NumericalValue { get; set; }
    
    /// <summary>
    /// Gets or sets textual value of the option.
    /// </summary>
    [DataMember]
    public string TextualValue { get; set; }
  }
}
