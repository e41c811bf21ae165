/*
 * Models one trip for serialization, built either directly from lists or by copying an ITravel
 * record together with its receipts and daily calculations. The ITravel constructor maps each
 * source field onto a property, converts both dates to UTC and splits the crossing locations into
 * waypoints. It also wraps every receipt and daily calculation in its own object keyed by its
 * invariant-culture id, and optionally copies printed calculation totals into Berechnungsdaten.
 * GetTravelType turns the travel key into a one-letter code that TripBase reuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Lannetra.Service.Intranet.Absence.Templates;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.ReisekostenDtos;
using Lannetra.TravelExpenses.Constants;
using Lannetra.TravelExpenses.Interfaces;

namespace Lannetra.Service.Intranet.Travel
{
    [DataContract]
    public class Trip : DataObjectBase
    {
        /// <summary>
        /// Initialized inline so the ITravel constructor can assign totals to it without creating
        /// the container first.
        /// </summary>
        [DataMember]
        public BerechnungsDaten Berechnungsdaten { get; set; } = new BerechnungsDaten();

        [DataMember]
        public IEnumerable<string> DocumentNames { get; set; } = new List<string>();

        /// <summary>
        /// Starts with empty waypoint, receipt and daily-calculation lists; all scalar fields keep
        /// their defaults.
        /// </summary>
        public Trip(string id)
            : base(id)
        {
            Waypoints = new List<string>();
            Receipts = new List<Receipt>();
            DailyCalculations = new List<DailyCalculation>();
        }

        /// <summary>
        /// The daily-calculation list is stored as the same reference, so later changes by the
        /// caller show up in this trip.
        /// </summary>
        public Trip(string id, string one, string other, List<DailyCalculation> dailys)
            : base(id)
        {
            Waypoints = new List<string>();
            Receipts = new List<Receipt>();
            DailyCalculations = dailys;
        }
        internal Trip(string id, ITravel travel, ITravelRequestInfo request, IMyCenterReisedruckdaten reisedruckdaten = null)
            : base(id)
        {
            Waypoints = new List<string>();
            Receipts = new List<Receipt>();
            DailyCalculations = new List<DailyCalculation>();

            // Missing departure, destination and reason become empty strings, while the other
            // copied fields keep the source's nulls.
            Departure = travel.DepartureLocation ?? string.Empty;
            if (!string.IsNullOrEmpty(travel.CrossingLocation))
            {
                // Each entry is trimmed and empty entries are kept, so "A; B;" yields "A", "B" and
                // "".
                foreach (string waypoint in travel.CrossingLocation.Split(';'))
                {
                    Waypoints.Add(waypoint.Trim());
                }
            }

            CarId = travel.CarId;
            SelfEmployed = travel.SelfEmployed;
            Destination = travel.TargetLocation ?? string.Empty;
            // Both dates must be set on the source, because Value throws InvalidOperationException
            // when null; ToUniversalTime treats an Unspecified kind as local time.
            DepartureDate = travel.DepartureDate.Value.ToUniversalTime();
            ArrivalDate = travel.ArrivalDate.Value.ToUniversalTime();
            Reason = travel.Purpose ?? string.Empty;
            ExpenseGroupId = travel.ExpenseGroupId;
            OfficeKM = travel.OfficeKM;
            IsPartOfMultiTravel = travel.IsPartOfMultiTravel;
            TachoStart = travel.TachoStart;
            State = travel.State;
            UseFoodFlatRate = travel.UseFoodFlatRate;
            UseAccommodationFlatRate = travel.UseAccommodationFlatRate;
            SeparatedNoncashBenefit = travel.SeparatedNoncashBenefit;
            LimitBefore14 = travel.LimitBefore14;
            VehicleType = travel.VehicleType;
            LicenseNumber = travel.LicenseNumber;
            Official = travel.Official;
            IsCalculated = travel.IsCalculated;
            AdditionalCharge = travel.AdditionalCharge;
            TravelRequest = travel.TravelRequest;
            Number = travel.Number;
            Type = GetTravelType(travel.Type);

            foreach (IReceipt receipt in travel.ReceiptCollection)
            {
                // Each receipt also gets the parent travel passed in alongside its own data.
                Receipts.Add(new Receipt(receipt.Id.ToString(CultureInfo.InvariantCulture), receipt, travel));
            }

            foreach (ITravelDailyCalculation dailyCalculation in travel.DailyCalculationCollection)
            {
                DailyCalculations.Add(new DailyCalculation(dailyCalculation.Id.ToString(CultureInfo.InvariantCulture), dailyCalculation));
            }

            // Print data is optional; without it Berechnungsdaten keeps its defaults.
            if (reisedruckdaten != null)
            {
                Berechnungsdaten.SummeVorschuss = reisedruckdaten.SummeVorschuss;
                Berechnungsdaten.SummeZahlungsarten = reisedruckdaten.SummeZahlungsarten;
                Berechnungsdaten.AbzugSachbezuege = reisedruckdaten.AbzugSachbezuege;
                foreach (var tagesangabe in reisedruckdaten.Tagesangaben)
                {
                    Berechnungsdaten.Tagesangaben.Add(new TagesangabeBerechnet(tagesangabe));
                }
            }

            // A missing request is treated as state 0 before conversion to text.
            TravelRequestState = TravelRequestListHandlers.RequestStatusAsText(request?.RequestState ?? 0);
        }

        /// <summary>
        /// Abroad maps to A and Business to B; Domestic, null and any other value fall through to
        /// I, so an unset type reads as domestic.
        /// </summary>
        internal static string GetTravelType(TravelKeyType? travelType)
        {
            switch (travelType)
            {
                case TravelKeyType.Abroad:
                    return "A";
                case TravelKeyType.Business:
                    return "B";
                case TravelKeyType.Domestic:
                default:
                    return "I";
            }
        }

        /// <summary>
        /// Null arguments are replaced with empty lists, so the collection properties are not null
        /// after this constructor.
        /// </summary>
        internal Trip(string id, List<string> waypoints, List<Receipt> receipts, List<DailyCalculation> dailyCalculations)
            : base(id)
        {
            Waypoints = waypoints ?? new List<string>();
            Receipts = receipts ?? new List<Receipt>();
            DailyCalculations = dailyCalculations ?? new List<DailyCalculation>();
        }

        [DataMember]
        public int? CarId { get; set; }

        [DataMember]
        public bool SelfEmployed { get; set; }

        [DataMember]
        public string Departure { get; set; }

        /// <summary>
        /// The private setter leaves replacement to the constructors; callers change the contents
        /// in place.
        /// </summary>
        [DataMember]
        public IList<string> Waypoints { get; private set; }

        [DataMember]
        public string Destination { get; set; }

        [DataMember]
        public DateTime DepartureDate { get; set; }

        [DataMember]
        public DateTime ArrivalDate { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public IList<Receipt> Receipts { get; private set; }

        [DataMember]
        public IList<DailyCalculation> DailyCalculations { get; private set; }

        [DataMember]
        public int? ExpenseGroupId { get; set; }

        [DataMember]
        public string ExpenseGroupName { get; set; }

        [DataMember]
        public int OfficeKM { get; set; }

        [DataMember]
        public int? IsPartOfMultiTravel { get; set; }

        [DataMember]
        public int? TachoStart { get; set; }

        [DataMember]
        public int? State { get; set; }

        [DataMember]
        public FoodCalculationType? UseFoodFlatRate { get; set; }

        [DataMember]
        public AccommodationCalcType? UseAccommodationFlatRate { get; set; }

        [DataMember]
        public SeparatedNoncashBenefitCalcType SeparatedNoncashBenefit { get; set; }

        [DataMember]
        public int? LimitBefore14 { get; set; }

        [DataMember]
        public VehicleKeyType VehicleType { get; set; }

        [DataMember]
        public string LicenseNumber { get; set; }

        [DataMember]
        public bool Official { get; set; }

        [DataMember]
        public int IsCalculated { get; set; }

        [DataMember]
        public int AdditionalCharge { get; set; }

        [DataMember]
        public int TravelRequest { get; set; }

        [DataMember]
        public string TravelRequestState { get; set; }

        [DataMember]
        public string Number { get; set; }
    }
}
