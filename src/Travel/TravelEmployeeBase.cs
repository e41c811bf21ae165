namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Interfaces;
  using Tallatix.BusinessComponents.Core.Objects;

  /// <summary>
  /// Repräsentiert die Basisdatenen eines Mitarbeiters.
  /// </summary>
  [DataContract]
  public class TravelEmployeeBase : EmployeeBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TravelEmployeeBase"/> class.
    /// </summary>
    /// <param name="id">Entspricht der Property ID in LINQ.</param>
    /// <param name="employee">Repräsentiert ein Mitarbeiter.</param>
    internal TravelEmployeeBase(string id, EmployeeBase employee)
      : base(id)
    {
      // This copy takes over only the personnel number and the name fields. The expense group, car
      // and self-employed flag keep their defaults.
      this.PersonnelNumber = employee.PersonnelNumber;
      this.FirstName = employee.FirstName;
      this.LastName = employee.LastName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TravelEmployeeBase"/> class.
    /// </summary>
    /// <param name="id">Der wert wird der ID Eigenschaft zugewiesen.</param>
    /// <param name="source">Der Wert wird der PersonnelNumber Eigenschaft zugewiesen.</param>
    /// <param name="withCatalogs">Bestimmt ob in der Resources Eigenschaft des Objektes ein Verweis auf die Reiseliste hinzugefügt wird.</param>
    internal TravelEmployeeBase(string id, IEmployee source, bool withCatalogs)
      : base(id)
    {
      this.PersonnelNumber = source.Number;
      this.FirstName = source.FirstName;
      this.LastName = source.LastName;
      // CarId and ExpenseGroup are plain ints here, so the source must supply a value for both.
      this.ExpenseGroup = source.ExpenseGroup;
      this.ExpenseGroupName = source.ExpenseGroupName;
      this.CarId = source.CarId;
      this.SelfEmployed = source.SelfEmployed;

      // The trip list link is only added on request. A relative path is used, so it resolves
      // against the address of the employee resource.
      if (withCatalogs)
      {
        // Resources is expected to be created by the base, since it is used without a null check.
        this.Resources.Add(new Resource("List of trips", "./trips"));
      }
    }

    /// <summary>
    /// Gets or sets die Spesengruppe des Mitarbeiters.
    /// </summary>
    [DataMember]
    public int ExpenseGroup { get; set; }

    /// <summary>
    /// Gets or sets die Bezeichnung der Spesengruppe.
    /// </summary>
    [DataMember]
    public string ExpenseGroupName { get; set; }

    /// <summary>
    /// Gets or sets das zugeordnete Fahrzeug.
    /// </summary>
    [DataMember]
    public int CarId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether der Mitarbeiter selbständig ist.
    /// </summary>
    [DataMember]
    public bool SelfEmployed
    {
      get; 
      set;
    }
  }
}
