// Stand-in for the travel-expense module's manager: trips, receipts, days, requests and reference data from the company database.
using System;
using System.Collections.Generic;
using System.Linq;
using Lannetra.TravelExpenses.Interfaces;

namespace StandIn.Travel
{
    public class TravelExpensesManager : ITravelExpensesManager
    {
        private static readonly Table<TravelEntity> Travels = new Table<TravelEntity>("RK_REISE", "EMPLOYEE_ID", "NUMBER", "NUMBER_NUMERIC_PART", "CAR_ID",
            "SELF_EMPLOYED", "BEGIN_DATE", "DEPARTURE_DATE", "ARRIVAL_DATE", "szAbfahrtsort=DepartureLocation", "szZwischenort=CrossingLocation",
            "szZielort=TargetLocation", "szZweck=Purpose", "TYPE", "EXPENSE_GROUP_ID", "OFFICE_KM", "IS_PART_OF_MULTI_TRAVEL", "TACHO_START", "STATE",
            "USE_FOOD_FLAT_RATE", "USE_ACCOMMODATION_FLAT_RATE", "SEPARATED_NONCASH_BENEFIT", "LIMIT_BEFORE14", "VEHICLE_TYPE", "LICENSE_NUMBER",
            "OFFICIAL", "IS_CALCULATED", "ADDITIONAL_CHARGE", "TRAVEL_REQUEST", "TAX_DUTY", "CREATED_BY", "MODIFIED_BY");

        private static readonly Table<ReceiptEntity> Receipts = new Table<ReceiptEntity>("RK_BELEG", "TRAVEL_ID", "szBelegnummer=Number", "ACCOUNT_DATE",
            "RECEIPT_DATE", "END_DATE", "RECEIPT_TYPE_ID", "GROSS", "NET", "DEDUCTION", "TAX_RATE", "szBemerkung=Remark", "LITER", "BAHNCARD",
            "REASON_FOR_DINNER_PERSONS=ReasonForDinner_Persons", "REASON_FOR_DINNER_REASON=ReasonForDinner_Reason",
            "REASON_FOR_DINNER_LOCATION=ReasonForDinner_Location", "PAYMENT_METHOD_ID", "PARENT_RECEIPT_ID", "CODE", "COUNTRY_ID", "CURRENCY_ID",
            "EXCHANGE_RATE", "BIT_LIST", "GES_PAUSCH", "GES_PAUSCH_SET", "CREATED_BY", "MODIFIED_BY");

        private static readonly Table<DayEntity> Days = new Table<DayEntity>("RK_TAG", "TRAVEL_ID", "EMPLOYEE_ID", "DATE", "COUNTRY_ID", "FOOD_COUNTRY_ID",
            "POSITION", "REVEAL", "BRUMMI", "szMinibarname=MinibarName", "MINIBAR_AMOUNT", "COUNTRY_BREAKFAST_ID", "COUNTRY_LUNCH_ID", "COUNTRY_DINNER_ID",
            "BREAKFAST", "LUNCH", "DINNER", "NO_FOOD", "NO_ACCOMODATION", "FLAT_REDUCTION", "INDIVIDUAL_CALCULATION");

        private const string RequestInfoSelect = "SELECT r.ID AS REQUEST_ID, r.EMPLOYEE_ID, r.TRAVEL_ID, r.REQUEST_TYPE_ID, r.SUPERIOR_ID, r.REQUEST_STATE, "
            + "t.STATE AS TRAVEL_STATE, t.TYPE, e.NUMBER AS EMPLOYEE_NUMBER, e.LAST_NAME, e.FIRST_NAME, s.NUMBER AS SUPERIOR_NUMBER, "
            + "s.LAST_NAME AS SUPERIOR_LAST_NAME, s.FIRST_NAME AS SUPERIOR_FIRST_NAME, t.NUMBER AS TRAVEL_NUMBER, rt.NAME AS REQUEST_TYPE, r.REMARK, r.GUID, "
            + "t.szAbfahrtsort AS DEPARTURE_LOCATION, t.szZwischenort AS CROSSING_LOCATION, t.szZielort AS TARGET_LOCATION, t.szZweck AS PURPOSE, "
            + "(SELECT TOTAL(b.GROSS) FROM RK_BELEG b WHERE b.TRAVEL_ID = t.ID) AS TRAVEL_GROSS, t.DEPARTURE_DATE AS TRAVEL_START_DATE, "
            + "t.ARRIVAL_DATE AS TRAVEL_END_DATE, r.CREATED_DATE, r.MODIFIED_DATE FROM TRAVEL_REQUEST r JOIN RK_REISE t ON t.ID = r.TRAVEL_ID "
            + "LEFT JOIN EMPLOYEE e ON e.ID = r.EMPLOYEE_ID LEFT JOIN EMPLOYEE s ON s.ID = r.SUPERIOR_ID LEFT JOIN REQUEST_TYPE rt ON rt.ID = r.REQUEST_TYPE_ID ";

        public ITravelRequest CreateRequest() => new TravelRequestEntity();

        public ITravel CreateTravel() => new TravelEntity();

        /// <summary>The calculation the suite stored for the trip; null when it has not calculated it.</summary>
        public IMyCenterReisedruckdaten GetCalculatedDataByTravelId(int travelId)
        {
            var data = Db.Query<Reisedruckdaten>("Company", "SELECT * FROM MYCENTER_REISEDRUCKDATEN WHERE REISE_ID = @p0", travelId).FirstOrDefault();
            if (data != null)
            {
                data.Tagesangaben = Db.Query<Tagesangabe>("Company", "SELECT * FROM MYCENTER_TAGESANGABEN WHERE REISE_ID = @p0 ORDER BY DATUM_TAGESANGABE", travelId);
            }
            return data;
        }

        /// <summary>The name of the trip's expense group.</summary>
        public string GetSpesengruppeName(int travelId) => (string)Db.Scalar("Company",
            "SELECT g.NAME FROM RK_REISE t JOIN EXPENSE_GROUP g ON g.ID = t.EXPENSE_GROUP_ID WHERE t.ID = @p0", travelId);

        /// <summary>The employee's trips whose days touch the period from..to.</summary>
        public IList<int> GetTravelIdsByZeitraum(int employeeId, DateTime from, DateTime to) => Db.Query<TravelEntity>("Company",
            "SELECT ID FROM RK_REISE WHERE EMPLOYEE_ID = @p0 AND date(DEPARTURE_DATE) <= date(@p2) AND date(ARRIVAL_DATE) >= date(@p1) ORDER BY DEPARTURE_DATE",
            employeeId, from, to).Select(t => t.Id.Value).ToList();

        public ITravelRequestInfo GetTravelRequestInfoByGuid(string guid) =>
            Db.Query<TravelRequestInfo>("Company", RequestInfoSelect + "WHERE r.GUID = @p0", guid).FirstOrDefault();

        public ITravelRequestInfo GetTravelRequestInfoByTravelId(int travelId) =>
            Db.Query<TravelRequestInfo>("Company", RequestInfoSelect + "WHERE r.TRAVEL_ID = @p0 ORDER BY r.ID DESC", travelId).FirstOrDefault();

        /// <summary>The employee's own requests, or with asSuperior the requests the employee is to decide.</summary>
        public IList<ITravelRequestInfo> GetTravelRequestsByEmployee(int employeeId, bool asSuperior) => Db.Query<TravelRequestInfo>("Company",
            RequestInfoSelect + (asSuperior ? "WHERE r.SUPERIOR_ID = @p0" : "WHERE r.EMPLOYEE_ID = @p0") + " ORDER BY r.ID", employeeId).ToList<ITravelRequestInfo>();

        public int GetUserRight(int userId, int rightId) => UserAdministration.GetUserRight(userId, rightId);

        public IEnumerable<IAppOptions> LoadAllAppOptions() => Db.Query<AppOptionEntity>("Company", "SELECT * FROM APP_OPTION ORDER BY ID");

        public IEnumerable<ICar> LoadAllCars() => Db.Query<CarEntity>("Company", "SELECT * FROM CAR ORDER BY ID");

        public IEnumerable<IOptions> LoadAllOptions() => Db.Query<OptionEntity>("Company", "SELECT * FROM TRAVEL_OPTION ORDER BY ID");

        public IEnumerable<IPaymentMethod> LoadAllPaymentMethod() => Db.Query<PaymentMethodEntity>("Company", "SELECT * FROM PAYMENT_METHOD ORDER BY ID");

        public IEnumerable<IReceiptType> LoadAllReceiptTypes() => Db.Query<ReceiptTypeEntity>("Company", "SELECT * FROM RECEIPT_TYPE ORDER BY ID");

        public IList<ITravel> LoadAllTravelsForEmployee(int employeeId) => LoadTravels("WHERE EMPLOYEE_ID = @p0 ORDER BY ID", employeeId).ToList<ITravel>();

        public IEnumerable<IBookingStatus> LoadBookingStatuses() => Db.Query<BookingStatusEntity>("Company", "SELECT * FROM BOOKING_STATUS ORDER BY ID");

        public ICurrencyExchangeRate LoadCurrencyExchangeRateByIds(int currencyFromId, int currencyToId) => Db.Query<CurrencyExchangeRateEntity>("Company",
            "SELECT * FROM CURRENCY_EXCHANGE_RATE WHERE CURRENCY_FROM_ID = @p0 AND CURRENCY_TO_ID = @p1", currencyFromId, currencyToId).FirstOrDefault();

        /// <summary>The employee's travel data; null when the employee is no traveller (no RK_MITARBEITER row).</summary>
        public IEmployee LoadEmployeeById(int employeeId) => LoadEmployee(employeeId, true);

        internal static TravelEmployee LoadEmployee(int employeeId, bool travellersOnly) => Db.Query<TravelEmployee>("Company",
            "SELECT e.ID, e.NUMBER, e.FIRST_NAME, e.LAST_NAME, m.EXPENSE_GROUP_ID AS EXPENSE_GROUP, g.NAME AS EXPENSE_GROUP_NAME, m.CAR_ID, m.SELF_EMPLOYED, "
            + "m.TAX_DUTY FROM EMPLOYEE e LEFT JOIN RK_MITARBEITER m ON m.lID_Mitarbeiter = e.ID LEFT JOIN EXPENSE_GROUP g ON g.ID = m.EXPENSE_GROUP_ID "
            + "WHERE e.ID = @p0 AND (@p1 = 0 OR m.lID_Mitarbeiter IS NOT NULL)", employeeId, travellersOnly).FirstOrDefault();

        /// <summary>userId 0: all travellers of the company; else the travellers linked to that user.</summary>
        public IEnumerable<IEmployeeInfo> LoadEmployeeInfos(int userId) => Db.Query<TravelEmployee>("Company",
            "SELECT e.ID, e.NUMBER, e.FIRST_NAME, e.LAST_NAME FROM EMPLOYEE e JOIN RK_MITARBEITER m ON m.lID_Mitarbeiter = e.ID "
            + "WHERE @p0 = 0 OR e.USER_ID = @p0 ORDER BY e.ID", userId);

        public IEnumerable<ITaxRate> LoadTaxRates() => Db.Query<TaxRateEntity>("Company", "SELECT * FROM TAX_RATE ORDER BY VALID_FROM");

        /// <summary>The trip with its receipts and days; with an employee id only that employee's trip; null when there is none.</summary>
        public ITravel LoadTravelById(int? employeeId, int travelId) =>
            LoadTravels("WHERE ID = @p0 AND (@p1 IS NULL OR EMPLOYEE_ID = @p1)", travelId, employeeId).FirstOrDefault();

        private static List<TravelEntity> LoadTravels(string where, params object[] args)
        {
            var travels = Travels.Select(where, args);
            foreach (var travel in travels)
            {
                var receipts = Receipts.Select("WHERE TRAVEL_ID = @p0 ORDER BY ID", travel.Id);
                receipts.ForEach(r => r.Travel = travel);
                travel.ReceiptCollection = new EntityCollection<IReceipt>(receipts, () => new ReceiptEntity { Travel = travel });
                travel.DailyCalculationCollection = new EntityCollection<ITravelDailyCalculation>(Days.Select("WHERE TRAVEL_ID = @p0 ORDER BY POSITION", travel.Id), () => new DayEntity());
            }
            return travels;
        }

        /// <summary>Other receipts no longer point to the receipt (in the database and in its trip).</summary>
        public void RemoveReceiptReferences(IReceipt receipt)
        {
            Db.Execute("Company", "UPDATE RK_BELEG SET PARENT_RECEIPT_ID = NULL WHERE PARENT_RECEIPT_ID = @p0", receipt.Id);
            foreach (var other in ((ReceiptEntity)receipt).Travel.ReceiptCollection.Where(r => r.ParentReceiptId == receipt.Id))
            {
                other.ParentReceiptId = null;
            }
        }

        public void SaveCurrencyExchangeRate(ICurrencyExchangeRate rate) => Db.Execute("Company",
            "UPDATE CURRENCY_EXCHANGE_RATE SET EXCHANGE_RATE = @p2 WHERE CURRENCY_FROM_ID = @p0 AND CURRENCY_TO_ID = @p1", rate.CurrencyFromId, rate.CurrencyToId, rate.ExchangeRate);

        /// <summary>Writes the trip, its days and receipts in one transaction; new rows get their ids, removed ones are deleted.</summary>
        public void SaveTravel(ITravel travel)
        {
            var trip = (TravelEntity)travel;
            var days = trip.DailyCalculationCollection.Items.Cast<DayEntity>().ToList();
            var receipts = trip.ReceiptCollection.Items.Cast<ReceiptEntity>().ToList();
            Db.Execute("Company", "BEGIN IMMEDIATE");
            try
            {
                if (trip.Id == null) trip.Id = Travels.Insert(trip); else Travels.Update(trip, trip.Id.Value);
                foreach (var day in trip.DailyCalculationCollection.Removed.Cast<DayEntity>().Where(d => d.Id != 0)) Days.Delete(day.Id);
                foreach (var day in days)
                {
                    day.TravelId = trip.Id.Value;
                    day.EmployeeId = day.EmployeeId ?? trip.EmployeeId;
                    day.Date = trip.DepartureDate.Value.Date.AddDays(day.Position - 1);
                    if (day.Id == 0) day.Id = Days.Insert(day); else Days.Update(day, day.Id);
                }
                foreach (var receipt in trip.ReceiptCollection.Removed.Cast<ReceiptEntity>().Where(r => r.Id != 0)) Receipts.Delete(receipt.Id);
                foreach (var receipt in receipts)
                {
                    receipt.TravelId = trip.Id.Value;
                    if (receipt.Id == 0) receipt.Id = Receipts.Insert(receipt); else Receipts.Update(receipt, receipt.Id);
                }
                Db.Execute("Company", "COMMIT");
            }
            catch
            {
                Db.Execute("Company", "ROLLBACK");
                throw;
            }
            trip.DailyCalculationCollection.Removed.Clear();
            trip.ReceiptCollection.Removed.Clear();
        }

        public void UpdateTripRequestChangeStatus(string guid, int requestState, string userName) => Db.Execute("Company",
            "UPDATE TRAVEL_REQUEST SET REQUEST_STATE = @p1, MODIFIED_DATE = @p2, MODIFIED_BY = @p3 WHERE GUID = @p0", guid, requestState, DateTime.Now, userName);

        public void UpdateTripRequestSuperior(string guid, int superiorId, string userName) => Db.Execute("Company",
            "UPDATE TRAVEL_REQUEST SET SUPERIOR_ID = @p1, MODIFIED_DATE = @p2, MODIFIED_BY = @p3 WHERE GUID = @p0", guid, superiorId, DateTime.Now, userName);
    }
}
