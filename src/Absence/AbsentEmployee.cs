/*
 * Turns an absent employee's record into serializable data objects for the service. Each record
 * holds the absence period, absence type, booking type, contacts and department, plus one child
 * object per substitute. ReplyYesOrNo turns a boolean into a yes or no answer object.
 */
using Lannetra.Service.Intranet.Absence;
using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.AbsentTimes.Objects;
using Tallatix.BusinessComponents.Administration.Objects.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lannetra.Service.Intranet.Absence
{
    [DataContract]
    public class AbsentEmployee : DataObjectBase
    {
        internal AbsentEmployee(string id, AbsentEmployeeInfo absentEmployeeInfo)
            : base(id)
        {
            PersonName = absentEmployeeInfo.PersonName;
            DateFrom = absentEmployeeInfo.DateFrom;
            DateTo = absentEmployeeInfo.DateTo;
            AbsenceType = absentEmployeeInfo.AbsenceType;
            // The booking type is sent as its ToString text, so the contract carries a string
            // rather than the source type.
            AbsenceTimeBookingType = absentEmployeeInfo.AbsenceTimeBookingType.ToString();
            

            Mail = absentEmployeeInfo.Mail;
            Phone = absentEmployeeInfo.Phone;
            // The list is created here, so it stays empty rather than null when the source has no
            // substitutes.
            AbsenceSubstituteList = new List<AbsenceSubstitute>();
            // Substitutes are listed by ascending DateFrom, and each child object gets the
            // parent's id rather than one of its own.
            foreach (SubstituteInfo substitute in absentEmployeeInfo.SubstituteInfoList.ToList().OrderBy(x => x.DateFrom))
            {
                AbsenceSubstituteList.Add(new AbsenceSubstitute(id, substitute));
            }
            Department = absentEmployeeInfo.Department;
        }

        [DataMember]
        public string PersonName { get; private set; }

        [DataMember]
        public string Department { get; private set; }

        [DataMember]
        public DateTime DateFrom { get; private set; }

        [DataMember]
        public DateTime DateTo { get; private set; }

        [DataMember]
        public String AbsenceType { get; private set; }

        [DataMember]
        public String AbsenceTimeBookingType { get; private set; }

        [DataMember]
        public IList<AbsenceSubstitute> AbsenceSubstituteList { get; private set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Mail { get; set; }

    }

    [DataContract]
    public class AbsenceSubstitute : DataObjectBase
    {
        internal AbsenceSubstitute(string id, SubstituteInfo substituteInfo)
            : base(id)
        {
            PersonName = substituteInfo.PersonName;
            DateFrom = substituteInfo.DateFrom;
            DateTo = substituteInfo.DateTo;

            // DateAbsentTo starts at 1 January 2000 and takes the source value only if that value
            // is later than DateTime.MinValue, so an unset date is never sent as year 1.
            DateAbsentTo = new DateTime(2000, 1, 1);


            if (substituteInfo.DateAbsentTo > DateTime.MinValue)
            {
                DateAbsentTo = substituteInfo.DateAbsentTo;
            }

            // The substitute status is sent as its integer value.
            Status = (int)substituteInfo.SubstituteStatus;
            Mail = substituteInfo.Mail;
            Phone = substituteInfo.Phone;

            IdSubstitute = substituteInfo.IdSubstitute;

        }

        [DataMember]
        public Int32 IdSubstitute { get; set; }


        [DataMember]
        public string PersonName { get; set; }

        [DataMember]
        public DateTime DateFrom { get; set; }

        [DataMember]
        public DateTime DateTo { get; set; }

        [DataMember]
        public DateTime DateAbsentTo { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Mail { get; set; }

        [DataMember]
        public int Status { get; set; }



    }


    [DataContract]
    public class ReplyYesOrNo
    {
        internal ReplyYesOrNo(bool b)
        {
            // True gives "yes" and false gives "no"; no other answer values occur.
            Answer = b ? "yes" : "no";
        }
        [DataMember]
        public string Answer { get; set; }

    }
}
