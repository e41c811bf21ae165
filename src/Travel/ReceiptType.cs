namespace Lannetra.Service.Intranet.Travel
{
  using System.Runtime.Serialization;
  using Lannetra.Service.Intranet.Connection;
  using Lannetra.TravelExpenses.Constants;
  using Lannetra.TravelExpenses.Interfaces;

  /// <summary>
  /// Beinhaltet Daten zu ReceiptType.
  /// </summary>
  [DataContract]
  public class ReceiptType : DataObjectBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiptType"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    public ReceiptType(string id)
      : base(id)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiptType"/> class. 
    /// </summary>
    /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
    /// <param name="receiptType">Instanz von <see cref="IReceiptType"/>.</param>
    internal ReceiptType(string id, IReceiptType receiptType)
      : base(id)
    {
      this.ReceiptTypeId = receiptType.Id;
      this.Name = receiptType.Name;

      this.TaxKey = receiptType.TaxKey;

      // The low bits of ScreenFlag choose at most one question, with bit 1 first, then 2, then 4.
      // A flag of 6 therefore gets only the breakfast question.
      if ((receiptType.ScreenFlag & 1) != 0)
      {
        this.YesNoQuestionType = YesNoQuestionType.MoreThan50KM;
        this.YesNoQuestion = "Mehr als 50 KM ?";
      }
      else if ((receiptType.ScreenFlag & 2) != 0)
      {
        this.YesNoQuestionType = YesNoQuestionType.WithBreakfast;
        this.YesNoQuestion = "Pauschale Kürzung für Frühstück ?";
      }
      else if ((receiptType.ScreenFlag & 4) != 0)
      {
        this.YesNoQuestionType = YesNoQuestionType.WithLegalSpecifications;
        this.YesNoQuestion = "Gesetzliche Angaben ?";
      }
      else
      {
        // When no question bit is set, YesNoQuestion stays null.
        this.YesNoQuestionType = YesNoQuestionType.None;
      }

      // ShowEndDate comes from bit 1024 and ShowLiters from VehicleRelevant. The two are
      // independent and can be combined.
      this.DisplayProperties = DisplayProperties.None;
      if ((receiptType.ScreenFlag & 1024) != 0)
      {
        this.DisplayProperties |= DisplayProperties.ShowEndDate;
      }

      if (receiptType.VehicleRelevant)
      {
        this.DisplayProperties |= DisplayProperties.ShowLiters;
      }

      // A key of NotAllowed maps to None, as no input tax may be deducted. Reduced maps to
      // Reduced, every other key to Full.
      if (receiptType.TaxKey == TaxKeyType.NotAllowed)
      {
        this.VatType = VatType.None;
      }
      else
      {
        this.VatType = receiptType.TaxKey == TaxKeyType.Reduced
                   ? VatType.Reduced
                   : VatType.Full;
      }
    }

    /// <summary>
    /// Gets or sets eindeutige Identifizierung des Eintrags.
    /// </summary>
    [DataMember]
    public int ReceiptTypeId { get; set; }

    /// <summary>
    /// Gets or sets Bezeichnung.
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets Anzeigeeigenschaften für Beleg.
    /// </summary>
    [DataMember]
    public DisplayProperties DisplayProperties { get; set; }

    /// <summary>
    /// Gets or sets Mehrwertsteuerart.
    /// </summary>
    [DataMember]
    public VatType VatType { get; set; }

    /// <summary>
    /// Gets or sets Ja/Nein-Fragestellung beim Erfassen.
    /// </summary>
    [DataMember]
    public string YesNoQuestion { get; set; }

    /// <summary>
    /// Gets or sets Art der Ja/Nein-Fragestellung.
    /// </summary>
    [DataMember]
    public YesNoQuestionType YesNoQuestionType { get; set; }

    /// <summary>
    /// Gets or sets Steuerschlüssel.
    /// </summary>
    [DataMember]
    public TaxKeyType TaxKey { get; set; }
  }
}
