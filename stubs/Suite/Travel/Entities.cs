// Stand-in for the travel-expense module's entities: trip (RK_REISE) with its receipts (RK_BELEG) and days (RK_TAG), requests, calculated data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lannetra.TravelExpenses.Constants;
using Lannetra.TravelExpenses.Interfaces;

namespace StandIn.Travel
{
    /// <summary>Children of an entity; removed items are kept until the owner is saved.</summary>
    public class EntityCollection<T> : IEntityCollection<T>
    {
        private readonly Func<T> _create;

        public EntityCollection(IEnumerable<T> items, Func<T> create)
        {
            Items = items.ToList();
            _create = create;
        }

        public List<T> Items { get; }
        public List<T> Removed { get; } = new List<T>();
        public T this[int index] => Items[index];
        public int Count => Items.Count;

        public T AddNew()
        {
            T item = _create();
            Items.Add(item);
            return item;
        }

        public bool Remove(T item)
        {
            if (!Items.Remove(item)) return false;
            Removed.Add(item);
            return true;
        }

        public void RemoveAt(int index) => Remove(Items[index]);

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class TravelEntity : ITravel
    {
        private IEmployee _employee;

        public TravelEntity()
        {
            ReceiptCollection = new EntityCollection<IReceipt>(new IReceipt[0], () => new ReceiptEntity { Travel = this });
            DailyCalculationCollection = new EntityCollection<ITravelDailyCalculation>(new ITravelDailyCalculation[0], () => new DayEntity());
        }

        public int? Id { get; set; }
        public int? EmployeeId { get; set; }
        public string Number { get; set; }
        public int NumberNumericPart { get; set; }
        public int? CarId { get; set; }
        public bool SelfEmployed { get; set; }
        public DateTime? BeginDate { get; set; }
        public DateTime? DepartureDate { get; set; }
        public DateTime? ArrivalDate { get; set; }
        public string DepartureLocation { get; set; }
        public string CrossingLocation { get; set; }
        public string TargetLocation { get; set; }
        public string Purpose { get; set; }
        public TravelKeyType? Type { get; set; }
        public int? ExpenseGroupId { get; set; }
        public int OfficeKM { get; set; }
        public int? IsPartOfMultiTravel { get; set; }
        public int? TachoStart { get; set; }
        public int? State { get; set; }
        public FoodCalculationType? UseFoodFlatRate { get; set; }
        public AccommodationCalcType? UseAccommodationFlatRate { get; set; }
        public SeparatedNoncashBenefitCalcType SeparatedNoncashBenefit { get; set; }
        public int? LimitBefore14 { get; set; }
        public VehicleKeyType VehicleType { get; set; }
        public string LicenseNumber { get; set; }
        public bool Official { get; set; }
        public int IsCalculated { get; set; }
        public int AdditionalCharge { get; set; }
        public int TravelRequest { get; set; }
        public short? TaxDuty { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>The travel data of the trip's employee (loaded on first use).</summary>
        public IEmployee Employee => _employee ?? (_employee = EmployeeId == null ? null : TravelExpensesManager.LoadEmployee(EmployeeId.Value, false));

        /// <summary>A trip needs its employee and a period that does not end before it begins.</summary>
        public bool HasErrors => EmployeeId == null || DepartureDate == null || ArrivalDate == null || ArrivalDate < DepartureDate;

        public EntityCollection<IReceipt> ReceiptCollection { get; internal set; }
        public EntityCollection<ITravelDailyCalculation> DailyCalculationCollection { get; internal set; }
        IEntityCollection<IReceipt> ITravel.ReceiptCollection => ReceiptCollection;
        IEntityCollection<ITravelDailyCalculation> ITravel.DailyCalculationCollection => DailyCalculationCollection;

        public void Dispose()
        {
        }
    }

    public class ReceiptEntity : IReceipt
    {
        public int Id { get; set; }
        public int TravelId { get; set; }
        public string Number { get; set; }
        public DateTime? AccountDate { get; set; }
        public DateTime? ReceiptDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int ReceiptTypeId { get; set; }
        public decimal Gross { get; set; }
        public decimal Net { get; set; }
        public decimal Deduction { get; set; }
        public decimal TaxRate { get; set; }
        public string Remark { get; set; }
        public decimal? Liter { get; set; } = 0m;
        public int? Bahncard { get; set; }
        public string ReasonForDinner_Persons { get; set; }
        public string ReasonForDinner_Reason { get; set; }
        public string ReasonForDinner_Location { get; set; }
        public int PaymentMethodId { get; set; }
        public int? ParentReceiptId { get; set; }
        public string Code { get; set; }
        public int CountryId { get; set; }
        public int CurrencyId { get; set; }
        public decimal ExchangeRate { get; set; }
        public int? BitList { get; set; } = 0;
        public decimal GesPausch { get; set; }
        public decimal GesPauschSet { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>The trip the receipt belongs to.</summary>
        internal TravelEntity Travel { get; set; }

        public IReceiptType ReceiptType => Lookup<ReceiptTypeEntity>("RECEIPT_TYPE", ReceiptTypeId);
        public IPaymentMethod PaymentMethode => Lookup<PaymentMethodEntity>("PAYMENT_METHOD", PaymentMethodId);
        public ICurrency Currency => Lookup<CurrencyEntity>("CURRENCY", CurrencyId);

        private static T Lookup<T>(string table, int id) where T : new() => Db.Query<T>("Company", "SELECT * FROM " + table + " WHERE ID = @p0", id).FirstOrDefault();
    }

    public class DayEntity : ITravelDailyCalculation
    {
        public int Id { get; set; }
        public int? EmployeeId { get; set; }
        public int TravelId { get; set; }
        public DateTime Date { get; set; }
        public int CountryId { get; set; }
        public int? FoodCountryId { get; set; }
        public int Position { get; set; }
        public RevealType Reveal { get; set; }
        public int? Brummi { get; set; }
        public string MinibarName { get; set; }
        public decimal MinibarAmount { get; set; }
        public int? CountryBreakfastId { get; set; }
        public int? CountryLunchId { get; set; }
        public int? CountryDinnerId { get; set; }
        public bool Breakfast { get; set; }
        public bool Lunch { get; set; }
        public bool Dinner { get; set; }
        public int? NoFood { get; set; }
        public int? NoAccomodation { get; set; }
        public NoncashBenefitType FlatReduction { get; set; }
        public int? IndividualCalculation { get; set; }

        public string CountryBreakfastName => CountryName(CountryBreakfastId);
        public string CountryLunchName => CountryName(CountryLunchId);
        public string CountryDinnerName => CountryName(CountryDinnerId);

        private static string CountryName(int? id) => id == null ? null : (string)Db.Scalar("Company", "SELECT NAME FROM COUNTRY WHERE ID = @p0", id);
    }

    public class TravelRequestInfo : ITravelRequestInfo
    {
        public int RequestId { get; set; }
        public int? EmployeeId { get; set; }
        public int? TravelId { get; set; }
        public int? RequestTypeId { get; set; }
        public int? SuperiorId { get; set; }
        public int? RequestState { get; set; }
        public int? TravelState { get; set; }
        public TravelKeyType? Type { get; set; }
        public string EmployeeNumber { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string SuperiorNumber { get; set; }
        public string SuperiorLastName { get; set; }
        public string SuperiorFirstName { get; set; }
        public string TravelNumber { get; set; }
        public string RequestType { get; set; }
        public string Remark { get; set; }
        public string Guid { get; set; }
        public string DepartureLocation { get; set; }
        public string CrossingLocation { get; set; }
        public string TargetLocation { get; set; }
        public string Purpose { get; set; }
        public decimal TravelGross { get; set; }
        public DateTime? TravelStartDate { get; set; }
        public DateTime? TravelEndDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    /// <summary>A new request (TRAVEL_REQUEST), inserted by Save.</summary>
    public class TravelRequestEntity : ITravelRequest
    {
        private static readonly Table<TravelRequestEntity> Requests = new Table<TravelRequestEntity>("TRAVEL_REQUEST", "EMPLOYEE_ID", "TRAVEL_ID",
            "REQUEST_TYPE_ID", "SUPERIOR_ID", "REQUEST_STATE", "GUID", "CREATED_DATE", "MODIFIED_DATE", "CREATED_BY", "MODIFIED_BY");

        public int? EmployeeId { get; set; }
        public int? TravelId { get; set; }
        public int? RequestTypeId { get; set; }
        public int? RequestState { get; set; }
        public int? SuperiorId { get; set; }
        public string Guid { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }

        public void Save() => Requests.Insert(this);

        public void Dispose()
        {
        }
    }

    public class Reisedruckdaten : IMyCenterReisedruckdaten
    {
        public double SummeVorschuss { get; set; }
        public double SummeZahlungsarten { get; set; }
        public double AbzugSachbezuege { get; set; }
        public IEnumerable<IMyCenterTagesangaben> Tagesangaben { get; set; }
    }

    public class Tagesangabe : IMyCenterTagesangaben
    {
        public int ReiseId { get; set; }
        public int? MitarbeiterId { get; set; }
        public DateTime? DatumTagesangabe { get; set; }
        public string Kostenart { get; set; }
        public string Belegnummer { get; set; }
        public double? SachbezugFruehstueckMittagAbendessen { get; set; }
        public double? SteuerlicherHoechstbetrag { get; set; }
        public double? SonstigeMahlzeiten { get; set; }
        public double? Erstattung { get; set; }
        public string Waehrung { get; set; }
        public double? Kurs { get; set; }
    }

    public class TravelEmployee : IEmployee, IEmployeeInfo
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int ExpenseGroup { get; set; }
        public string ExpenseGroupName { get; set; }
        public int CarId { get; set; }
        public bool SelfEmployed { get; set; }
        public short? TaxDuty { get; set; }

        public void Dispose()
        {
        }
    }
}
