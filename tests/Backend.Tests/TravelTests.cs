/*
 * Drives the travel module through TestBackend.Travel.WebGet, and through the ITravelManager WCF
 * contract for the app methods. Reference data tests compare fragments of the JSON answers. Trip
 * tests build trip JSON by hand with TripJson and ReceiptJson, store it through trip/new or
 * trip/save, and read the answer back into Trip with DataContractJsonSerializer. An id of "0" or
 * "" marks a new record; the service assigns real ids and numbers trips of personnel number 1001
 * as 1001-n. Some tests check the company database directly through CompanyScalar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Travel;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The travel module's jobs through TravelManager.WebGet (service "reisekosten") over the sample installation.</summary>
    public class TravelTests
    {
        /// <summary>
        /// No token is added here; Company() or Token() supplies it.
        /// </summary>
        private static string Get(string url) => TestBackend.Travel.WebGet(url);

        /// <summary>
        /// Logs in anew on every call, so each test works with its own session.
        /// </summary>
        private static string Token(string user = "anna", string password = "Anna2024") => TestBackend.Login(TestBackend.Travel, user, password);

        /// <summary>The company 1 part of the travel URLs, for the user.</summary>
        private static string Company(string user = "anna", string password = "Anna2024") => "/" + Token(user, password) + "/companies/1";

        /// <summary>
        /// Writes the JSON date form: milliseconds since 1970-01-01 UTC inside escaped slashes, so
        /// 00:00:01 on that day gives \/Date(1000)\/. Callers pass UTC DateTimes.
        /// </summary>
        private static string Json(DateTime utc) => "\\/Date(" + (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")\\/";

        /// <summary>
        /// Fixed route, reason, type and expense group; days gives one DailyCalculation per day,
        /// numbered from 1 in country 2, and the receipts are ReceiptJson strings kept in the given
        /// order.
        /// </summary>
        private static string TripJson(string id, DateTime departure, DateTime arrival, int days, params string[] receipts) =>
            "{\"Id\":\"" + id + "\",\"Departure\":\"München\",\"Waypoints\":[\"Ulm\"],\"Destination\":\"Berlin\",\"DepartureDate\":\"" + Json(departure)
            + "\",\"ArrivalDate\":\"" + Json(arrival) + "\",\"Reason\":\"Kunde\",\"Type\":\"I\",\"ExpenseGroupId\":1,\"DailyCalculations\":["
            + string.Join(",", Enumerable.Range(1, days).Select(p => "{\"Position\":" + p + ",\"CountryId\":2}")) + "],\"Receipts\":[" + string.Join(",", receipts) + "]}";

        /// <summary>
        /// Gross is written with the invariant culture, so 49.9 never becomes 49,9; a null code or
        /// parent is written as JSON null, and receipt, trip and end dates are all the one given
        /// date.
        /// </summary>
        private static string ReceiptJson(string id, int type, decimal gross, string code, DateTime date, int? parentId = null) =>
            "{\"Id\":\"" + id + "\",\"Number\":\"R" + type + "\",\"ReceiptType\":{\"Id\":\"" + type + "\",\"ReceiptTypeId\":" + type + "},\"PaymentType\":{\"Id\":\"1\"},\"Gross\":" + gross.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + ",\"Code\":" + (code == null ? "null" : "\"" + code + "\"") + ",\"ParentReceiptId\":" + (parentId == null ? "null" : parentId.ToString())
            + ",\"CountryId\":2,\"CurrencyId\":1,\"ExchangeRate\":1,\"ReceiptDate\":\"" + Json(date) + "\",\"TripDate\":\"" + Json(date) + "\",\"TripEndDate\":\"" + Json(date) + "\"}";

        private static Trip ReadTrip(string json)
        {
            // The answer is parsed with the same data contract serializer that writes the JSON
            // date form.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (Trip)new DataContractJsonSerializer(typeof(Trip)).ReadObject(stream);
            }
        }

        /// <summary>Stores a new trip of Anna (employee 1) through trip/new and returns it as the service answered.</summary>
        private static Trip NewTrip(string company, string tripJson) =>
            ReadTrip(Get(company + "/employees/1/trip/new?personnelNumber=1001&trip=" + Uri.EscapeDataString(tripJson)));

        // ---- issue 7: reference data ----

        [Fact]
        public void CompaniesAreEmptyBehindLicenceChecksAndListedForTheApp()
        {
            string token = Token();
            // The web list is empty behind the licence checks, while the WCF app method lists
            // company 1.
            Assert.Equal("[]", Get("/" + token + "/companies"));
            var companies = TestBackend.Wcf<ITravelManager, IList<CompanyBase>>(client => client.GetCompanyListForApp(token));
            Assert.Equal(new[] { "1" }, companies.Select(c => c.Id));
        }

        [Fact]
        public void EmployeesGiveTheUsersEmployeesAndTravelData()
        {
            string company = Company();
            // Starts with employee 1 and reaches personnel number 1001 before any nested object.
            Assert.Matches("^\\[\\{\"Formats\":\\[\\],\"Id\":\"1\",[^{]*\"PersonnelNumber\":\"1001\"", Get(company + "/employees"));
            string employee = Get(company + "/employees/1");
            // The employee's Url is the relative "./trips", written with an escaped slash.
            Assert.Contains("\"Url\":\".\\/trips\"", employee);
            Assert.Contains("\"CarId\":1,\"ExpenseGroup\":1,\"ExpenseGroupName\":\"Standard\"", employee);
        }

        [Fact]
        public void OptionsStatusesAndCarsComeFromTheCompany()
        {
            string company = Company();
            // These URLs end with a slash; the answers come from company 1's option, status and
            // car tables.
            Assert.Contains("\"NumericalValue\":0,\"OptionsId\":3,\"TextualValue\":\"München\"", Get(company + "/travelExpensesOptions/"));
            Assert.Contains("\"Name\":\"Standardwaehrung\",\"NumericalValue\":null,\"TextualValue\":\"EUR\"", Get(company + "/travelExpensesAppOptions/"));
            Assert.Contains("\"Name\":\"Teilweise\",\"ShortName\":\"T\",\"StatusNumber\":1", Get(company + "/bookingStatusList/"));
            Assert.Contains("\"CarId\":3,\"LicenseNumber\":\"M-CD 456\",\"Official\":false", Get(company + "/cars/"));
        }

        [Fact]
        public void TaxRatesAreAllOrTheOneValidOnTheDate()
        {
            string company = Company();
            // Without a date all four tax rates come back; a date in dd.MM.yyyy form picks the
            // rate valid then, and an ISO date yields null.
            Assert.Equal(4, Regex.Matches(Get(company + "/validTaxRates/"), "\"TaxRateId\"").Count);
            Assert.Contains("\"Full\":16,\"Half\":5,\"TaxRateId\":3", Get(company + "/validTaxRates?departureDate=15.08.2020"));
            Assert.Equal("null", Get(company + "/validTaxRates?departureDate=2020-08-15"));
        }

        [Fact]
        public void ReceiptAndPaymentTypesAreTheActiveOnes()
        {
            string company = Company();
            string receiptTypes = Get(company + "/receiptTypes/");
            // The inactive receipt type is left out.
            Assert.DoesNotContain("Taxi (alt)", receiptTypes);
            // flag 1026: end date shown, breakfast question; tax key "not allowed" gives no VAT type
            Assert.Contains("\"DisplayProperties\":1,\"Name\":\"Übernachtung\",\"ReceiptTypeId\":7,\"TaxKey\":1,\"VatType\":1,\"YesNoQuestion\":\"Pauschale Kürzung für Frühstück ?\",\"YesNoQuestionType\":2", receiptTypes);
            Assert.Contains("\"Name\":\"Bewirtung\",\"ReceiptTypeId\":4,\"TaxKey\":2,\"VatType\":0", receiptTypes);
            // Payment types are compared in full, Payer 0 for private cash and 1 for the company
            // card.
            Assert.Equal("[{\"Formats\":[],\"Id\":\"1\",\"Resources\":[],\"Name\":\"Bar (privat)\",\"Payer\":0},{\"Formats\":[],\"Id\":\"2\",\"Resources\":[],\"Name\":\"Firmenkreditkarte\",\"Payer\":1}]",
                Get(company + "/paymentTypes/"));
        }

        [Fact]
        public void CountriesAndCurrenciesFollowDateAndGroupAndRatesAreStored()
        {
            string company = Company();
            // Group 2 without cities gives an entry with an empty name first, then the two
            // countries; isCity=true lists cities such as Paris.
            string countries = Get(company + "/foreignCountries?departureDate=01.06.2024&expenseGroupId=2&isCity=false");
            Assert.Equal(new[] { "", "Deutschland", "Frankreich" }, Regex.Matches(countries, "\"ForeignCountryName\":\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("\"ForeignCountryName\":\"Paris\"", Get(company + "/foreignCountries?departureDate=01.06.2024&expenseGroupId=1&isCity=true"));
            // On 01.06.2024 CHF has rate 0.95 and Status 0; on 01.02.2025 it has no rate and
            // Status 1.
            Assert.Contains("\"ForeignCurrencyRate\":0.95,\"ForeignCurrencyShortName\":\"CHF\",\"Status\":0", Get(company + "/foreignCurrencies?receiptDate=01.06.2024"));
            Assert.Contains("\"ForeignCurrencyRate\":null,\"ForeignCurrencyShortName\":\"CHF\",\"Status\":1", Get(company + "/foreignCurrencies?receiptDate=01.02.2025"));
            string token = company.Split('/')[1];
            Assert.Contains("Frankreich", TestBackend.Wcf<ITravelManager, IList<TravelExpensesForeignCountry>>(client => client.GetForeignCountries(token, "1", new DateTime(2024, 6, 1), 2, false)).Select(c => c.ForeignCountryName));
            Assert.Contains("CHF", TestBackend.Wcf<ITravelManager, IList<TravelExpensesForeignCurrency>>(client => client.GetForeignCurrencies(token, "1", new DateTime(2024, 6, 1))).Select(c => c.ForeignCurrencyShortName));
            // The new rate is returned and written to CURRENCY_EXCHANGE_RATE; an unknown currency
            // 9 gives null.
            Assert.Equal("{\"CurrencyFromId\":3,\"CurrencyToId\":1,\"ExchangeRate\":1.1,\"Unit\":1}",
                Get(company + "/updateCurrencyExchangeRate?currencyFromId=3&currencyToId=1&newExchangeRate=1.1"));
            Assert.Equal(1.1, TestBackend.CompanyScalar("SELECT EXCHANGE_RATE FROM CURRENCY_EXCHANGE_RATE WHERE CURRENCY_FROM_ID = 3"));
            Assert.Equal("null", Get(company + "/updateCurrencyExchangeRate?currencyFromId=9&currencyToId=1&newExchangeRate=2"));
        }

        [Fact]
        public void ColumnSizesComeFromTheSchemaAndReceiptNumbersCountUp()
        {
            string company = Company();
            // Sizes come from the schema; columns without a model field get a null ModelFieldName.
            string sizes = Get(company + "/textControlsLength");
            Assert.Contains("{\"DatabaseFieldName\":\"RK_REISE_SZABFAHRTSORT\",\"DatabaseFieldSize\":60,\"ModelFieldName\":\"Trip.Departure\"}", sizes);
            Assert.Contains("{\"DatabaseFieldName\":\"RK_TAG_SZMINIBARNAME\",\"DatabaseFieldSize\":40,\"ModelFieldName\":\"DailyCalculation.MinibarName\"}", sizes);
            Assert.Contains("{\"DatabaseFieldName\":\"RK_REISE_NUMBER\",\"DatabaseFieldSize\":20,\"ModelFieldName\":null}", sizes);
            Assert.Contains(60, TestBackend.Wcf<ITravelManager, IList<TravelExpensesDatabaseColumnSize>>(client => client.GetDatabaseColumnSizes(company.Split('/')[1], "1")).Select(c => c.DatabaseFieldSize));
            // Numbers are B, two year digits and a five-digit counter; both dates fall in 2025, so
            // the second call counts up by one, e.g. B25-00007 then B25-00008.
            int first = int.Parse(Regex.Match(Get(company + "/nextSynchronizedReceiptNumber?departureDate=01.03.2025"), "^\"B25-(\\d{5})\"$").Groups[1].Value);
            Assert.Equal("\"B25-" + (first + 1).ToString("D5") + "\"", Get(company + "/nextSynchronizedReceiptNumber?departureDate=20.12.2025"));
        }

        // ---- issue 8: trips ----

        [Fact]
        public void TripListTripAndPeriodShowTheStoredTrip()
        {
            string company = Company();
            // The sample trip 1001-1 is an approved trip abroad.
            Assert.Matches("\"Number\":\"1001-1\".*\"TravelRequestState\":\"genehmigt\",\"TravelType\":\"Abroad\",\"Type\":\"A\"", Get(company + "/employees/1/trips"));
            Trip trip = ReadTrip(Get(company + "/employees/1/trips/1"));
            Assert.Equal(new[] { "Stuttgart", "Straßburg" }, trip.Waypoints);
            Assert.Equal("Standard", trip.ExpenseGroupName);
            // Refunds of its three days in order, read from the calculation data.
            Assert.Equal(new[] { 39.0, 46.8, 14.0 }, trip.Berechnungsdaten.Tagesangaben.Select(t => t.Erstattung.Value));
            Assert.Equal(new[] { "H-77", "DB-12" }, trip.Receipts.Select(r => r.Number));
            Assert.Equal(3, trip.DailyCalculations.Count);
            // The period filter includes 1001-1 in June 2024 and gives an empty list for May.
            Assert.Equal(new[] { "1001-1" }, Regex.Matches(Get(company + "/employees/1/trips/2024-06-01/2024-06-30"), "\"Number\":\"(\\d+-\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal("[]", Get(company + "/employees/1/trips/2024-05-01/2024-05-31"));
        }

        [Fact]
        public void NewTripIsStoredUnderTheNextNumber()
        {
            string company = Company();
            // The highest existing number is read first, so the check doesn't depend on trips
            // other tests have stored.
            int highest = Regex.Matches(Get(company + "/employees/1/trips"), "\"Number\":\"1001-(\\d+)\"").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value));
            var day = new DateTime(2024, 7, 1, 8, 0, 0, DateTimeKind.Utc);
            // Two days, from 1 July 08:00 to 2 July 18:00 UTC, with one new receipt of 49.90.
            Trip trip = NewTrip(company, TripJson("0", day, day.AddDays(1).AddHours(10), 2, ReceiptJson("0", 2, 49.9m, null, day)));
            Assert.Equal("1001-" + (highest + 1), trip.Number);
            Trip stored = ReadTrip(Get(company + "/employees/1/trips/" + trip.Id));
            Assert.Equal(trip.Receipts.Single().Id, stored.Receipts.Single().Id);
            Assert.Equal(49.9m, stored.Receipts.Single().Gross);
            Assert.Equal(new[] { 1, 2 }, stored.DailyCalculations.Select(d => d.Position));
            // The second day is dated the departure day plus one.
            Assert.Equal(day.AddDays(1).Date, stored.DailyCalculations[1].Date.Date);
        }

        [Fact]
        public void SavedTripGetsItsDaysFittedAndReceiptsAddedChangedAndRemoved()
        {
            string company = Company();
            var day = new DateTime(2024, 8, 5, 8, 0, 0, DateTimeKind.Utc);
            // A one-day trip with two new receipts, whose ids the service assigns.
            Trip trip = NewTrip(company, TripJson("0", day, day.AddHours(9), 1, ReceiptJson("0", 2, 10m, null, day), ReceiptJson("0", 5, 4m, null, day)));
            string kept = trip.Receipts[0].Id, removed = trip.Receipts[1].Id;

            string save = company + "/employees/1/trip/save?trip=";
            // Saving with three days keeps one receipt with a new gross, adds one with id "0" and
            // leaves the other out, which deletes it.
            Get(save + Uri.EscapeDataString(TripJson(trip.Id, day, day.AddDays(2), 3, ReceiptJson(kept, 2, 12.5m, null, day), ReceiptJson("0", 1, 30m, null, day.AddDays(1)))));
            Trip longer = ReadTrip(Get(company + "/employees/1/trips/" + trip.Id));
            Assert.Equal(new[] { 1, 2, 3 }, longer.DailyCalculations.Select(d => d.Position));
            Assert.Equal(new[] { 12.5m, 30m }, longer.Receipts.Select(r => r.Gross));
            Assert.Equal(kept, longer.Receipts[0].Id);
            Assert.DoesNotContain(removed, longer.Receipts.Select(r => r.Id));

            // An empty id also counts as new, so a third receipt is added.
            Get(save + Uri.EscapeDataString(TripJson(trip.Id, day, day.AddDays(2), 3, ReceiptJson(kept, 2, 12.5m, null, day), ReceiptJson(longer.Receipts[1].Id, 1, 30m, null, day.AddDays(1)), ReceiptJson("", 5, 4m, null, day))));
            Assert.Equal(new[] { 12.5m, 30m, 4m }, ReadTrip(Get(company + "/employees/1/trips/" + trip.Id)).Receipts.Select(r => r.Gross));

            // Shrinking to one day and one receipt deletes the surplus rows, as the counts in
            // RK_TAG and RK_BELEG show.
            Get(save + Uri.EscapeDataString(TripJson(trip.Id, day, day.AddHours(9), 1, ReceiptJson(kept, 2, 12.5m, null, day))));
            Assert.Equal(1L, TestBackend.CompanyScalar("SELECT COUNT(*) FROM RK_TAG WHERE TRAVEL_ID = " + trip.Id));
            Assert.Equal(1L, TestBackend.CompanyScalar("SELECT COUNT(*) FROM RK_BELEG WHERE TRAVEL_ID = " + trip.Id));
        }

        [Fact]
        public void HotelReceiptIsLinkedToTheVoucherWithTheSameCode()
        {
            string company = Company();
            var day = new DateTime(2024, 9, 2, 8, 0, 0, DateTimeKind.Utc);
            // A type-3 voucher and a type-7 hotel receipt share code V7; the hotel starts with
            // parent -1.
            Trip trip = NewTrip(company, TripJson("0", day, day.AddDays(1), 2, ReceiptJson("0", 3, 0m, "V7", day), ReceiptJson("0", 7, 95m, "V7", day, -1)));
            string voucher = trip.Receipts[0].Id, hotel = trip.Receipts[1].Id;
            string json = TripJson(trip.Id, day, day.AddDays(1), 2, ReceiptJson(voucher, 3, 0m, "V7", day), ReceiptJson(hotel, 7, 95m, "V7", day, -1));
            // updateHotelReceipts links the hotel to the voucher with the same code and replaces
            // its code with W-{guid}.
            Assert.Equal("\"ok\"", Get(company + "/employees/1/trip/updateHotelReceipts?trip=" + Uri.EscapeDataString(json)));
            Receipt stored = ReadTrip(Get(company + "/employees/1/trips/" + trip.Id)).Receipts.Single(r => r.Id == hotel);
            Assert.Equal(int.Parse(voucher), stored.ParentReceiptId);
            Assert.Matches("^W-\\{[0-9a-f-]{36}\\}$", stored.Code);
        }

        [Fact]
        public void OverlapCheckNamesTheOtherTripsOfThePeriod()
        {
            string check = Company() + "/employees/1/trip/checkOverlappingTrips?trip=";
            var departure = new DateTime(2024, 6, 4, 6, 0, 0, DateTimeKind.Utc);
            // A new trip (id 0) in the period of 1001-1 names that trip and its times; with id 1
            // the same dates give an empty answer.
            Assert.Equal("\"Die Reise überschneidet sich mit: 1001-1 (03.06.2024 08:00 - 05.06.2024 18:00)\"",
                Get(check + Uri.EscapeDataString(TripJson("0", departure, departure.AddDays(2), 3))));
            Assert.Equal("\"\"", Get(check + Uri.EscapeDataString(TripJson("1", departure, departure.AddDays(2), 3))));
        }

        [Fact]
        public void RequestsAreWrittenChangedAndListed()
        {
            string token = Token();
            var day = new DateTime(2024, 10, 7, 8, 0, 0, DateTimeKind.Utc);
            // A one-day trip of employee 1, to request approval for.
            Trip trip = NewTrip("/" + token + "/companies/1", TripJson("0", day, day.AddHours(8), 1));
            string requests = "/" + token + "/1/1/travelrequests";
            // Writes a request for the trip with superior 2; its guid has 32 hex digits and its
            // state is 1.
            Assert.Equal("\"ok\"", Get(requests + "/write?tripId=" + trip.Id + "&superiorId=2"));
            string own = Get("/" + token + "/companies/1/employees/1/travelExpensesRequestsByEmployee");
            string guid = Regex.Match(own, "\"Guid\":\"([0-9a-f]{32})\"[^}]*\"RequestState\":1,[^}]*\"SuperiorId\":2,[^}]*\"TravelNumber\":\"" + trip.Number + "\"").Groups[1].Value;
            Assert.NotEqual("", guid);

            // State 3 shows as abgelehnt; writing the request again sets it back to beantragt, and
            // updateSuperior moves it to employee 3.
            Get(requests + "/updateState?guid=" + guid + "&requestState=3");
            Assert.Contains("\"status\":\"abgelehnt\"", Get(requests + "?guid=" + guid));
            Get(requests + "/write?tripId=" + trip.Id + "&superiorId=2");
            Get(requests + "/updateSuperior?guid=" + guid + "&superiorId=3");
            string item = Get(requests + "?guid=" + guid);
            Assert.Contains("\"status\":\"beantragt\",\"superiorName\":\"Dietz, Dora\"", item);
            Assert.Contains("\"EmployeeIdTo\":\"3\"", item);
            // asSuperior=false lists the user's own requests, true the ones waiting for the user's
            // decision.
            Assert.Contains("\"travelNumber\":\"" + trip.Number + "\"", Get(requests + "?asSuperior=false"));
            // Frieda's trip 1006-1 waits for Anna's decision
            Assert.Matches("^\\[\\{\"Area\":\"travelRequestSuperior\".*\"travelNumber\":\"1006-1\"[^\\[]*\\]$", Get(requests + "?asSuperior=true"));
        }

        [Fact]
        public void DocumentsAreSavedListedReadAndDeleted()
        {
            string company = Company();
            // 70 letters plus ".pdf"; the stored name is cut to a 56-letter stem, as for absence
            // attachments.
            string name = new string('b', 70) + ".pdf";
            string contents = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF-1.4 Beleg"));
            string documents = company + "/employees/1/trips/1/documents";
            Get(documents + "/" + name + "?contents=" + Uri.EscapeDataString(contents));
            string stored = new string('b', 56) + ".pdf";
            // The trip list carries the stored names as DocumentNames.
            Assert.Contains("\"DocumentNames\":[\"" + stored + "\"]", Get(company + "/employees/1/trips"));
            Assert.Equal("binary:application/pdf:" + contents, Get(documents + "/" + stored));
            Get(documents + "?delete=" + stored);
            // After delete a read answers with a message containing "existiert nicht" instead of
            // throwing.
            Assert.Contains("existiert nicht", Get(documents + "/" + stored));
        }

        [Fact]
        public void DocumentsOfAnotherEmployeeOnlyForTheSuperiorOfTheRequest()
        {
            // files of Frieda's trips, put into the data folder
            foreach (string number in new[] { "1006-1", "1006-2" })
            {
                // Each trip number gets a folder below Reisekosten\F1 with a text file.
                Directory.CreateDirectory(Path.Combine(TestBackend.DataPath, "Reisekosten", "F1", number));
                File.WriteAllText(Path.Combine(TestBackend.DataPath, "Reisekosten", "F1", number, "plan.txt"), "Plan");
            }
            string trips = Company() + "/employees/1/trips/";
            // Trip 2's file is returned as text/plain, while trip 3 is answered with "keine
            // Berechtigung".
            Assert.Equal("binary:text/plain:UGxhbg==", Get(trips + "2/documents/plan.txt"));
            Assert.Contains("keine Berechtigung", Get(trips + "3/documents/plan.txt"));
        }

        [Fact]
        public void WcfSaveNewTripBaseStoresNoTrip()
        {
            string token = Token();
            // The trip count is read before and after the call; the two must be equal.
            object before = TestBackend.CompanyScalar("SELECT COUNT(*) FROM RK_REISE");
            TripBase trip = ReadTripBase();
            TestBackend.Wcf<ITravelManager, int>(client =>
            {
                client.SaveNewTripBase(token, "1", "1", trip);
                return 0;
            });
            Assert.Equal(before, TestBackend.CompanyScalar("SELECT COUNT(*) FROM RK_REISE"));
        }

        private static TripBase ReadTripBase()
        {
            // A minimal TripBase: new id 0, purpose and type.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"Id\":\"0\",\"Purpose\":\"Kunde\",\"Type\":\"I\"}")))
            {
                return (TripBase)new DataContractJsonSerializer(typeof(TripBase)).ReadObject(stream);
            }
        }
    }
}
