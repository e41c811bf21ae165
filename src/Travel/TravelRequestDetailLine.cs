/*
 * Carries one travel request row as a data contract: request metadata such as names, status and
 * dates, followed by the trip's route, purpose, gross amount and attached document names. Member
 * names double as serialized names because no DataMember sets a Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Travel
{
    [DataContract]
    internal class TravelRequestDetailLine
    {
        [DataMember]
        public string absenceType { get; set; }
        [DataMember]
        public string employeeName { get; set; }
        [DataMember]
        public string superiorName { get; set; }
        [DataMember]
        public string status { get; set; }
        /// <summary>
        /// Nullable, so a missing date serializes as null rather than as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? begin { get; set; }
        [DataMember]
        public DateTime? end { get; set; }
        [DataMember]
        public DateTime? written { get; set; }
        [DataMember]
        public DateTime? changed { get; set; }

        [DataMember]
        public string travelNumber { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string departureLocation { get; set; }
        [DataMember]
        public string crossingLocation { get; set; }
        [DataMember]
        public string targetLocation { get; set; }
        [DataMember]
        public string purpose { get; set; }
        [DataMember]
        public decimal travelGross { get; set; }

        [DataMember]
        public int travelId { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can enumerate it without a null check when nothing
        /// was assigned.
        /// </summary>
        [DataMember]
        public IEnumerable<string> documentNames { get; set; } = new List<string>();
    }
}
