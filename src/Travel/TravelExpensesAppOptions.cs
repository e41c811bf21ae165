namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Beinhaltet Daten zu AppOptions.
  /// </summary>
  [DataContract]
  public class TravelExpensesAppOptions : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesAppOptions"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public TravelExpensesAppOptions(string id)
      : base(id)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelExpensesAppOptions"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="appOptions">Instanz von <see cref="IAppOptions"/>.</param>
    internal TravelExpensesAppOptions(string id, IAppOptions appOptions)
      : base(id)
    {
      // Input, NumericalValue and TextualValue are copied without any check of how they fit
      // together.
      this.AppOptionsId = appOptions.Id;
      // Name is the key that callers look an option up by.
      this.Name = appOptions.Name;
      this.Input = appOptions.Input;
      this.NumericalValue = appOptions.NumericalValue;
      this.TextualValue = appOptions.TextualValue;
    }

    /// <summary>
    /// Gets or sets eineindeutige Idenifizierung des Eintrags.
    /// </summary>
    [DataMember]
    public int AppOptionsId { get; set; }

    /// <summary>
    /// Gets or sets eindeutiger, programminterner Schlüsselbegriff.
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets eingabetyp.
    /// </summary>
    [DataMember]
    public int Input { get; set; }

    /// <summary>
    /// Gets or sets numerischer Verweis zum Wert.
    /// </summary>
    [DataMember]
    public int? NumericalValue { get; set; }

    /// <summary>
    /// Gets or sets textueller Verweis zum Wert.
    /// </summary>
    [DataMember]
    public string TextualValue { get; set; }
  }
}
