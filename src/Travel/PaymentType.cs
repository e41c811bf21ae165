namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Enthält Funktionen zum Zugriff auf eine einzelne Entität.
  /// </summary>
  [DataContract]
  public class PaymentType : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentType"/> class.
    /// </summary>
    /// <param name="id">Für Linq erforderliches Datenfeld. </param>
    public PaymentType(string id)
      : base(id)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentType"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="paymentType"> Instanz von <see cref="IPaymentMethod"/>. </param>
    internal PaymentType(string id, IPaymentMethod paymentType)
      : base(id)
    {
      // Only the name and the payer are taken over. All other details of the payment method are
      // dropped.
      this.Name = paymentType.Name;
      // Company.Value throws if the record leaves Company null. True maps to Employer and
      // false maps to Employee.
      this.Payer = paymentType.Company.Value ? Payer.Employer : Payer.Employee;
    }

    /// <summary>
    /// Gets or sets Bezeichnung.
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets Zahlungsverantwortlicher.
    /// </summary>
    [DataMember]
    public Payer Payer { get; set; }
  }
}
