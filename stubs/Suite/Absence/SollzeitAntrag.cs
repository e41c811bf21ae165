// Stands in for the suite's working-time requests (Sollzeitanträge): rows of SOLLZEIT_ANTRAG in the company database.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace Lannetra.AbsentTimes.Internal.Generated
{
    public interface ISollzeitAntrag : IDisposable
    {
        DateTime Von { get; set; }
        DateTime Bis { get; set; }
        int MitarbeiterId { get; set; }
        int VorgesetzterId { get; set; }
        int StatusId { get; set; }
        string Guid { get; set; }
        DateTime ErstelltAm { get; set; }
        DateTime GeaendertAm { get; set; }
        string UserErstellt { get; set; }
        string UserGeaendert { get; set; }
        void Save();
    }

    public class SollzeitAntragQueryEntity
    {
        public string Name { get; set; }
        public string Vorname { get; set; }
        public string NameVorgesetzter { get; set; }
        public string VornameVorgesetzter { get; set; }
        public DateTime? Von { get; set; }
        public DateTime? Bis { get; set; }
        public int? StatusId { get; set; }
        public string Guid { get; set; }
        public DateTime? ErstelltAm { get; set; }
        public DateTime? GeaendertAm { get; set; }
        public int? VorgesetzterId { get; set; }
        public int? MitarbeiterId { get; set; }
    }

    public interface ISollzeitAntragEntityManager
    {
        IList<ISollzeitAntrag> LoadSollzeitAntraegeAsSuperiorByDate(int superiorEmployeeId, int employeeId, DateTime dateInMonth);
        ISollzeitAntrag CreateSollzeitAntrag();
        ISollzeitAntrag LoadItemByGuid(string guid);
        IEnumerable<SollzeitAntragQueryEntity> ReadSollzeitAntragQueryEnties(int employeeId, bool asSuperior);
    }

    public class SollzeitAntragEntityManager : ISollzeitAntragEntityManager
    {
        /// <summary>The employee's requests addressed to the superior whose period (Von..Bis) holds the date.</summary>
        public IList<ISollzeitAntrag> LoadSollzeitAntraegeAsSuperiorByDate(int superiorEmployeeId, int employeeId, DateTime dateInMonth) =>
            Db.Query<SollzeitAntrag>("Company", "SELECT * FROM SOLLZEIT_ANTRAG WHERE VORGESETZTER_ID = @p0 AND MITARBEITER_ID = @p1 AND date(VON) <= @p2 AND date(BIS) >= @p2",
                superiorEmployeeId, employeeId, dateInMonth.Date).Cast<ISollzeitAntrag>().ToList();

        /// <summary>A new request, stored by Save().</summary>
        public ISollzeitAntrag CreateSollzeitAntrag() => new SollzeitAntrag();

        /// <summary>KeyNotFoundException for an unknown guid.</summary>
        public ISollzeitAntrag LoadItemByGuid(string guid) =>
            Db.Query<SollzeitAntrag>("Company", "SELECT * FROM SOLLZEIT_ANTRAG WHERE GUID = @p0", guid).SingleOrDefault()
            ?? throw new KeyNotFoundException("unknown working-time request " + guid);

        /// <summary>The employee's own requests, or (asSuperior) those addressed to him, oldest first, with the names.</summary>
        public IEnumerable<SollzeitAntragQueryEntity> ReadSollzeitAntragQueryEnties(int employeeId, bool asSuperior) =>
            Db.Query<SollzeitAntragQueryEntity>("Company",
                "SELECT E.LAST_NAME AS NAME, E.FIRST_NAME AS VORNAME, S.LAST_NAME AS NAME_VORGESETZTER, S.FIRST_NAME AS VORNAME_VORGESETZTER, " +
                "A.VON, A.BIS, A.STATUS_ID, A.GUID, A.ERSTELLT_AM, A.GEAENDERT_AM, A.VORGESETZTER_ID, A.MITARBEITER_ID FROM SOLLZEIT_ANTRAG A " +
                "JOIN EMPLOYEE E ON E.ID = A.MITARBEITER_ID LEFT JOIN EMPLOYEE S ON S.ID = A.VORGESETZTER_ID " +
                "WHERE (@p1 = 1 AND A.VORGESETZTER_ID = @p0) OR (@p1 = 0 AND A.MITARBEITER_ID = @p0) ORDER BY A.ERSTELLT_AM", employeeId, asSuperior);

        private class SollzeitAntrag : ISollzeitAntrag
        {
            public DateTime Von { get; set; }
            public DateTime Bis { get; set; }
            public int MitarbeiterId { get; set; }
            public int VorgesetzterId { get; set; }
            public int StatusId { get; set; }
            public string Guid { get; set; }
            public DateTime ErstelltAm { get; set; }
            public DateTime GeaendertAm { get; set; }
            public string UserErstellt { get; set; }
            public string UserGeaendert { get; set; }

            public void Save() => Db.Execute("Company",
                "INSERT OR REPLACE INTO SOLLZEIT_ANTRAG (GUID, MITARBEITER_ID, VORGESETZTER_ID, VON, BIS, STATUS_ID, ERSTELLT_AM, GEAENDERT_AM, USER_ERSTELLT, USER_GEAENDERT) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                Guid, MitarbeiterId, VorgesetzterId, Von, Bis, StatusId, ErstelltAm, GeaendertAm, UserErstellt, UserGeaendert);

            public void Dispose()
            {
            }
        }
    }
}
