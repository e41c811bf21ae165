using Lannetra.Service.Intranet.Connection;
using Tallatix.BusinessComponents.TravelExpenses.Objects.Constants.V3;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lannetra.Service.Intranet.Travel
{
    /// <summary>
    /// Service contract for handling travel expense reimbursement.
    /// </summary>
    [ServiceContract]
    public interface ITravelManager : IConnectionManager
    {
        /// <summary>
        /// Gets the list of companies.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <returns>A list of companies.</returns>
        [OperationContract]
        IList<CompanyBase> GetCompanyList(String token);

        /// <summary>
        /// Gets the list of companies used for the app.
        /// They differ in a way that first, travel expenses and vacation are both activated.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <returns>A list of companies.</returns>
        [OperationContract]
        IList<CompanyBase> GetCompanyListForApp(String token);

        /// <summary>
        /// Gets a list of all travel employees for a given company.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of travel employees.</returns>
        [OperationContract]
        IList<TravelEmployeeBase> GetEmployeeList(String token, String companyId);

        /// <summary>
        /// Gets a travel employee
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <returns>A travel employee.</returns>
        [OperationContract]
        TravelEmployeeBase GetEmployee(String token, String companyId, String employeeId);

        /// <summary>
        /// Gets a list of travel expense options for a given company.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of travel expense options.</returns>
        [OperationContract]
        IList<TravelExpensesOptions> GetTravelExpensesOptions(String token, String companyId);

        /// <summary>
        /// Gets a list of valid tax rates
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of tax rates.</returns>
        [OperationContract]
        IList<TravelExpensesTaxRates> GetTaxRates(String token, String companyId);

        /// <summary>
        /// Gets a valid tax rate for a given date.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="travelDepartureDate">The travel departure date.</param>
        [OperationContract]
        TravelExpensesTaxRates GetValidTaxRates(String token, String companyId, DateTime travelDepartureDate);

        /// <summary>
        /// Gets a list of travel expense booking states for a given company.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of booking states.</returns>
        [OperationContract]
        IList<TravelExpensesBookingStatus> GetTravelExpensesBookingStatusList(String token, String companyId);

        /// <summary>
        /// Gets a list of travel expense cars used for private car.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of cars.</returns>
        [OperationContract]
        IList<TravelExpensesCar> GetTravelExpensesCars(String token, String companyId);

        /// <summary>
        /// Gets special options for the travel expenses application.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of travel expense options.</returns>
        [OperationContract]
        IList<TravelExpensesAppOptions> GetTravelExpensesAppOptions(String token, String companyId);

        /// <summary>
        /// Determines the next ReceiptNumber using a simple synchronization token.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="travelDepartureDate">Date of departure.</param>
        /// <returns>The next usable receipt number</returns>
        [OperationContract]
        String GetNextSynchronizedReceiptNumber(String token, String companyId, DateTime travelDepartureDate);

        /// <summary>
        /// Gets the trip list.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <returns>List of trips</returns>
        [OperationContract]
        IList<TripBase> GetTripList(String token, String companyId, String employeeId);

        /// <summary>
        /// Gets the trip.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="tripId">The trip id.</param>
        /// <returns>A trip.</returns>
        [OperationContract]
        Trip GetTrip(String token, String companyId, String employeeId, String tripId);

        /// <summary>
        /// Saves a new trip.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="personnelNumber">The personnel number.</param>
        /// <param name="trip">The trip.</param>
        /// <returns>A trip.</returns>
        [OperationContract]
        Trip SaveNewTrip(String token, String companyId, String employeeId, String personnelNumber, Trip trip);

        /// <summary>
        /// Updates the trip.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="trip">The trip.</param>
        /// <returns>A trip.</returns>
        [OperationContract]
        Trip UpdateTrip(String token, String companyId, String employeeId, Trip trip);

        /// <summary>
        /// Gets the receipt type list.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list receipt types.</returns>
        [OperationContract]
        IList<ReceiptType> GetReceiptTypeList(String token, String companyId);

        /// <summary>
        /// Gets the payment type list.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list payment types.</returns>
        [OperationContract]
        IList<PaymentType> GetPaymentTypeList(String token, String companyId);

        /// <summary>
        /// Saves the new trip base.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="trip">The trip base.</param>
        [OperationContract]
        void SaveNewTripBase(String token, String companyId, String employeeId, TripBase trip);

        /// <summary>
        /// Updates the hotel receipt with accommodation receipt new ids.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="trip">The trip.</param>
        [OperationContract]
        void UpdateHotelReceiptsWithNewIds(String token, String companyId, String employeeId, Trip trip);

        /// <summary>
        /// Checks overlapping trips.
        /// </summary>
        /// <param name="token">Token received on login..</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="trip">The trip.</param>
        /// <returns>List of overlapping trips.</returns>
        [OperationContract]
        String CheckOverlappingTrips(String token, String companyId, String employeeId, Trip trip);

        /// <summary>
        /// Gets list of foreign countries.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="travelStartDate">Travel start date needed for valid date check.</param>
        /// <returns>A list of foreign countries.</returns>
        [OperationContract]
        IList<TravelExpensesForeignCountry> GetForeignCountries(String token, String companyId, DateTime travelStartDate, Int32 expenseGroupId, Boolean isCity);

        /// <summary>
        /// Gets list of foreign currencies.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="startDate">Date of start of travel to determine valid currency.</param>
        /// <returns>A list of foreign currencies.</returns>
        [OperationContract]
        IList<TravelExpensesForeignCurrency> GetForeignCurrencies(String token, String companyId, DateTime startDate);

        /// <summary>
        /// Gets database sizes to validate against in the app.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <returns>A list of sizes.</returns>
        [OperationContract]
        IList<TravelExpensesDatabaseColumnSize> GetDatabaseColumnSizes(String token, String companyId);

        /// <summary>
        /// Gets entries in applcation_request_doku for travel expenses history.
        /// </summary>
        /// <param name="token">The token received on login.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="employeeId">The employee id.</param>
        /// <returns>A list of requests.</returns>
        [OperationContract]
        IList<TravelExpensesRequest> GetTravelExpensesRequestsByEmployee(String token, String companyId, String employeeId);
    }

    /// <summary>
    /// Contains different constants that can be used for travel expense enties.
    /// </summary>
    /// <remarks>These constants are only visible between .NET and Java, they are not in the database because these constants have no representation in LoHn Administration.</remarks>
    public enum YesNoAnswer
    {
        /// <summary>
        /// Nein
        /// </summary>
        No,

        /// <summary>
        /// Ja
        /// </summary>
        Yes
    }

    /// <summary>
    /// Contains different constants that can be used for travel expense entities.
    /// </summary>
    /// <remarks>These constants are only visible between .NET and Java, they are not in the database because these constants have no representation in LoHn Administration.</remarks>
    public enum VatType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Ermäßigt (Reduced)
        /// </summary>
        Reduced,

        /// <summary>
        /// Voll (Full)
        /// </summary>
        Full
    }

    /// <summary>
    /// Contains different constants that can be used for travel expense entities.
    /// </summary>
    /// <remarks>These constants are only visible between .NET and Java, they are not in the database because these constants have no representation in LoHn Administration.</remarks>
    public enum Payer
    {
        /// <summary>
        /// Employee
        /// </summary>
        Employee,

        /// <summary>
        /// Employer
        /// </summary>
        Employer
    }

    /// <summary>
    /// Contains different constants that can be used for travel expense entities.
    /// </summary>
    /// <remarks>These constants are only visible between .NET and Java, they are not in the database because these constants have no representation in LoHn Administration.</remarks>
    public enum YesNoQuestionType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Kilometerfrage
        /// </summary>
        MoreThan50KM,

        /// <summary>
        /// Frühstück
        /// </summary>
        WithBreakfast,

        /// <summary>
        /// Mit gesetzlicher Auflage
        /// </summary>
        WithLegalSpecifications
    }
}
