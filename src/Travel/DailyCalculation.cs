namespace Lannetra.Service.Intranet.Travel
  {
    using System;
    using System.Runtime.Serialization;
    using Lannetra;
    using Lannetra.Service.Intranet.Connection;
    using Lannetra.TravelExpenses.Constants;
    using Lannetra.TravelExpenses.Interfaces;
    using Tallatix.BusinessComponents.Core.Objects;

    /// <summary>
    /// Daten zur Tagesberechnung einer Dienstreise.
    /// </summary>
    [DataContract]
    public class DailyCalculation : DataObjectBase
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="DailyCalculation"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      public DailyCalculation(string id)
        : base(id)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="DailyCalculation"/> class. 
      /// </summary>
      /// <param name="id"> Für Linq erforderliches Datenfeld. </param>
      /// <param name="travelDailyCalculation"> Instanz von <see cref="ITravelDailyCalculation"/>. </param>
      internal DailyCalculation(string id, ITravelDailyCalculation travelDailyCalculation)
        : base(id)
      {
        // Every value is copied from the back-office record once, at construction, so later
        // changes to the record do not reach this object. The record must not be null, or the
        // first read throws.
        this.DayId = travelDailyCalculation.Id;
        this.EmployeeId = travelDailyCalculation.EmployeeId;
        this.TravelId = travelDailyCalculation.TravelId;
        this.Date = travelDailyCalculation.Date;
        this.CountryId = travelDailyCalculation.CountryId;
        this.FoodCountryId = travelDailyCalculation.FoodCountryId;
        this.Position = travelDailyCalculation.Position;
        // Reveal and FlatReduction keep the enum types of the record, so the serialized contract
        // depends on how those enums are declared.
        this.Reveal = travelDailyCalculation.Reveal;
        // Brummi is taken over as the raw nullable number with no lookup. Its meaning is left to
        // whoever reads it.
        this.Brummi = travelDailyCalculation.Brummi;
        this.MinibarName = travelDailyCalculation.MinibarName;
        this.MinibarAmount = travelDailyCalculation.MinibarAmount;
        // Each meal has its own country id and name, so breakfast, lunch and dinner can be rated
        // by different country tables on the same day. A null id is passed on unchanged.
        this.CountryBreakfastId = travelDailyCalculation.CountryBreakfastId;
        this.CountryBreakfastName = travelDailyCalculation.CountryBreakfastName;
        this.CountryLunchId = travelDailyCalculation.CountryLunchId;
        this.CountryLunchName = travelDailyCalculation.CountryLunchName;
        this.CountryDinnerId = travelDailyCalculation.CountryDinnerId;
        this.CountryDinnerName = travelDailyCalculation.CountryDinnerName;
        // The three meal flags are copied as given. Receipt reads Breakfast from the day list of
        // the trip to answer its breakfast question.
        this.Breakfast = travelDailyCalculation.Breakfast;
        this.Lunch = travelDailyCalculation.Lunch;
        this.Dinner = travelDailyCalculation.Dinner;
        this.NoFood = travelDailyCalculation.NoFood;
        // The record spells this member NoAccomodation, and it maps to NoAccommodation here. Keep
        // this pairing when renaming either side.
        this.NoAccommodation = travelDailyCalculation.NoAccomodation;
        this.FlatReduction = travelDailyCalculation.FlatReduction;
        // IndividualCalculation stays a nullable int even though its summary speaks of a list.
        // Null means the record holds no value.
        this.IndividualCalculation = travelDailyCalculation.IndividualCalculation;
      }

      /// <summary>
      /// Gets or sets für Linq erforderliches Datenfeld.
      /// </summary>
      [DataMember]
      public int DayId { get; set; }

      /// <summary>
      /// Gets or sets referenzierter Mitarbeiter.
      /// </summary>
      [DataMember]
      public int? EmployeeId { get; set; }

      /// <summary>
      /// Gets or sets referenzierte Reise.
      /// </summary>
      [DataMember]
      public int TravelId { get; set; }

      /// <summary>
      /// Gets or sets das Datum des Reisetages.
      /// </summary>
      [DataMember]
      public DateTime Date { get; set; }

      /// <summary>
      /// Gets or sets das referenzierte Land des aktuellen Reisetages, in welchem sich der Rei-sende übernachtet oder die erste Tätigkeit aufnimmt.
      /// </summary>
      [DataMember]
      public int CountryId { get; set; }

      /// <summary>
      /// Gets or sets das referenzierte Land von dem aus der Reisende eine berufliche Tätigkeit aufnimmt.
      /// </summary>
      [DataMember]
      public int? FoodCountryId { get; set; }

      /// <summary>
      /// Gets or sets die Lage des Reisetages (Anfang, Mitte, Ende oder Voll).
      /// </summary>
      [DataMember]
      public int Position { get; set; }

      /// <summary>
      /// Gets or sets die bisherige Aufdeckung der Tagesberechnung.
      /// </summary>
      [DataMember]
      public RevealType Reveal { get; set; }

      /// <summary>
      /// Gets or sets den Namen des Minibar-Dokumentes.
      /// </summary>
      [DataMember]
      public string MinibarName { get; set; }

      /// <summary>
      /// Gets or sets den Betrag aus der Minibarerstattung des Tagesblattes.
      /// </summary>
      [DataMember]
      public decimal MinibarAmount { get; set; }

      /// <summary>
      /// Gets or sets das referenzierte Land für die Frühstückstabelle. 
      /// </summary>
      [DataMember]
      public int? CountryBreakfastId { get; set; }

      /// <summary>
      /// Gets or sets name of the associated country for breakfast allowance table.
      /// </summary>
      [DataMember]
      public string CountryBreakfastName { get; set; }

      /// <summary>
      /// Gets or sets das referenzierte Land für die Mittagessentabelle. 
      /// </summary>
      [DataMember]
      public int? CountryLunchId { get; set; }

      /// <summary>
      /// Gets or sets name of the associated country for lunch allowance table.
      /// </summary>
      [DataMember]
      public string CountryLunchName { get; set; }

      /// <summary>
      /// Gets or sets das referenzierte Land für die Abendessentabelle. 
      /// </summary>
      [DataMember]
      public int? CountryDinnerId { get; set; }

      /// <summary>
      /// Gets or sets name of the associated country for dinner allowance table.
      /// </summary>
      [DataMember]
      public string CountryDinnerName { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether die gesetzlichen Regelungen nach dem bereisten Land (Übernachtung oder Erste Tätigkeit).
      /// </summary>
      [DataMember]
      public bool Breakfast { get; set; }

      /// <summary>
      /// Gets or sets referenzierte Brummistellung.
      /// </summary>
      [DataMember]
      public int? Brummi { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether die gesetzlichen Regelungen nach dem bereisten Mit-tagessenland.
      /// </summary>
      [DataMember]
      public bool Lunch { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether die gesetzlichen Regelungen nach dem bereisten Abendessenland.
      /// </summary>
      [DataMember]
      public bool Dinner { get; set; }

      /// <summary>
      /// Gets or sets den referenzierten Grund für den Nichtbezug von Verpflegung.
      /// </summary>
      [DataMember]
      public int? NoFood { get; set; }

      /// <summary>
      /// Gets or sets den referenzierten Grund für den Nichtbezug von Übernachtung.
      /// </summary>
      [DataMember]
      public int? NoAccommodation { get; set; }

      /// <summary>
      /// Gets or sets die Art der sachverhaltsnahen Kürzungen für den Tag.
      /// </summary>
      [DataMember]
      public NoncashBenefitType FlatReduction { get; set; }

      /// <summary>
      /// Gets or sets zeigt eine Liste der Nummern der manuell abweichenden Berechnung des Tages.
      /// </summary>
      [DataMember]
      public int? IndividualCalculation { get; set; }
    }
  }
