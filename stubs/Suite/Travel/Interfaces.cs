// Stand-in for the travel-expense module's business interfaces (Lannetra.TravelExpenses.Interfaces): the members the service calls.
using System;
using System.Collections.Generic;
using Lannetra.TravelExpenses.Constants;

namespace Lannetra.TravelExpenses.Interfaces
{
    /// <summary>The children of an entity (receipts, days of a trip).</summary>
    public interface IEntityCollection<T> : IEnumerable<T>
    {
        T this[int index] { get; }
        int Count { get; }
        T AddNew();
        bool Remove(T item);
        void RemoveAt(int index);
    }

    public interface ITravel : IDisposable
    {
        int? Id { get; }
        int? EmployeeId { get; set; }
        string Number { get; set; }
        int NumberNumericPart { get; set; }
        int? CarId { get; set; }
        bool SelfEmployed { get; set; }
        DateTime? BeginDate { get; set; }
        DateTime? DepartureDate { get; set; }
        DateTime? ArrivalDate { get; set; }
        string DepartureLocation { get; set; }
        string CrossingLocation { get; set; }
        string TargetLocation { get; set; }
        string Purpose { get; set; }
        TravelKeyType? Type { get; set; }
        int? ExpenseGroupId { get; set; }
        int OfficeKM { get; set; }
        int? IsPartOfMultiTravel { get; set; }
        int? TachoStart { get; set; }
        int? State { get; }
        FoodCalculationType? UseFoodFlatRate { get; }
        AccommodationCalcType? UseAccommodationFlatRate { get; }
        SeparatedNoncashBenefitCalcType SeparatedNoncashBenefit { get; }
        int? LimitBefore14 { get; set; }
        VehicleKeyType VehicleType { get; set; }
        string LicenseNumber { get; set; }
        bool Official { get; set; }
        int IsCalculated { get; set; }
        int AdditionalCharge { get; set; }
        int TravelRequest { get; set; }
        short? TaxDuty { get; set; }
        IEmployee Employee { get; }
        string CreatedBy { get; set; }
        string ModifiedBy { get; set; }
        bool HasErrors { get; }
        IEntityCollection<IReceipt> ReceiptCollection { get; }
        IEntityCollection<ITravelDailyCalculation> DailyCalculationCollection { get; }
    }

    public interface ITravelRequestInfo
    {
        int RequestId { get; }
        int? EmployeeId { get; }
        int? TravelId { get; }
        int? RequestTypeId { get; }
        int? SuperiorId { get; }
        int? RequestState { get; }
        int? TravelState { get; }
        TravelKeyType? Type { get; }
        string EmployeeNumber { get; }
        string LastName { get; }
        string FirstName { get; }
        string SuperiorNumber { get; }
        string SuperiorLastName { get; }
        string SuperiorFirstName { get; }
        string TravelNumber { get; }
        string RequestType { get; }
        string Remark { get; }
        string Guid { get; }
        string DepartureLocation { get; }
        string CrossingLocation { get; }
        string TargetLocation { get; }
        string Purpose { get; }
        decimal TravelGross { get; }
        DateTime? TravelStartDate { get; }
        DateTime? TravelEndDate { get; }
        DateTime? CreatedDate { get; }
        DateTime? ModifiedDate { get; }
    }

    /// <summary>A new travel request (ITravelExpensesManager.CreateRequest), written by Save.</summary>
    public interface ITravelRequest : IDisposable
    {
        int? EmployeeId { get; set; }
        int? TravelId { get; set; }
        int? RequestTypeId { get; set; }
        int? RequestState { get; set; }
        int? SuperiorId { get; set; }
        string Guid { get; set; }
        DateTime? CreatedDate { get; set; }
        DateTime? ModifiedDate { get; set; }
        string CreatedBy { get; set; }
        string ModifiedBy { get; set; }
        void Save();
    }

    public interface IMyCenterReisedruckdaten
    {
        double SummeVorschuss { get; }
        double SummeZahlungsarten { get; }
        double AbzugSachbezuege { get; }
        IEnumerable<IMyCenterTagesangaben> Tagesangaben { get; }
    }

    public interface IMyCenterTagesangaben
    {
        int ReiseId { get; }
        int? MitarbeiterId { get; }
        DateTime? DatumTagesangabe { get; }
        string Kostenart { get; }
        string Belegnummer { get; }
        double? SachbezugFruehstueckMittagAbendessen { get; }
        double? SteuerlicherHoechstbetrag { get; }
        double? SonstigeMahlzeiten { get; }
        double? Erstattung { get; }
        string Waehrung { get; }
        double? Kurs { get; }
    }

    public interface ICurrency
    {
        string ShortName { get; }
        string Symbol { get; }
    }

    public interface IReceipt
    {
        int Id { get; set; }
        string Number { get; set; }
        DateTime? AccountDate { get; set; }
        DateTime? ReceiptDate { get; set; }
        DateTime? EndDate { get; set; }
        int ReceiptTypeId { get; set; }
        IReceiptType ReceiptType { get; }
        decimal Gross { get; set; }
        decimal Net { get; set; }
        decimal Deduction { get; set; }
        decimal TaxRate { get; set; }
        string Remark { get; set; }
        decimal? Liter { get; set; }
        int? Bahncard { get; set; }
        string ReasonForDinner_Persons { get; set; }
        string ReasonForDinner_Reason { get; set; }
        string ReasonForDinner_Location { get; set; }
        int PaymentMethodId { get; set; }
        IPaymentMethod PaymentMethode { get; }
        int? ParentReceiptId { get; set; }
        string Code { get; set; }
        int CountryId { get; set; }
        int CurrencyId { get; set; }
        ICurrency Currency { get; }
        decimal ExchangeRate { get; set; }
        int? BitList { get; set; }
        decimal GesPausch { get; set; }
        decimal GesPauschSet { get; set; }
        string CreatedBy { get; set; }
        string ModifiedBy { get; set; }
    }

    public interface IReceiptType : IDisposable
    {
        int Id { get; }
        string Name { get; }
        TaxKeyType TaxKey { get; }
        int ScreenFlag { get; }
        bool VehicleRelevant { get; }
        bool Active { get; }
    }

    public interface IPaymentMethod : IDisposable
    {
        int Id { get; }
        string Name { get; }
        bool? Company { get; }
        bool? Active { get; }
    }

    public interface ITravelDailyCalculation
    {
        int Id { get; }
        int? EmployeeId { get; set; }
        int TravelId { get; }
        DateTime Date { get; }
        int CountryId { get; set; }
        int? FoodCountryId { get; set; }
        int Position { get; set; }
        RevealType Reveal { get; set; }
        int? Brummi { get; set; }
        string MinibarName { get; set; }
        decimal MinibarAmount { get; set; }
        int? CountryBreakfastId { get; set; }
        string CountryBreakfastName { get; }
        int? CountryLunchId { get; set; }
        string CountryLunchName { get; }
        int? CountryDinnerId { get; set; }
        string CountryDinnerName { get; }
        bool Breakfast { get; set; }
        bool Lunch { get; set; }
        bool Dinner { get; set; }
        int? NoFood { get; set; }
        int? NoAccomodation { get; set; }
        NoncashBenefitType FlatReduction { get; set; }
        int? IndividualCalculation { get; set; }
    }

    public interface IOptions : IDisposable
    {
        int Id { get; }
        string Name { get; }
        string FriendlyName { get; }
        int NumericalValue { get; }
        string TextualValue { get; }
    }

    public interface ITaxRate : IDisposable
    {
        int Id { get; }
        int CurrencyId { get; }
        DateTime? ValidFrom { get; }
        decimal? Full { get; }
        decimal? Half { get; }
    }

    public interface IBookingStatus : IDisposable
    {
        int Id { get; }
        string Name { get; }
        string ShortName { get; }
        int? StatusNumber { get; }
        int? Level { get; }
    }

    public interface ICar : IDisposable
    {
        int Id { get; }
        string LicenseNumber { get; }
        bool? Official { get; }
    }

    public interface IAppOptions : IDisposable
    {
        int Id { get; }
        string Name { get; }
        int Input { get; }
        int? NumericalValue { get; }
        string TextualValue { get; }
    }

    public interface IForeignCountry
    {
        int Id { get; }
        string Name { get; }
        bool? IsCity { get; }
        int? ParentId { get; }
        bool? IsEU { get; }
        string Nationality { get; }
        string CountryCode { get; }
    }

    public interface IForeignCurrency
    {
        int CountryId { get; }
        int CurrencyId { get; }
        DateTime BeginDate { get; }
        DateTime EndDate { get; }
        string CurrencyName { get; }
        string CurrencyShortName { get; }
        decimal? CurrencyRate { get; }
        CurrencyStatusType CurrencyStatus { get; }
    }

    public interface ICurrencyExchangeRate : IDisposable
    {
        int CurrencyFromId { get; }
        int CurrencyToId { get; }
        double? ExchangeRate { get; set; }
        int? Unit { get; }
    }

    public interface IDatabaseColumnSize
    {
        string TableColumnName { get; }
        int TableColumnSize { get; }
    }

    public interface IEmployeeInfo
    {
        int Id { get; }
        string Number { get; }
        string FirstName { get; }
        string LastName { get; }
    }

    public interface IEmployee : IDisposable
    {
        string Number { get; }
        string FirstName { get; }
        string LastName { get; }
        int ExpenseGroup { get; }
        string ExpenseGroupName { get; }
        int CarId { get; }
        bool SelfEmployed { get; }
        short? TaxDuty { get; }
    }

    public interface ITravelExpensesManager
    {
        ITravelRequest CreateRequest();
        ITravel CreateTravel();
        IMyCenterReisedruckdaten GetCalculatedDataByTravelId(int travelId);
        string GetSpesengruppeName(int travelId);
        IList<int> GetTravelIdsByZeitraum(int employeeId, DateTime from, DateTime to);
        ITravelRequestInfo GetTravelRequestInfoByGuid(string guid);
        ITravelRequestInfo GetTravelRequestInfoByTravelId(int travelId);
        IList<ITravelRequestInfo> GetTravelRequestsByEmployee(int employeeId, bool asSuperior);
        int GetUserRight(int userId, int rightId);
        IEnumerable<IAppOptions> LoadAllAppOptions();
        IEnumerable<ICar> LoadAllCars();
        IEnumerable<IOptions> LoadAllOptions();
        IEnumerable<IPaymentMethod> LoadAllPaymentMethod();
        IEnumerable<IReceiptType> LoadAllReceiptTypes();
        IList<ITravel> LoadAllTravelsForEmployee(int employeeId);
        IEnumerable<IBookingStatus> LoadBookingStatuses();
        ICurrencyExchangeRate LoadCurrencyExchangeRateByIds(int currencyFromId, int currencyToId);
        IEmployee LoadEmployeeById(int employeeId);
        IEnumerable<IEmployeeInfo> LoadEmployeeInfos(int userId);
        IEnumerable<ITaxRate> LoadTaxRates();
        ITravel LoadTravelById(int? employeeId, int travelId);
        void RemoveReceiptReferences(IReceipt receipt);
        void SaveCurrencyExchangeRate(ICurrencyExchangeRate rate);
        void SaveTravel(ITravel travel);
        void UpdateTripRequestChangeStatus(string guid, int requestState, string userName);
        void UpdateTripRequestSuperior(string guid, int superiorId, string userName);
    }

    public interface ITravelDocumentManager
    {
        IEnumerable<string> GetDocumentNamesByTravelId(int travelId);
        string SaveDocument(string fileName, string companyId, int travelId, string travelNumber, string contents);
        string LoadDocumentFromDisk(string companyId, string travelNumber, string fileName);
        string DeleteDocument(string fileName, string companyId, int travelId, string travelNumber);
    }
}
