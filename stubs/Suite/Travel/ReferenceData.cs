// Stand-in for the travel-expense module's reference data: options, tax rates, statuses, cars, receipt and payment types, countries, currencies.
using System;
using Lannetra.TravelExpenses.Constants;
using Lannetra.TravelExpenses.Interfaces;

namespace StandIn.Travel
{
    public abstract class Row : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class OptionEntity : Row, IOptions
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public int NumericalValue { get; set; }
        public string TextualValue { get; set; }
    }

    public class AppOptionEntity : Row, IAppOptions
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Input { get; set; }
        public int? NumericalValue { get; set; }
        public string TextualValue { get; set; }
    }

    public class BookingStatusEntity : Row, IBookingStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int? StatusNumber { get; set; }
        public int? Level { get; set; }
    }

    public class CarEntity : Row, ICar
    {
        public int Id { get; set; }
        public string LicenseNumber { get; set; }
        public bool? Official { get; set; }
    }

    public class TaxRateEntity : Row, ITaxRate
    {
        public int Id { get; set; }
        public int CurrencyId { get; set; }
        public DateTime? ValidFrom { get; set; }
        public decimal? Full { get; set; }
        public decimal? Half { get; set; }
    }

    public class ReceiptTypeEntity : Row, IReceiptType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public TaxKeyType TaxKey { get; set; }
        public int ScreenFlag { get; set; }
        public bool VehicleRelevant { get; set; }
        public bool Active { get; set; }
    }

    public class PaymentMethodEntity : Row, IPaymentMethod
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool? Company { get; set; }
        public bool? Active { get; set; }
    }

    public class CurrencyEntity : ICurrency
    {
        public string ShortName { get; set; }
        public string Symbol { get; set; }
    }

    public class CurrencyExchangeRateEntity : Row, ICurrencyExchangeRate
    {
        public int CurrencyFromId { get; set; }
        public int CurrencyToId { get; set; }
        public double? ExchangeRate { get; set; }
        public int? Unit { get; set; }
    }

    public class ForeignCountry : IForeignCountry
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool? IsCity { get; set; }
        public int? ParentId { get; set; }
        public bool? IsEU { get; set; }
        public string Nationality { get; set; }
        public string CountryCode { get; set; }
    }

    public class ForeignCurrency : IForeignCurrency
    {
        public int CountryId { get; set; }
        public int CurrencyId { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyShortName { get; set; }
        public decimal? CurrencyRate { get; set; }
        public CurrencyStatusType CurrencyStatus { get; set; }
    }

    public class DatabaseColumnSize : IDatabaseColumnSize
    {
        public string TableColumnName { get; set; }
        public int TableColumnSize { get; set; }
    }
}
