namespace Lannetra.Service.Intranet.Travel
  {
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Lannetra.Service.Intranet.Connection;
    using Lannetra.TravelExpenses.Interfaces;
    using Tallatix.BusinessComponents.Core.Objects;

    /// <summary>
    /// Beinhaltet Daten zu Receipt.
    /// </summary>
    [DataContract]
    public class Receipt : DataObjectBase
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="Receipt"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      public Receipt(string id)
        : base(id)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Receipt"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      /// <param name="receipt">Instanz von <see cref="IReceipt"/>.</param>
      /// <param name="travel">Instanz von <see cref="ITravel"/>.</param>
      internal Receipt(string id, IReceipt receipt, ITravel travel)
        : base(id)
      {
        // Every nullable source used below is read with .Value, so a missing AccountDate,
        // ReceiptDate, EndDate, Liter or BitList throws here.
        this.Number = receipt.Number;
        this.ReceiptDate = receipt.AccountDate.Value;
        // The time is set to 12:00 local and then converted to UTC. This keeps the calendar day
        // when a client shifts the value by a few hours, for example 12:00 in UTC+2 becomes 10:00
        // UTC on the same day.
        this.ReceiptDate = new DateTime(this.ReceiptDate.Year, this.ReceiptDate.Month, this.ReceiptDate.Day, 12, 0, 0).ToUniversalTime(); // Tallatix-Fehler, Datum geht evtl. am Web-Client verloren, deshalb 12 Uhr setzen.

        this.TripDate = receipt.ReceiptDate.Value;
        this.TripDate = new DateTime(this.TripDate.Year, this.TripDate.Month, this.TripDate.Day, 12, 0, 0).ToUniversalTime(); // Tallatix-Fehler, Datum geht evtl. am Web-Client verloren, deshalb 12 Uhr setzen.

        this.TripEndDate = receipt.EndDate.Value;
        this.TripEndDate = new DateTime(this.TripEndDate.Year, this.TripEndDate.Month, this.TripEndDate.Day, 12, 0, 0).ToUniversalTime(); // Tallatix-Fehler, Datum geht evtl. am Web-Client verloren, deshalb 12 Uhr setzen.

        // The receipt type is built first because YesNoAnswer below depends on its question type.
        this.ReceiptType = new ReceiptType(receipt.ReceiptTypeId.ToString(CultureInfo.InvariantCulture), receipt.ReceiptType);
            
        this.Gross = receipt.Gross;
        this.Net = receipt.Net;
        this.Deduction = receipt.Deduction;
        this.TaxRate = receipt.TaxRate;
        // The free-text fields default to empty strings, so clients never receive null for them.
        this.Remarks = receipt.Remark ?? string.Empty;

        this.Liters = receipt.Liter.Value;

        // A missing Bahncard value means false. Otherwise any nonzero value means true.
        this.Bahncard = receipt.Bahncard != null && Convert.ToBoolean(receipt.Bahncard.Value);

        this.InvitedPersons = receipt.ReasonForDinner_Persons ?? string.Empty;
        this.Occasion = receipt.ReasonForDinner_Reason ?? string.Empty;
        this.Location = receipt.ReasonForDinner_Location ?? string.Empty;

        // PaymentMethode must be loaded, because PaymentType reads Company.Value from it.
        this.PaymentType = new PaymentType(receipt.PaymentMethodId.ToString(CultureInfo.InvariantCulture), receipt.PaymentMethode);

        this.ParentReceiptId = receipt.ParentReceiptId;
        this.Code = receipt.Code;
        this.CountryId = receipt.CountryId;
        this.CurrencyId = receipt.CurrencyId;
        // Currency must be loaded, or reading ShortName throws.
        this.CurrencyShortName = receipt.Currency.ShortName;
        this.CurrencySymbol = receipt.Currency.Symbol;
        this.ExchangeRate = receipt.ExchangeRate;

        if (this.ReceiptType.YesNoQuestionType == YesNoQuestionType.WithBreakfast)
        {
          // The index is the trip date plus one day, minus the departure date. A receipt dated on
          // the departure day gives 1, so the day list is read one position past a zero-based day
          // offset. A date before departure, or too far after it, throws.
          var dayIndex = (this.TripDate.AddDays(1).Date - travel.DepartureDate.Value.Date).Days;
          this.YesNoAnswer = Convert.ToBoolean(travel.DailyCalculationCollection[dayIndex].Breakfast) ? YesNoAnswer.Yes : YesNoAnswer.No;
        }
        else
        {
          // For all other question types, a BitList of zero means No and any other value means
          // Yes.
          this.YesNoAnswer = receipt.BitList.Value == 0 ? YesNoAnswer.No : YesNoAnswer.Yes;
        }
      }

      /// <summary>
      /// Gets or sets Quittungsnummer.
      /// </summary>
      [DataMember]
      public string Number { get; set; }

      /// <summary>
      /// Gets or sets Erstelldatum.
      /// </summary>
      [DataMember]
      public DateTime ReceiptDate { get; set; }

      /// <summary>
      /// Gets or sets gilt nur bei Mehrtagesbelegen. Sonst entspricht das Datum dem Erstelldatum.
      /// </summary>
      [DataMember]
      public DateTime TripDate { get; set; }

      /// <summary>
      /// Gets or sets Enddatum.
      /// </summary>
      [DataMember]
      public DateTime TripEndDate { get; set; }

      /// <summary>
      /// Gets or sets Beleg-/Auslagenart.
      /// </summary>
      [DataMember]
      public ReceiptType ReceiptType { get; set; }

      /// <summary>
      /// Gets or sets Bruttobetrag.
      /// </summary>
      [DataMember]
      public decimal Gross { get; set; }

      /// <summary>
      /// Gets or sets Nettobetrag.
      /// </summary>
      [DataMember]
      public decimal Net { get; set; }

      /// <summary>
      /// Gets or sets MwSt.
      /// </summary>
      [DataMember]
      public decimal TaxRate { get; set; }

      /// <summary>
      /// Gets or sets Minderung.
      /// </summary>
      [DataMember]
      public decimal Deduction { get; set; }

      /// <summary>
      /// Gets or sets Bemerkung.
      /// </summary>
      [DataMember]
      public string Remarks { get; set; }

      /// <summary>
      /// Gets or sets Liter.
      /// </summary>
      [DataMember]
      public decimal Liters { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether Bahncard, wenn erforderlich.
      /// </summary>
      [DataMember]
      public bool Bahncard { get; set; }

      /// <summary>
      /// Gets or sets antwort auf die Ja/Nein-Fragestellung beim Erfassen.
      /// </summary>
      [DataMember]
      public YesNoAnswer YesNoAnswer { get; set; }

      /// <summary>
      /// Gets or sets anzahl und Tätigkeit der bewirteten Personen ist erforderlich. Beide Werte müssen im folgenden Feld auf dem Fahrtkostenblatt angegeben werden.
      /// </summary>
      [DataMember]
      public string InvitedPersons { get; set; }

      /// <summary>
      /// Gets or sets anlass.
      /// </summary>
      [DataMember]
      public string Occasion { get; set; }

      /// <summary>
      /// Gets or sets ort der Bewirtung.
      /// </summary>
      [DataMember]
      public string Location { get; set; }

      /// <summary>
      /// Gets or sets zahlungsart.
      /// </summary>
      [DataMember]
      public PaymentType PaymentType { get; set; }

      /// <summary>
      /// Gets or sets übergeordnete Zuweisung mit dem "Quittungsnummer" und "Auslagenart".
      /// </summary>
      [DataMember]
      public int? ParentReceiptId { get; set; }

      /// <summary>
      /// Gets or sets code.
      /// </summary>
      [DataMember]
      public string Code { get; set; }

      /// <summary>
      /// Gets or sets land. Identifizierung des Eintrags entspricht.
      /// </summary>
      [DataMember]
      public int CountryId { get; set; }

      /// <summary>
      /// Gets or sets währung. Identifizierung des Eintrags entspricht.
      /// </summary>
      [DataMember]
      public int CurrencyId { get; set; }

      /// <summary>
      /// Gets or sets textuelle Bezeichnung des Datensatzes.
      /// </summary>
      [DataMember]
      public string CurrencyShortName { get; set; }

      /// <summary>
      /// Gets or sets währungssymbol.
      /// </summary>
      [DataMember]
      public string CurrencySymbol { get; set; }

      /// <summary>
      /// Gets or sets wechselkurs.
      /// </summary>
      [DataMember]
      public decimal ExchangeRate { get; set; }
    }
  }
