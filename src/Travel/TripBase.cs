/*
 * Summarizes a travel record for serialization. It copies most ITravel fields much as Trip does,
 * but with nullable dates, untrimmed waypoints and an extra readable travel type alongside the
 * one-letter code from Trip.GetTravelType. The waypoint list is exposed read-only and is created
 * on demand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lannetra.Service.Intranet.Connection;
using Lannetra.TravelExpenses.Constants;

namespace Lannetra.Service.Intranet.Travel
{
    [DataContract]
    public class TripBase : DataObjectBase
    {
        /// <summary>
        /// Backs WaypointList; the getter recreates it when null, so the property does not return
        /// null.
        /// </summary>
        private IList<string> _waypointList;

        [DataMember]
        public IEnumerable<string> DocumentNames { get; set; } = new List<string>();

        internal TripBase(string id, Lannetra.TravelExpenses.Interfaces.ITravel travel, bool withCatalogs)
            : base(id)
        {
            Number = travel.Number;
            CarId = travel.CarId;
            SelfEmployed = travel.SelfEmployed;
            // Both dates must be present on the source, because Value throws when either is null;
            // the stored value is converted to UTC even though the property type allows null.
            DepartureDate = travel.DepartureDate.Value.ToUniversalTime();
            // Departure and Destination are copied as they are, so a null source location stays
            // null, unlike in Trip.
            Departure = travel.DepartureLocation;
            ArrivalDate = travel.ArrivalDate.Value.ToUniversalTime();

            Purpose = travel.Purpose;

            // Null or the enum's default value reads as Inland; any other value uses its enum
            // member name through ToString.
            TravelType = travel.Type == null || travel.Type == default(TravelKeyType) ? "Inland" : travel.Type.ToString();
            Type = Trip.GetTravelType(travel.Type);

            _waypointList = new List<string>();
            // CrossingLocation must not be null, because Trim is called on it first.
            // Whitespace-only text yields no waypoints; other text is split on ';' with each part
            // kept untrimmed, so "A; B" gives "A" and " B".
            if (!string.IsNullOrEmpty(travel.CrossingLocation.Trim()))
            {
                foreach (string waypoint in travel.CrossingLocation.Split(';'))
                {
                    WaypointList.Add(waypoint);
                }
            }
            Destination = travel.TargetLocation;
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
        }

        [DataMember]
        public int? CarId { get; set; }

        [DataMember]
        public bool SelfEmployed { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public DateTime? DepartureDate { get; set; }

        [DataMember]
        public DateTime? ArrivalDate { get; set; }

        [DataMember]
        public string TravelType { get; set; }

        [DataMember]
        public string Purpose { get; set; }

        [DataMember]
        public string Departure { get; set; }

        [DataMember]
        public IList<string> WaypointList
        {
            // Lazy creation keeps the list non-null even when the object was built without running
            // this class's constructor.
            get { return _waypointList ?? (_waypointList = new List<string>()); }
        }

        [DataMember]
        public string Destination { get; set; }

        [DataMember]
        public int? ExpenseGroupId { get; set; }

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

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        [DataMember]
        public string TravelRequestState { get; set; }
    }
}
