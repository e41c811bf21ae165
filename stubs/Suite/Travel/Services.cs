// Stand-in for the travel-expense module's data services (Lannetra.TravelExpenses.DataManipulationServices): countries, currencies, sequences, column sizes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lannetra.TravelExpenses.Interfaces;
using StandIn;
using StandIn.Travel;

namespace Lannetra.TravelExpenses.DataManipulationServices
{
    public class CountryService
    {
        /// <summary>The countries (with isCity also the cities) that have a rate of the expense group valid on the date, by name;
        /// withEmptyEntry puts the empty entry (id 0) first.</summary>
        public IEnumerable<IForeignCountry> GetForeignCountriesList(DateTime travelStartDate, int expenseGroupId, bool isCity, bool withEmptyEntry)
        {
            var countries = Db.Query<ForeignCountry>("Company", "SELECT c.* FROM COUNTRY c WHERE (@p2 = 1 OR c.IS_CITY = 0) AND EXISTS (SELECT 1 FROM COUNTRY_RATE r "
                + "WHERE r.COUNTRY_ID = c.ID AND r.EXPENSE_GROUP_ID = @p1 AND date(r.VALID_FROM) <= date(@p0) AND (r.VALID_TO IS NULL OR date(r.VALID_TO) >= date(@p0))) "
                + "ORDER BY c.NAME", travelStartDate, expenseGroupId, isCity);
            if (withEmptyEntry)
            {
                countries.Insert(0, new ForeignCountry { Id = 0, Name = string.Empty });
            }
            return countries;
        }
    }

    public class CurrencyService
    {
        /// <summary>The currencies of the countries in the periods that contain the date.</summary>
        public IEnumerable<IForeignCurrency> GetAllCountriesCurrencies(DateTime date) => Db.Query<ForeignCurrency>("Company",
            "SELECT cc.COUNTRY_ID, cc.CURRENCY_ID, cc.BEGIN_DATE, cc.END_DATE, cu.NAME AS CURRENCY_NAME, cu.SHORT_NAME AS CURRENCY_SHORT_NAME, "
            + "cc.RATE AS CURRENCY_RATE, cc.STATUS AS CURRENCY_STATUS FROM COUNTRY_CURRENCY cc JOIN CURRENCY cu ON cu.ID = cc.CURRENCY_ID "
            + "WHERE date(cc.BEGIN_DATE) <= date(@p0) AND date(cc.END_DATE) >= date(@p0) ORDER BY cc.COUNTRY_ID", date);
    }

    public class MiscService
    {
        /// <summary>A message naming the employee's other trips whose period overlaps departure..arrival; empty when there are none.</summary>
        public string CheckOverlappingTrips(int employeeId, int tripId, string tripType, DateTime departure, DateTime arrival)
        {
            var trips = Db.Query<TravelEntity>("Company", "SELECT NUMBER, DEPARTURE_DATE, ARRIVAL_DATE FROM RK_REISE WHERE EMPLOYEE_ID = @p0 AND ID <> @p1 "
                + "AND datetime(DEPARTURE_DATE) <= datetime(@p3) AND datetime(ARRIVAL_DATE) >= datetime(@p2) ORDER BY DEPARTURE_DATE",
                employeeId, tripId, Local(departure), Local(arrival));
            if (trips.Count == 0)
            {
                return string.Empty;
            }
            return "Die Reise überschneidet sich mit: " + string.Join(", ", trips.Select(t => string.Format(CultureInfo.InvariantCulture,
                "{0} ({1:dd.MM.yyyy HH:mm} - {2:dd.MM.yyyy HH:mm})", t.Number, t.DepartureDate, t.ArrivalDate)));
        }

        /// <summary>The next number of the sequence of the departure date's year (counted up on each call); null when there is none.</summary>
        public string GetNextValueAlphanumericSequence(DateTime travelDepartureDate)
        {
            Db.Execute("Company", "UPDATE RECEIPT_NUMBER_SEQUENCE SET LAST_VALUE = LAST_VALUE + 1 WHERE YEAR = @p0", travelDepartureDate.Year);
            var sequence = Db.Query<Sequence>("Company", "SELECT PREFIX, LAST_VALUE FROM RECEIPT_NUMBER_SEQUENCE WHERE YEAR = @p0", travelDepartureDate.Year).FirstOrDefault();
            return sequence == null ? null : sequence.Prefix + sequence.LastValue.ToString("D5", CultureInfo.InvariantCulture);
        }

        private static DateTime Local(DateTime date) => date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;

        private class Sequence
        {
            public string Prefix { get; set; }
            public int LastValue { get; set; }
        }
    }

    public class DatabaseInfoService
    {
        /// <summary>TABLE_COLUMN and size of each text column of RK_REISE, RK_BELEG, RK_TAG whose declared type has a size (VARCHAR(n)).</summary>
        public IEnumerable<IDatabaseColumnSize> GetDatabaseColumnSizes()
        {
            var sizes = new List<IDatabaseColumnSize>();
            foreach (string table in new[] { "RK_REISE", "RK_BELEG", "RK_TAG" })
            {
                foreach (var column in Db.Query<Column>("Company", "PRAGMA table_info(" + table + ")"))
                {
                    var size = Regex.Match(column.Type ?? string.Empty, @"^(VARCHAR|NVARCHAR|CHAR|TEXT)\s*\((\d+)\)", RegexOptions.IgnoreCase);
                    if (size.Success)
                    {
                        sizes.Add(new DatabaseColumnSize { TableColumnName = (table + "_" + column.Name).ToUpperInvariant(), TableColumnSize = int.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture) });
                    }
                }
            }
            return sizes;
        }

        private class Column
        {
            public string Name { get; set; }
            public string Type { get; set; }
        }
    }
}
