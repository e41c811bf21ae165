/*
 * Serves the travel-expense side of the intranet connection. Almost every public method follows
 * the same path: check the caller's rights for the token and company (and often the employee),
 * open a RequestScope for that token and company, call the lazily resolved expenses or document
 * manager or a small service object, and copy the returned entities into transfer objects,
 * disposing each entity afterwards. Writes follow a fixed order: load or create the travel, copy
 * trip, daily and receipt data onto it with the private populate and update helpers, check
 * HasErrors, then save. WebGet maps URL templates onto these methods, serialises the results to
 * JSON and hands anything unmatched to generic handlers or the base class.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
using System.ServiceModel;
using System.Globalization;
using Tallatix.BusinessComponents.Core.Objects;
using System.Data;
using System.Runtime.Serialization.Json;
using System.Text;
using Tallatix.BusinessComponents.Administration.Objects;
using Lannetra.TravelExpenses.Interfaces;
using Lannetra.TravelExpenses.Constants;
using Lannetra.TravelExpenses.DataManipulationServices;
using Tallatix.BusinessComponents.TravelExpenses.Objects.Constants.V3;
using Lannetra.Components.BalloonControls.Helper;
using System.Linq;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.AbsentTimes.ComponentsBridge.RepairCode;
using System.Web;
using Lannetra.Service.Intranet.Connection;
using Lannetra.Service.Intranet.Connection.Templates;
using Lannetra.Service.Intranet.SecureHttp;
using static Lannetra.Service.Intranet.SecureHttp.SecureHttpImpl;
using Lannetra.Service.Intranet.Absence.Templates;

namespace Lannetra.Service.Intranet.Travel
{
    /// <summary>
    /// Implementiert die Funktionen der Schnittstelle für den Reisekosten-Bereich
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TravelManager : ConnectionManager, ITravelManager
    {
        /// <summary>
        /// Registers the travel request list handlers once per construction. GetTripList later
        /// relies on TravelRequestListHandlers.RequestStatusAsText to turn numeric request states
        /// into text.
        /// </summary>
        public TravelManager()
        {
            TravelRequestListHandlers.Register();
        }

        /// <summary>
        /// Falls der Manager noch nicht initialisiert ist, wird er über den ConnectionManager instanziert.
        /// </summary>
        private static ITravelExpensesManager _travelExpensesManager;

        /// <summary>
        /// Resolves the manager through ConnectionManager.Instance on first access and keeps it in
        /// the static field. Every later call, from any instance, reuses that same manager.
        /// </summary>
        private static ITravelExpensesManager TravelExpensesManager
        {
            get
            {
                if (_travelExpensesManager == null)
                {
                    _travelExpensesManager = ConnectionManager.Instance.GetManager<ITravelExpensesManager>();
                }

                return _travelExpensesManager;
            }
        }

        /// <summary>
        /// Cached document manager. It is resolved the same lazy way as the expenses manager and
        /// serves document names for trips, as well as document save, load and delete.
        /// </summary>
        private static ITravelDocumentManager _travelDocumentManager;

        /// <summary>
        /// Returns the cached document manager and fetches it from ConnectionManager.Instance only
        /// while the static field is still null.
        /// </summary>
        private static ITravelDocumentManager TravelDocumentManager
        {
            get
            {
                if (_travelDocumentManager == null)
                {
                    _travelDocumentManager = ConnectionManager.Instance.GetManager<ITravelDocumentManager>();
                }

                return _travelDocumentManager;
            }
        }

        /// <summary>
        /// Gibt die Basisinformationen der Reisekostenoptionen zurück
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <returns>Die Basisinformationen der Optionen</returns>
        public IList<TravelExpensesOptions> GetTravelExpensesOptions(string token, string companyId)
        {
            // Rights are checked before the RequestScope opens, so the manager is reached only
            // after the token and company have passed CheckRights.
            CheckRights(token, companyId);

            List<TravelExpensesOptions> options = new List<TravelExpensesOptions>();
            // All manager calls sit inside this scope, which is created from the same token and
            // company that were just checked. The finished list is returned only after the scope
            // has been disposed.
            using (new RequestScope(token, companyId))
            {
                foreach (IOptions optionsEntry in TravelExpensesManager.LoadAllOptions())
                {
                    // The id is formatted with CurrentCulture. GetReceiptTypeList and
                    // GetPaymentTypeList format their ids with InvariantCulture instead.
                    string id = optionsEntry.Id.ToString(CultureInfo.CurrentCulture);
                    options.Add(new TravelExpensesOptions(id, optionsEntry));
                    // Each entry is disposed right after it has been wrapped. The
                    // TravelExpensesOptions constructor therefore has to copy every value it needs
                    // at construction time.
                    optionsEntry.Dispose();
                }
            }
            return options;
        }

        /// <summary>
        /// Gibt die Basisinformationen der Steuersätze mit Gültigkeitsdatum zurück
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <returns>Die Basisinformationen der Steuersätze</returns>
        public IList<TravelExpensesTaxRates> GetTaxRates(string token, string companyId)
        {
            // Same pattern as the options list: check rights, open the scope, wrap each tax rate
            // with its id, dispose the entity. GetValidTaxRates builds on this list.
            CheckRights(token, companyId);

            List<TravelExpensesTaxRates> taxRates = new List<TravelExpensesTaxRates>();
            using (new RequestScope(token, companyId))
            {
                foreach (ITaxRate taxRateEntry in TravelExpensesManager.LoadTaxRates())
                {
                    string id = taxRateEntry.Id.ToString(CultureInfo.CurrentCulture);
                    taxRates.Add(new TravelExpensesTaxRates(id, taxRateEntry));
                    // Disposed once copied into TravelExpensesTaxRates, so the wrapper must not
                    // keep reading the entity.
                    taxRateEntry.Dispose();
                }
            }

            return taxRates;
        }

        /// <summary>
        /// Picks the tax-rate set in force on the departure date. All sets are sorted by ValidFrom
        /// ascending, and the last one starting on or before that date is taken. Example: sets
        /// valid from day 10 and day 40 with departure on day 25 give the day-10 set, and departure
        /// on day 40 gives the day-40 set. A departure before every ValidFrom gives null. Rights
        /// are checked inside GetTaxRates.
        /// </summary>
        public TravelExpensesTaxRates GetValidTaxRates(string token, string companyId,DateTime travelDepartureDate)
        {

            return GetTaxRates(token, companyId).OrderBy(x => x.ValidFrom).LastOrDefault(item => item.ValidFrom <= travelDepartureDate);
        }

        /// <summary>
        /// Gibt die Basisinformationen der Buchungsstatuse (z.b. NichtVorhanden, Teilweise, Komplett) zurück
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <returns>Die Basisinformationen der Buchungsstatuse</returns>
        public IList<TravelExpensesBookingStatus> GetTravelExpensesBookingStatusList(string token, string companyId)
        {
            CheckRights(token, companyId);

            List<TravelExpensesBookingStatus> statiList = new List<TravelExpensesBookingStatus>();
            using (new RequestScope(token, companyId))
            {
                // Booking statuses are copied and disposed one by one. The list keeps the order in
                // which LoadBookingStatuses returns them.
                foreach (IBookingStatus bookingStatusEntry in TravelExpensesManager.LoadBookingStatuses())
                {
                    string id = bookingStatusEntry.Id.ToString(CultureInfo.CurrentCulture);
                    statiList.Add(new TravelExpensesBookingStatus(id, bookingStatusEntry));
                    bookingStatusEntry.Dispose();
                }
            }

            return statiList;
        }

        /// <summary>
        /// Gibt die Basisinformationen der Kraftfahrzeuge (z.b. Audi A8, BMW X5) zurück
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <returns>Die Basisinformationen der Kraftfahrzeuge</returns>
        public IList<TravelExpensesCar> GetTravelExpensesCars(string token, string companyId)
        {
            CheckRights(token, companyId);

            List<TravelExpensesCar> carList = new List<TravelExpensesCar>();
            using (new RequestScope(token, companyId))
            {
                // Each car entity is wrapped with its id as a string and then disposed, like the
                // other lookup lists above.
                foreach (ICar carEntry in TravelExpensesManager.LoadAllCars())
                {
                    string id = carEntry.Id.ToString(CultureInfo.CurrentCulture);
                    carList.Add(new TravelExpensesCar(id, carEntry));
                    carEntry.Dispose();
                }
            }

            return carList;
        }

        /// <summary>
        /// Gibt die Basisinformationen der Reisekostenoptionen der Programmversion zurück
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <returns>Die Basisinformationen der Optionen</returns>
        public IList<TravelExpensesAppOptions> GetTravelExpensesAppOptions(string token, string companyId)
        {
            CheckRights(token, companyId);

            List<TravelExpensesAppOptions> options = new List<TravelExpensesAppOptions>();
            using (new RequestScope(token, companyId))
            {
                // App options come from LoadAllAppOptions, which is separate from the options that
                // GetTravelExpensesOptions loads through LoadAllOptions.
                foreach (IAppOptions optionsEntry in TravelExpensesManager.LoadAllAppOptions())
                {
                    string id = optionsEntry.Id.ToString(CultureInfo.CurrentCulture);
                    options.Add(new TravelExpensesAppOptions(id, optionsEntry));
                    optionsEntry.Dispose();
                }
            }

            return options;
        }

        /// <summary>
        /// Gets specific countries
        /// </summary>
        /// <param name="token">Authentification token</param>
        /// <param name="companyId">Id of the company</param>
        /// <param name="travelStartDate">Starting date of the travel</param>
        /// <param name="expenseGroupId">The expense group id</param>
        /// <param name="isCity">Whether a city is the starting point of the travel</param>
        /// <returns>List of forregin countries</returns>
        public IList<TravelExpensesForeignCountry> GetForeignCountries(string token, string companyId, DateTime travelStartDate, int expenseGroupId, bool isCity)
        {
            // WebGet calls this only after it has parsed departureDate as dd.MM.yyyy,
            // expenseGroupId as an int and isCity as a bool. Any other caller must supply typed
            // values.
            CheckRights(token, companyId);
            IList<TravelExpensesForeignCountry> countries = new List<TravelExpensesForeignCountry>();
            using (new RequestScope(token, companyId))
            {
                // A new CountryService is created for each call inside the scope. Its results are
                // wrapped directly, and no Dispose call is made on them here.
                CountryService countryService = new CountryService();
                // The trailing true is passed to GetForeignCountriesList unchanged, together with
                // the start date, the expense group and the city flag.
                foreach (IForeignCountry foreignCountry in countryService.GetForeignCountriesList(travelStartDate, expenseGroupId, isCity, true))
                {
                    countries.Add(new TravelExpensesForeignCountry(foreignCountry));
                }
            }

            return countries;
        }

        /// <summary>
        /// Gets all the country currency exchange rates for a specific date
        /// </summary>
        /// <param name="token">Authentification token</param>
        /// <param name="companyId">Id of the company</param>
        /// <param name="startDate">Date for which the currencies are requested</param>
        /// <returns>List of country exhange rates</returns>
        public IList<TravelExpensesForeignCurrency> GetForeignCurrencies(string token, string companyId, DateTime startDate)
        {
            CheckRights(token, companyId);
            IList<TravelExpensesForeignCurrency> currencies = new List<TravelExpensesForeignCurrency>();
            using (new RequestScope(token, companyId))
            {
                // A fresh CurrencyService returns the rates of every country for the given date,
                // and each one is wrapped in a TravelExpensesForeignCurrency.
                CurrencyService currencyService = new CurrencyService();
                foreach (IForeignCurrency foreignCurrency in currencyService.GetAllCountriesCurrencies(startDate))
                {
                    currencies.Add(new TravelExpensesForeignCurrency(foreignCurrency));
                }
            }

            return currencies;
        }

        /// <summary>
        /// Loads the stored rate for the currency pair, overwrites its value and saves it. When no
        /// rate exists for the pair, nothing is created and null is returned.
        /// </summary>
        public TravelExpensesCurrencyExchangeRate UpdateCurrencyExchangeRate(string token, string companyId, int currencyFromId, int currencyToId, double newExchangeRate)
        {
            CheckRights(token, companyId);

            using (new RequestScope(token, companyId))
            {
                // The using block disposes the loaded rate on every path, including the early null
                // return.
                using (ICurrencyExchangeRate exchangeRate = TravelExpensesManager.LoadCurrencyExchangeRateByIds(currencyFromId, currencyToId))
                {
                    if (exchangeRate == null)
                    {
                        return null;
                    }
                    exchangeRate.ExchangeRate = newExchangeRate;
                    // The result is built before SaveCurrencyExchangeRate runs. It therefore holds
                    // the new rate as set in memory, not values the save might change afterwards.
                    TravelExpensesCurrencyExchangeRate result = new TravelExpensesCurrencyExchangeRate(exchangeRate);
                    TravelExpensesManager.SaveCurrencyExchangeRate(exchangeRate);
                    return result;
                }
            }
        }

        /// <summary>
        /// Fragt alle Geschäftsreisen eines Mitarbeiters ab
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <returns>eine Liste von TripBase-Instanzen</returns>
        public IList<TripBase> GetTripList(string token, string companyId, string employeeId)
        {
            // Builds one summary per stored trip. It loads all travels of the employee, groups the
            // employee's requests by travel id, and attaches to each trip the state text of its
            // first request and its document names.
            CheckRights(token, companyId, employeeId);

            List<TripBase> tripList = new List<TripBase>();
            using (new RequestScope(token, companyId))
            {
                // Convert.ToInt32 returns 0 for a null string instead of throwing. A non-numeric
                // id throws FormatException.
                Int32 employeeInt = Convert.ToInt32(employeeId, CultureInfo.InvariantCulture);

                // Lade alle Reisen des Mitarbeiters aus der Datenbank
                IList<ITravel> travelList = TravelExpensesManager.LoadAllTravelsForEmployee(employeeInt);

                // suche alle Anträge des Mitarbeiters
                ILookup<int?, ITravelRequestInfo> requests = TravelExpensesManager.GetTravelRequestsByEmployee(employeeInt, false)
                    .ToLookup(r => r.TravelId, r => r);

                // Request states are looked up in memory, because all requests were fetched once
                // and keyed by TravelId through ToLookup.
                foreach (ITravel travel in travelList)
                {
                    TripBase trip = new TripBase(travel.Id.ToString(), travel, false);
                    tripList.Add(trip);
                    // A lookup key with no requests yields an empty sequence, so request is null
                    // for trips without one. When several requests share a travel id, only the
                    // first, in the order GetTravelRequestsByEmployee returned them, counts.
                    var request = requests[travel.Id].FirstOrDefault();
                    // Stays 0 when there is no request or its RequestState is null, and that 0 is
                    // what RequestStatusAsText receives.
                    int numericRequestState = 0;
                    if (request != null && request.RequestState != null)
                    {
                        numericRequestState = request.RequestState ?? 0;
                    }

                    trip.TravelRequestState = TravelRequestListHandlers.RequestStatusAsText(numericRequestState);
                    // Document names are fetched with one call per trip, while the travel entity
                    // is still undisposed.
                    trip.DocumentNames = TravelDocumentManager.GetDocumentNamesByTravelId(travel.Id.Value);
                    // Disposed only after the TripBase has been built and the document lookup is
                    // done, since both still read travel.Id.
                    travel.Dispose();
                }
            }

            return tripList;
        }

        /// <summary>
        /// Gibt eine Instanz einer Geschäftsreise zurück
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="tripId">gewünschte Geschäftsreise</param>
        /// <returns>die gewünschte Geschäftsreise</returns>
        public Trip GetTrip(string token, string companyId, string employeeId, string tripId)
        {
            // Gathers one full trip: the travel loaded by employee and trip id, its request info,
            // its calculated data, its document names and its expense group name. Returns null
            // when no travel is found.
            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                // The trip id is parsed invariantly once and reused for every lookup below. A
                // non-numeric tripId throws before any load.
                Int32 tripIdInt = Convert.ToInt32(tripId, CultureInfo.InvariantCulture);

                // Loads by both the employee id and the trip id. The using block disposes the
                // entity after the Trip has been built from it.
                using (ITravel travelEntry = TravelExpensesManager.LoadTravelById(int.Parse(employeeId, CultureInfo.InvariantCulture), tripIdInt))
                {
                    if (travelEntry == null)
                    {
                        return null;
                    }
                    var requestInfo = TravelExpensesManager.GetTravelRequestInfoByTravelId(tripIdInt);
                    var reisedruck = TravelExpensesManager.GetCalculatedDataByTravelId(tripIdInt);
                    // The Trip is built from the travel, the request info and the calculated data,
                    // and then gets document names and the expense group name as separate calls.
                    Trip trip = new Trip(tripId, travelEntry, requestInfo, reisedruck);
                    trip.DocumentNames = TravelDocumentManager.GetDocumentNamesByTravelId(tripIdInt);
                    trip.ExpenseGroupName = TravelExpensesManager.GetSpesengruppeName(tripIdInt);
                    return trip;
                }
            }
        }

        /// <summary>
        /// Gibt eine Liste von Geschäftsreisen für den angegebenen Auswertungszeitraum zurück
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="beginn">Anfang des Auswertungszeitraums</param>
        /// <param name="ende">Ende des Auswertungszeitraums</param>
        /// <returns>eine Liste von Geschäftsreisen</returns>
        public IEnumerable<Trip> GetTrips(string token, string companyId, string employeeId, DateTime beginn, DateTime ende)
        {
            // Resolves the trip ids for the period first, then loads and assembles each trip on
            // its own. Any id that loads as null is logged and skipped, so one missing travel does
            // not fail the whole list.
            CheckRights(token, companyId, employeeId);
            List<Trip> tripList = new List<Trip>();
            // Parsed before the scope opens, so a non-numeric employee id throws before any travel
            // data is read.
            int employeeInt = int.Parse(employeeId, CultureInfo.InvariantCulture);
            using (new RequestScope(token, companyId))
            {
                // Ids come from GetTravelIdsByZeitraum with the beginn and ende values that WebGet
                // parsed as yyyy-MM-dd.
                IList<int> travelIdList = TravelExpensesManager.GetTravelIdsByZeitraum(employeeInt, beginn, ende);
                foreach (int travelId in travelIdList)
                {
                    using (ITravel travelEntry = TravelExpensesManager.LoadTravelById(employeeInt, travelId))
                    {
                        
                        if (travelEntry == null)
                        {
                            // The null-conditional call skips logging when no logger is available,
                            // and the loop moves on to the next id.
                            LogManager.GetCurrentClassLogger()?.Error($"Travel with ID {travelId} returned null for company {companyId} and employee {employeeId} - ignored");
                            continue;
                        }
                        var requestInfo = TravelExpensesManager.GetTravelRequestInfoByTravelId(travelId);
                        var reisedruck = TravelExpensesManager.GetCalculatedDataByTravelId(travelId);
                        // Each trip is built the same way GetTrip builds one: request info,
                        // calculated data, document names and expense group name by travel id.
                        Trip trip = new Trip(travelId.ToString(), travelEntry, requestInfo, reisedruck)
                        {
                            DocumentNames = TravelDocumentManager.GetDocumentNamesByTravelId(travelId),
                            ExpenseGroupName = TravelExpensesManager.GetSpesengruppeName(travelId)
                        };
                        tripList.Add(trip);
                    }
                }
            }

            return tripList;
        }

        /// <summary>
        /// Legt einen neuen Geschäftsreiseantrag an.
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="personnelNumber">Personalnummer des Mitarbeiters</param>
        /// <param name="trip">die neue Geschäftsreise</param>
        /// <returns>Kopie der in der Datenbank gespeicherten Geschäftsreise (undefiniert, Wert z.Z. nicht genutzt)</returns>
        public Trip SaveNewTrip(string token, string companyId, string employeeId, string personnelNumber, Trip trip)
        {
            // Both arguments are checked before CheckRights, so a missing employee id or trip
            // fails with ArgumentNullException.
            if (employeeId == null)
            {
                throw new ArgumentNullException(nameof(employeeId));
            }
            if (trip == null)
            {
                throw new ArgumentNullException(nameof(trip));
            }

            CheckRights(token, companyId, employeeId);

            // The number is worked out before this method's scope opens. FindNextTripNumber goes
            // through GetTripList, which checks rights and opens its own RequestScope.
            string nextTripNumber = FindNextTripNumber(token, companyId, employeeId, personnelNumber);

            using (new RequestScope(token, companyId))
            {
                using (ITravel newTravel = TravelExpensesManager.CreateTravel())
                {
                    // EmployeeId is set before PopulateTravelData, which reads travel.Employee to
                    // derive TaxDuty.
                    newTravel.EmployeeId = int.Parse(employeeId, CultureInfo.InvariantCulture);

                    PopulateTravelData(newTravel, trip);
                    // Number is assigned after PopulateTravelData, which does not touch it.
                    // NumberNumericPart is set to 0 for every new trip.
                    newTravel.Number = nextTripNumber;
                    newTravel.NumberNumericPart = 0;

                    // Days are added exactly as posted, one entity per entry in
                    // trip.DailyCalculations with its Position. The day count is not compared with
                    // the travel dates here.
                    PopulateDailyCalculationsData(employeeId, trip, newTravel);

                    // When GetUserId returns null, the travel's CreatedBy and ModifiedBy stay
                    // unset, while the receipts below still receive that null.
                    string userId = GetUserId(token);
                    if (userId != null)
                    {
                        newTravel.CreatedBy = userId;
                        newTravel.ModifiedBy = userId;
                    }

                    foreach (Receipt receipt in trip.Receipts)
                    {
                        // Every posted receipt becomes a new entity with Id 0, whatever id it
                        // carried, because the whole trip is new.
                        IReceipt newReceipt = newTravel.ReceiptCollection.AddNew();
                        newReceipt.Id = 0;
                        newReceipt.CreatedBy = userId;
                        newReceipt.ModifiedBy = userId;

                        PopulateReceiptsData(receipt, newReceipt);
                    }

                    // HasErrors is checked only after all values have been populated. If it is
                    // set, nothing is saved and the caller receives null.
                    if (!newTravel.HasErrors)
                    {
                        TravelExpensesManager.SaveTravel(newTravel);

                        // After SaveTravel the travel carries its stored Id, which becomes the
                        // invariant string id of the returned Trip.
                        string tripId = newTravel.Id.Value.ToString(CultureInfo.InvariantCulture);
                        var reisedruck = TravelExpensesManager.GetCalculatedDataByTravelId(newTravel.Id.Value);
                        // Request info is passed as null for the new trip, while the calculated
                        // data is read back by the new id.
                        return new Trip(tripId, newTravel, null, reisedruck);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Aktualisiert einen bestehenden Geschäftsreiseantrag.
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="trip">geänderte Geschäftsreise</param>
        /// <returns>Kopie der in der Datenbank gespeicherten Geschäftsreise (undefiniert, Wert nicht genuzt)</returns>
        public Trip UpdateTrip(string token, string companyId, string employeeId, Trip trip)
        {
            // Same argument checks as SaveNewTrip. trip.Id must hold the numeric id of an existing
            // travel, because it is parsed below.
            if (employeeId == null)
            {
                throw new ArgumentNullException(nameof(employeeId));
            }
            if (trip == null)
            {
                throw new ArgumentNullException(nameof(trip));
            }

            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                // Loads the stored travel for the employee and the trip's id. That entity is then
                // overwritten in place by the helpers below.
                using (ITravel travelEntry = TravelExpensesManager.LoadTravelById(int.Parse(employeeId, CultureInfo.InvariantCulture), int.Parse(trip.Id, CultureInfo.InvariantCulture)))
                {
                    // ModifiedBy is set only when a user id is known. New receipts later get
                    // CreatedBy and existing ones ModifiedBy from the same value, even when it is
                    // null.
                    string userId = GetUserId(token);
                    if (userId != null)
                    {
                        travelEntry.ModifiedBy = userId;
                    }

                    // Travel fields go first, then the day list is resized and refilled, then
                    // receipts are removed, added or updated. HasErrors is checked only after all
                    // three steps.
                    PopulateTravelData(travelEntry, trip);

                    UpdateDailyCalculationsData(employeeId, trip, travelEntry);

                    UpdateReceiptsData(userId, trip, travelEntry);

                    if (!travelEntry.HasErrors)
                    {
                        // Saved only when the entity reports no errors. Otherwise null is returned
                        // and the loaded changes are discarded when the using block disposes the
                        // entity.
                        TravelExpensesManager.SaveTravel(travelEntry);

                        string tripId = travelEntry.Id.Value.ToString(CultureInfo.InvariantCulture);
                        // Unlike SaveNewTrip, the returned Trip includes the request info read
                        // back by the travel id.
                        var requestInfo = TravelExpensesManager.GetTravelRequestInfoByTravelId(travelEntry.Id.Value);
                        var reisedruck = TravelExpensesManager.GetCalculatedDataByTravelId(travelEntry.Id.Value);
                        return new Trip(tripId, travelEntry, requestInfo, reisedruck);
                    }
                    
                    return null;
                }
            }
        }

        /// <summary>
        /// Fragt alle definierten Belegtypen ab.
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschete Firma</param>
        /// <returns>eine Liste von ReceiptType-Instanzen</returns>
        public IList<ReceiptType> GetReceiptTypeList(string token, string companyId)
        {
            // Same list pattern as the other lookups, but inactive receipt types are filtered out
            // before wrapping.
            CheckRights(token, companyId);

            List<ReceiptType> receiptTypeList = new List<ReceiptType>();
            using (new RequestScope(token, companyId))
            {
                // Only entries with Active set reach the loop, so only those are wrapped and
                // disposed here.
                foreach (IReceiptType receiptTypeEntry in TravelExpensesManager.LoadAllReceiptTypes().Where(r => r.Active))
                {
                    string typeId = receiptTypeEntry.Id.ToString(CultureInfo.InvariantCulture);
                    receiptTypeList.Add(new ReceiptType(typeId, receiptTypeEntry));
                    receiptTypeEntry.Dispose();
                }
            }

            return receiptTypeList;
        }

        /// <summary>
        /// Fragt alle definierten Zahlungsarten ab.
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschete Firma</param>
        /// <returns>eine Liste von PaymentType-Instanzen</returns>
        public IList<PaymentType> GetPaymentTypeList(string token, string companyId)
        {
            CheckRights(token, companyId);

            List<PaymentType> paymentTypeList = new List<PaymentType>();
            using (new RequestScope(token, companyId))
            {
                // Active is nullable, and .Value requires each payment method to carry a value.
                // Entries whose value is false are left out.
                foreach (IPaymentMethod paymentTypeEntry in TravelExpensesManager.LoadAllPaymentMethod().Where(p => p.Active.Value))
                {
                    string typeId = paymentTypeEntry.Id.ToString(CultureInfo.InvariantCulture);
                    paymentTypeList.Add(new PaymentType(typeId, paymentTypeEntry));
                    paymentTypeEntry.Dispose();
                }
            }

            return paymentTypeList;
        }

        /// <summary>
        /// Legt einen neuen Geschäftsreiseantrag unter Benutzung des "neuen" Reisekostenservices an.
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="trip">die neue Geschäftsreise</param>
        public void SaveNewTripBase(string token, string companyId, string employeeId, TripBase trip)
        {
            if (trip == null)
            {
                throw new ArgumentNullException(nameof(trip));
            }

            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                using (ITravel travel = TravelExpensesManager.CreateTravel())
                {
                    travel.EmployeeId = Convert.ToInt32(employeeId, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Write the new receiptIds in the references
        /// </summary>
        /// <param name="token">gültiges Authentifizierungstoken</param>
        /// <param name="companyId">gewünschte Firma</param>
        /// <param name="employeeId">gewünschter Mitarbeiter</param>
        /// <param name="trip">die Geschäftsreise mit den geänderten Ids</param>
        public void UpdateHotelReceiptsWithNewIds(string token, string companyId, string employeeId, Trip trip)
        {
            // Re-links receipts after they were saved under new ids, using the posted trip as the
            // reference. Example: posted receipt A (type 3, Id "10", Code "X") and stored receipt
            // B (type 5, Id 11, Code "X") give B the ParentReceiptId 10 and a new "W-{guid}" code.
            if (employeeId == null)
            {
                throw new ArgumentNullException(nameof(employeeId));
            }
            if (trip == null)
            {
                throw new ArgumentNullException(nameof(trip));
            }

            // Rights are checked for the employee before the travel is loaded by employee and trip
            // id.
            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                using (ITravel travelEntry = TravelExpensesManager.LoadTravelById(int.Parse(employeeId, CultureInfo.InvariantCulture), int.Parse(trip.Id, CultureInfo.InvariantCulture)))
                {
                    // Candidates are the posted receipts of type 3, plus those of any other type
                    // whose ParentReceiptId is -1.
                    var listOfHotelReceiptsNotVoucher = trip.Receipts.Where(receipt => receipt.ReceiptType.ReceiptTypeId == 3 || 
                    receipt.ReceiptType.ReceiptTypeId != 3 && receipt.ParentReceiptId == -1).ToList();

                    // Only stored receipts are changed. The posted trip serves purely as the
                    // source of ids and codes.
                    foreach (IReceipt receipt in travelEntry.ReceiptCollection)
                    {
                        // not vochers
                        if (receipt.ReceiptTypeId != 3)
                        {
                            // find correct hotel using FirstOrDefault
                            var oldReceipt = listOfHotelReceiptsNotVoucher.FirstOrDefault(p => p.Code.Equals(receipt.Code) && p.Id != receipt.Id.ToString());

                            // A match needs the same Code and a different id, so a stored receipt
                            // never becomes its own parent.
                            if (oldReceipt != null)
                            {
                                // The candidate's string id is converted invariantly and becomes
                                // the parent id of the stored receipt.
                                receipt.ParentReceiptId = Convert.ToInt32(oldReceipt.Id, CultureInfo.InvariantCulture);
                                // The code is replaced with a fresh GUID-based value, so a second
                                // run no longer finds this receipt by its old shared code.
                                receipt.Code = @"W-{" + System.Guid.NewGuid() + @"}";
                            }
                        }
                    }
                    // Saved even when no receipt matched, and without the HasErrors check that
                    // UpdateTrip performs.
                    TravelExpensesManager.SaveTravel(travelEntry);
                }
            }
        }

        /// <summary>
        /// Delegates the overlap test to MiscService and returns its string result unchanged.
        /// </summary>
        public string CheckOverlappingTrips(string token, string companyId, string employeeId, Trip trip)
        {
            if (employeeId == null)
            {
                throw new ArgumentNullException(nameof(employeeId));
            }
            if (trip == null)
            {
                throw new ArgumentNullException(nameof(trip));
            }

            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                MiscService miscService = new MiscService();
                // The trip's own id is passed along with its type and dates. A trip with a null Id
                // reaches the service as 0, because Convert.ToInt32 turns null into 0.
                return miscService.CheckOverlappingTrips(Convert.ToInt32(employeeId, CultureInfo.InvariantCulture), Convert.ToInt32(trip.Id, CultureInfo.InvariantCulture), trip.Type, trip.DepartureDate, trip.ArrivalDate);
            }
        }

        /// <summary>
        /// Only the company rights are checked, with no employee. WebGet returns "0" without
        /// calling this when departureDate is not dd.MM.yyyy.
        /// </summary>
        public string GetNextSynchronizedReceiptNumber(string token, string companyId, DateTime travelDepartureDate)
        {
            CheckRights(token, companyId);

            using (new RequestScope(token, companyId))
            {
                MiscService miscService = new MiscService();
                // The next value of the alphanumeric sequence is requested for the departure date
                // and returned as a string.
                return miscService.GetNextValueAlphanumericSequence(travelDepartureDate);
            }
        }

        /// <summary>
        /// GetTrip serves as both the rights check and the existence check. For an unknown trip a
        /// German message string is returned instead of an exception.
        /// </summary>
        public string SaveTravelDocument(string token, string companyId, string employeeId, string tripId, string fileName, string contents)
        {
            Trip trip = GetTrip(token, companyId, employeeId, tripId);
            if (trip == null)
            {
                return "Es konnte keine Reise mit der Id " + tripId + " für den/die Mitarbeiter/in " + employeeId + " gefunden werden";
            }

            // Only the name produced by FileNameCutter.ShortenFileName60 reaches SaveDocument.
            string repairedFileName = FileNameCutter.ShortenFileName60(fileName);
            using (new RequestScope(token, companyId))
            {
                // Stored with the company id, the numeric trip id and the trip number taken from
                // the loaded trip, and the manager's result string is returned as is.
                return TravelDocumentManager.SaveDocument(repairedFileName, companyId, int.Parse(tripId), trip.Number, contents);
            }
        }

        /// <summary>
        /// Returns a prefixed string that WebGet passes through without JSON encoding. It is
        /// "direct:" plus an HTML message page on failure, or "binary:" plus the MIME type and the
        /// content.
        /// </summary>
        public string LoadTravelDocument(string token, string companyId, string employeeId, string tripId, string fileName)
        {
            CheckRights(token, companyId, employeeId);


            // GetTravelNumberById returns null both when the travel does not exist and when the
            // caller is neither its employee nor its request's superior.
            string travelNumber = GetTravelNumberById(token, companyId, int.Parse(tripId), employeeId);

            if (travelNumber == null)
            {
                return "direct:<html><head><body style='font-family:Calibri'><h1 align='center'>Die angeforderte Reise ist nicht vorhanden oder Sie haben keine Berechtigung dafür</h1></body></head></html>";
            }

            // Read by company id, travel number and the file name exactly as given. A null result
            // means the file was not found or could not be read.
            string content = TravelDocumentManager.LoadDocumentFromDisk(companyId, travelNumber, fileName);
            if (content == null)
            {
                return "direct:<html><head><body style='font-family:Calibri'><h1 align='center'>Die angeforderte Datei existiert nicht oder konnte nicht gelesen werden</h1></body></head></html>";
            }
            // The MIME type is taken from the file extension. For example, "report.pdf" gives
            // "binary:application/pdf:" followed by the content string.
            return "binary:" + MimeMapping.GetMimeMapping(fileName) + ":" + content;

        }

        /// <summary>
        /// Interne Funktion zum löschen von nicht mehr benötigten Dokumenten.
        /// </summary>
        /// <param name="token">User Token</param>
        /// <param name="companyId">Titan Firmen Id </param>
        /// <param name="employeeId">Angemeldeter Benutzer aus Token, zum Prüfen der Berechtigung.</param>
        /// <param name="fileName">Dateiname des zu löchenden Dokuments.</param>
        public string DeleteTravelDocument(string token, string companyId, string employeeId, string tripId, string fileName)
        {
            // The trip is loaded first, both to check rights and to get trip.Number, which
            // DeleteDocument needs along with the ids.
            Trip trip = GetTrip(token, companyId, employeeId, tripId);
            if (trip == null)
            {
                return "Es konnte keine Reise mit der Id " + tripId + " für den/die Mitarbeiter/in " + employeeId + " gefunden werden";
            }

            // A null, empty or whitespace-only name returns a message before any scope opens, so
            // nothing is deleted.
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return "Es wurden kein Dokument gelöscht, da kein zu löschender Dokumentname übergeben wurden";
            }

            using (new RequestScope(token, companyId))
            {
                // The manager's result string is passed back unchanged to the caller.
                return TravelDocumentManager.DeleteDocument(fileName, companyId, int.Parse(tripId), trip.Number);
            }
        }

        /// <summary>
        /// Gives out the travel number only to the travel's own employee or to the superior named
        /// in its request, and returns null otherwise.
        /// </summary>
        private string GetTravelNumberById(string token, string companyId, int travelId, string employeeId)
        {

            // The caller's employee id is taken from the cached user, company and employee
            // dictionaries, keyed by the token, companyId and employeeId passed in.
            string id = UserDictionary[token].LegalCompanyDictionary[companyId].LegalEmployeeDictionary[employeeId].Id;

            using (new RequestScope(token, companyId))
            {
                // Loaded without an employee filter, so any travel with this id is found, and
                // access is decided by the two checks below.
                using (ITravel travel = TravelExpensesManager.LoadTravelById(null, travelId))
                {
                    if (travel == null)
                    {
                        return null;
                    }

                    // Ids are compared as strings, so the travel's numeric EmployeeId is turned
                    // into text first.
                    if (travel.EmployeeId.Value.ToString().Equals(id))
                    {
                        return travel.Number;
                    }
                    var requestInfo = TravelExpensesManager.GetTravelRequestInfoByTravelId(travelId);
                    // The request's SuperiorId grants access too. When no request exists for the
                    // travel, only the employee check above counts.
                    if (requestInfo != null && requestInfo.SuperiorId.Value.ToString().Equals(id))
                    {
                        return travel.Number;
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Finds the highest number used after "personnelNumber-" among the employee's trips and
        /// adds one. Example: personnel number "42" with trips "42-3", "42-7", "17-9" and "42-x"
        /// gives "42-8", and with no matching trip it gives "42-1".
        /// </summary>
        private string FindNextTripNumber(string token, string companyId, string employeeId, string personnelNumber)
        {
            // Reuses GetTripList, which checks rights, opens its own scope and loads every trip of
            // the employee just to read their numbers.
            IList<TripBase> trips = GetTripList(token, companyId, employeeId);

            int highestNumber = 0;
            foreach (TripBase trip in trips)
            {
                // Only the first two parts count, so "42-5-A" contributes 5. A number without '-'
                // is ignored.
                string[] numbers = trip.Number.Split('-');
                int parsedNumber;

                if (numbers.Count() > 1 && numbers[0] == personnelNumber && Int32.TryParse(numbers[1], out parsedNumber))
                {
                    highestNumber = Math.Max(highestNumber, parsedNumber);
                }
            }
            // Incremented once after the scan, so the result is always at least 1.
            highestNumber++;

            return personnelNumber + "-" + highestNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the editable trip fields onto a new or loaded travel. SaveNewTrip and UpdateTrip
        /// both call it, so any field added here applies to both paths.
        /// </summary>
        private static void PopulateTravelData(ITravel travel, Trip trip)
        {
            travel.DepartureLocation = trip.Departure;

            // Convert the List<string> into a ';'-separated string
            StringBuilder waypointsString = new StringBuilder();
            // The flag puts ';' only between waypoints. ["A","B","C"] becomes "A;B;C", and an
            // empty list gives an empty string.
            bool first = true;
            foreach (string waypoint in trip.Waypoints)
            {
                if (!first)
                {
                    waypointsString.Append(';');
                }
                waypointsString.Append(waypoint);
                first = false;
            }
            travel.CarId = trip.CarId;
            travel.VehicleType = trip.VehicleType;

            travel.CrossingLocation = waypointsString.ToString();
            travel.TargetLocation = trip.Destination;

            // BeginDate is the local calendar date of the departure, while DepartureDate keeps the
            // local time of day.
            travel.BeginDate = trip.DepartureDate.ToLocalTime().Date;
            travel.DepartureDate = trip.DepartureDate.ToLocalTime();
            travel.ArrivalDate = trip.ArrivalDate.ToLocalTime();
            travel.Purpose = trip.Reason;
            // The single-letter trip type is mapped to TravelKeyType, and unknown letters map to
            // Non.
            travel.Type = GetTravelKeyType(trip.Type);
            travel.ExpenseGroupId = trip.ExpenseGroupId;
            travel.OfficeKM = trip.OfficeKM;
            travel.IsPartOfMultiTravel = trip.IsPartOfMultiTravel;
            travel.TachoStart = trip.TachoStart;
            travel.SelfEmployed = trip.SelfEmployed;
            // TaxDuty comes from the travel's employee, not from the trip. When the employee has
            // no TaxDuty it falls back to 1.
            travel.TaxDuty = travel.Employee.TaxDuty == null ? (short)1 : travel.Employee.TaxDuty.Value;
            travel.LimitBefore14 = trip.LimitBefore14;
            travel.LicenseNumber = trip.LicenseNumber;
            travel.Official = trip.Official;
            // IsCalculated is reset to 0 on every create and every update.
            travel.IsCalculated = 0;
            travel.AdditionalCharge = trip.AdditionalCharge;
            travel.TravelRequest = trip.TravelRequest;
        }

        /// <summary>
        /// "I", "A" and "B" map to their enum members. Any other value, including null, maps to
        /// TravelKeyType.Non, so null is never returned despite the nullable return type.
        /// </summary>
        private static TravelKeyType? GetTravelKeyType(string type)
        {
            switch (type)
            {
                case "I":
                    return TravelKeyType.In;

                case "A":
                    return TravelKeyType.Abroad;

                case "B":
                    return TravelKeyType.Business;

                default:
                    return TravelKeyType.Non;
            }
        }

        /// <summary>
        /// Used only for new trips: each posted day is appended as a new entity with the posted
        /// Position. Updates go through UpdateDailyCalculationsData instead.
        /// </summary>
        private static void PopulateDailyCalculationsData(String employeeId, Trip trip, ITravel travel)
        {
            foreach (var dayValue in trip.DailyCalculations)
            {
                ITravelDailyCalculation newDayValue = travel.DailyCalculationCollection.AddNew();
                newDayValue.Position = dayValue.Position;

                PopulateDailyCalculationsData(employeeId, dayValue, newDayValue);
            }
        }

        /// <summary>
        /// Copies one day's values onto an entity, for both new and existing days. The employee id
        /// string is parsed again for every day.
        /// </summary>
        private static void PopulateDailyCalculationsData(String employeeId, DailyCalculation sourceDayValue, ITravelDailyCalculation destinationDayValue)
        {
            // A non-numeric employee id throws FormatException here, part-way through populating
            // the travel.
            destinationDayValue.EmployeeId = Int32.Parse(employeeId, CultureInfo.InvariantCulture);

            destinationDayValue.Reveal = sourceDayValue.Reveal;
            destinationDayValue.MinibarName = sourceDayValue.MinibarName;
            destinationDayValue.MinibarAmount = sourceDayValue.MinibarAmount;

            // Ids have to be greater than one
            // The first country in the list is the empty entry. If a reference country was modified with the frontend then
            // a) the entry has a valid id
            // b) a HE sets it to null when saving
            // c) RK sets it to the empty country entry which has id 0
            // see also RKR-1925
            destinationDayValue.CountryBreakfastId = ((sourceDayValue.CountryBreakfastId > 1) ? sourceDayValue.CountryBreakfastId : null);
            // Same rule as breakfast: 0, 1 and null become null, while an id of 2 or more is kept,
            // so 5 stays 5.
            destinationDayValue.CountryLunchId = ((sourceDayValue.CountryLunchId > 1) ? sourceDayValue.CountryLunchId : null);
            destinationDayValue.CountryDinnerId = ((sourceDayValue.CountryDinnerId > 1) ? sourceDayValue.CountryDinnerId : null);

            destinationDayValue.Breakfast = sourceDayValue.Breakfast;
            destinationDayValue.Lunch = sourceDayValue.Lunch;
            destinationDayValue.Dinner = sourceDayValue.Dinner;
            destinationDayValue.NoFood = sourceDayValue.NoFood;
            destinationDayValue.NoAccomodation = sourceDayValue.NoAccommodation;
            destinationDayValue.FlatReduction = sourceDayValue.FlatReduction;
            destinationDayValue.Brummi = sourceDayValue.Brummi;
            destinationDayValue.IndividualCalculation = sourceDayValue.IndividualCalculation;
            // FoodCountryId and CountryId are copied as posted, without the greater-than-one
            // filter applied to the meal countries.
            destinationDayValue.FoodCountryId = sourceDayValue.FoodCountryId;
            destinationDayValue.CountryId = sourceDayValue.CountryId;
        }

        /// <summary>
        /// Copies one posted receipt onto a new or existing entity. All three dates are converted
        /// to local time and cut to midnight, ids are parsed invariantly, and the yes/no answer
        /// sets or clears one bit.
        /// </summary>
        private static void PopulateReceiptsData(Receipt sourceReceiptValue, IReceipt destinationReceiptValue)
        {
            destinationReceiptValue.Number = sourceReceiptValue.Number;
            // AccountDate is filled from the receipt's ReceiptDate, ReceiptDate from TripDate, and
            // EndDate from TripEndDate. Converting before truncating can move the day: 22:30 UTC
            // becomes 00:30 of the next day in a zone two hours ahead, so the next day is stored.
            destinationReceiptValue.AccountDate = sourceReceiptValue.ReceiptDate.ToLocalTime();
            destinationReceiptValue.AccountDate = new DateTime(destinationReceiptValue.AccountDate.Value.Year, destinationReceiptValue.AccountDate.Value.Month, destinationReceiptValue.AccountDate.Value.Day, 0, 0, 0);
            destinationReceiptValue.ReceiptDate = sourceReceiptValue.TripDate.ToLocalTime();
            destinationReceiptValue.ReceiptDate = new DateTime(destinationReceiptValue.ReceiptDate.Value.Year, destinationReceiptValue.ReceiptDate.Value.Month, destinationReceiptValue.ReceiptDate.Value.Day, 0, 0, 0);
            destinationReceiptValue.EndDate = sourceReceiptValue.TripEndDate.ToLocalTime();
            destinationReceiptValue.EndDate = new DateTime(destinationReceiptValue.EndDate.Value.Year, destinationReceiptValue.EndDate.Value.Month, destinationReceiptValue.EndDate.Value.Day, 0, 0, 0);
            // The receipt type id string is parsed invariantly. A missing or non-numeric id throws
            // here.
            destinationReceiptValue.ReceiptTypeId = Int32.Parse(sourceReceiptValue.ReceiptType.Id, CultureInfo.InvariantCulture);
            destinationReceiptValue.Gross = sourceReceiptValue.Gross;
            destinationReceiptValue.TaxRate = sourceReceiptValue.TaxRate;
            destinationReceiptValue.Net = sourceReceiptValue.Net;
            destinationReceiptValue.Deduction = sourceReceiptValue.Deduction;
            destinationReceiptValue.Remark = sourceReceiptValue.Remarks;
            destinationReceiptValue.Liter = sourceReceiptValue.Liters;
            destinationReceiptValue.Bahncard = Convert.ToInt32(sourceReceiptValue.Bahncard);
            destinationReceiptValue.ReasonForDinner_Persons = sourceReceiptValue.InvitedPersons;
            destinationReceiptValue.ReasonForDinner_Reason = sourceReceiptValue.Occasion;
            destinationReceiptValue.ReasonForDinner_Location = sourceReceiptValue.Location;
            // The payment method id comes from the posted PaymentType and is parsed the same way
            // as the receipt type id.
            destinationReceiptValue.PaymentMethodId = Int32.Parse(sourceReceiptValue.PaymentType.Id, CultureInfo.InvariantCulture);
            destinationReceiptValue.ParentReceiptId = sourceReceiptValue.ParentReceiptId;
            destinationReceiptValue.Code = sourceReceiptValue.Code;
            destinationReceiptValue.CountryId = sourceReceiptValue.CountryId;
            destinationReceiptValue.CurrencyId = sourceReceiptValue.CurrencyId;
            // GesPausch and GesPauschSet are set to 0 on every create and every update.
            destinationReceiptValue.GesPausch = 0;
            destinationReceiptValue.GesPauschSet = 0;
            destinationReceiptValue.ExchangeRate = sourceReceiptValue.ExchangeRate;
            // Only YesNoAnswer.Yes counts as true. Any other answer clears the bit below.
            bool yesNoAnswerAsBool = (sourceReceiptValue.YesNoAnswer == YesNoAnswer.Yes);

            // Bit 0 (LSB) for X km better value
            if (sourceReceiptValue.ReceiptType.YesNoQuestionType == YesNoQuestionType.MoreThan50KM)
            {
                // Only bit 0 changes, and the other bits of BitList keep their stored values.
                // Example: 0x6 with Yes becomes 0x7, and with No it stays 0x6.
                if (yesNoAnswerAsBool)
                {
                    destinationReceiptValue.BitList |= 0x00000001;
                }
                else
                {
                    destinationReceiptValue.BitList &= ~0x00000001;
                }
            }

            // Bit 2 for yearly train journey
            else if (sourceReceiptValue.ReceiptType.YesNoQuestionType == YesNoQuestionType.WithLegalSpecifications)
            {
                // Only bit 2 changes. Example: 0x5 with No becomes 0x1, and 0x1 with Yes becomes
                // 0x5. Question types other than these two leave BitList untouched.
                if (yesNoAnswerAsBool)
                {
                    destinationReceiptValue.BitList |= 0x00000004;
                }
                else
                {
                    destinationReceiptValue.BitList &= ~0x00000004;
                }
            }
        }

        /// <summary>
        /// Resizes the stored day list to the trip's calendar-day span, then copies posted days
        /// onto stored days with the same Position.
        /// </summary>
        private static void UpdateDailyCalculationsData(string employeeId, Trip trip, ITravel travel)
        {
            // Prepare for the differences in the EntityCollections. The count of the DailyCalculations MUST be equal.
            // To synchronise them , the old items without a corresponding new one have to be removed
            // and for the new items without a old one have to be added
            int newDaysCount = (trip.ArrivalDate.Date - trip.DepartureDate.Date).Days + 1;
            // Example: departure on day 3 at 18:00 and arrival on day 5 at 08:00 give 5 - 3 + 1 =
            // 3 days, because times of day are ignored.
            int oldDaysCount = travel.DailyCalculationCollection.Count;

            if (newDaysCount > oldDaysCount)
            {
                // New days get Positions oldDaysCount + 1 to newDaysCount, continuing the
                // numbering. Going from 2 to 4 days adds Positions 3 and 4.
                for (int index = oldDaysCount; index < newDaysCount; ++index)
                {
                    ITravelDailyCalculation newDaysData = travel.DailyCalculationCollection.AddNew();
                    newDaysData.Position = index + 1;
                }
            }
            else if (newDaysCount < oldDaysCount)
            {
                // Removal runs from the end, so each RemoveAt index is still valid. Going from 5
                // to 3 days removes indices 4 and then 3.
                for (int index = oldDaysCount - 1; index >= newDaysCount; --index)
                {
                    travel.DailyCalculationCollection.RemoveAt(index);
                }
            }

            // Now the EntityCollections should be at the same lenght and are sorted by Position ascending
            var newAndOldData = travel.DailyCalculationCollection.Cast<ITravelDailyCalculation>().Join(
                trip.DailyCalculations,
                oldDaysData => oldDaysData.Position,
                newDaysData => newDaysData.Position,
                (oldDaysData, newDaysData) => new { oldDaysData, newDaysData }
            );
            // The join is an inner join on Position. A stored day without a posted counterpart
            // keeps its old values, and duplicate Positions produce several pairs, so the last one
            // written wins.
            foreach (var element in newAndOldData)
            {
                PopulateDailyCalculationsData(employeeId, element.newDaysData, element.oldDaysData);
            }
        }

        /// <summary>
        /// Works in three steps: remove stored receipts whose id is not among the posted ones, then
        /// add posted receipts without an id, then update posted receipts that have an id.
        /// </summary>
        private static void UpdateReceiptsData(string userId, Trip trip, ITravel travel)
        {
            // Deallokate every IReceipt TravelObject which is not part of the transfered List<Receipt>
            // e.g. has no counterpart with the same id
            var receiptsToRemove = new List<IReceipt>();

            // SingleOrDefault throws InvalidOperationException when two posted receipts carry the
            // same id. Int32.Parse throws on a non-numeric id.
            foreach (IReceipt travelReceipt in travel.ReceiptCollection)
            {
                if (trip.Receipts.SingleOrDefault(r => !String.IsNullOrEmpty(r.Id) && Int32.Parse(r.Id, CultureInfo.InvariantCulture) == travelReceipt.Id) == null)
                {
                    receiptsToRemove.Add(travelReceipt);
                }
            }

            // Receipts to delete are collected first and removed in this second loop, so the
            // collection is not changed while it is being enumerated.
            foreach (IReceipt rc in receiptsToRemove)
            {
                //Delete DataKontrollbeleg
                TravelExpensesManager.RemoveReceiptReferences(rc);
                // References are removed through the manager before the receipt leaves the
                // collection.
                travel.ReceiptCollection.Remove(rc);
            }

            // Add new IReceipt travelObject if the corresponding POCO Receipt has no valid Id >= 0
            // or update if it has one
            foreach (Receipt receipt in trip.Receipts)
            {
                IReceipt travelReceipt = null;
                // An empty, null or "0" id marks a new receipt. It is appended with Id 0 and gets
                // CreatedBy but no ModifiedBy.
                if (String.IsNullOrEmpty(receipt.Id) || String.Equals(receipt.Id, "0"))
                {
                    travelReceipt = travel.ReceiptCollection.AddNew();
                    travelReceipt.Id = 0;
                    travelReceipt.CreatedBy = userId;
                }
                else
                {
                    // Stored receipts are searched linearly for the parsed id. Receipts added
                    // earlier in this loop have Id 0, so they never match a non-zero id.
                    foreach (IReceipt rc in travel.ReceiptCollection)
                    {
                        if (rc.Id == Int32.Parse(receipt.Id, CultureInfo.InvariantCulture))
                        {
                            travelReceipt = rc;
                            travelReceipt.ModifiedBy = userId;
                            break;
                        }
                    }
                }

                // The same copy routine as for new trips fills both added and matched receipts.
                PopulateReceiptsData(receipt, travelReceipt);
            }
        }

        public override decimal Version
        {
            get
            {
                // The /healthcheck route in WebGet reports this value as PingResult.Version.
                return 6.0m;
            }
        }
        
        #region ConnectionManager methods

        /// <summary>
        /// Runs a query for the employee on RK_MITARBEITER under its own RequestScope, using the
        /// "Company" provider. It returns true as soon as the reader yields one row, whatever
        /// lReisender holds, and false when there is no row.
        /// </summary>
        private bool IsOurUsesEmployeOneof3In3ReisendeVersion(int employee, string token, string company)
        {
            using (new RequestScope(token, company))
            {
                // The employee id is formatted straight into the SQL text, and the command is
                // taken from the provider registered as "Company".
                IDbCommand command = SessionInstance.Instance.Context.GetProviderInstance("Company").NewCommand(
                    string.Format("SELECT lReisender from RK_MITARBEITER where lID_Mitarbeiter = {0}", employee));
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Wenn der Mitarbeiter noch einen RK-Mandant hat, wird "true" zurückgegeben,
                        // da eine Filterung nach alle im Only-Mode auch nicht greift. Caused by C5612.
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true when the "Global" provider's licence table has at least one row for the
        /// application key in the query with lGesamt above zero. It relies on the RequestScope
        /// opened by its caller, GetCompanyList.
        /// </summary>
        private bool Is3ReisendeVersion()
        {
            IDbCommand command = SessionInstance.Instance.Context.GetProviderInstance("Global").NewCommand(
                "SELECT lGesamt  from LEXGLOBAL.LXG_LIZENZ WHERE szApplication='RKR' and lGesamt > 0");
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The first row is enough. The loop never reaches a second iteration.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a list of companies for Travelmanager
        /// </summary>
        /// <returns></returns>
        public override IList<CompanyBase> GetCompanyList(string token)
        {
            // Starts from the user's active companies that have a database name, then empties the
            // list if any of three user rights is 0 or the product is not installed. When
            // Is3ReisendeVersion holds, it also empties the list if the first employee has no
            // RK_MITARBEITER row in the first listed company.
            List<CompanyBase> result = new List<CompanyBase>();

            // The user id is read from the cached user for this token and parsed invariantly for
            // the rights lookups.
            var userId = Convert.ToInt32(UserDictionary[token].Id, CultureInfo.InvariantCulture);

            foreach (var companyInfo in UserDictionary[token].GenerateLegalCompanyDictionary(CompanyShortInfoFilter.COMPANY_DB_NAME_NEEDED | CompanyShortInfoFilter.COMPANY_ACTIVE).Values)
            {
                result.Add(companyInfo.Company);
            }

            var isAllowed = false;

            // The scope has no company, because the rights, installation and licence checks below
            // are not tied to one company.
            using (new RequestScope(token, null))
            {
                var right1 = TravelExpensesManager.GetUserRight(userId, (int)Lannetra.Titan.Rights.Rki);
                var right2 = TravelExpensesManager.GetUserRight(userId, (int)Lannetra.Titan.Rights.TE);
                var productRight = TravelExpensesManager.GetUserRight(userId, (int)Lannetra.Titan.Rights.RKR);

                // is ReisekostenRechner installed (rklicenced entry)
                var isInstalled = IsProductInstalled("rklicenced");

                // The licence result is stored here but acted on only after the scope closes, in
                // the block that checks the first employee.
                isAllowed = Is3ReisendeVersion();

                // A result of 0 for any of the three rights, or a missing "rklicenced"
                // installation, empties the list and returns from inside the scope.
                if (productRight == 0 || right1 == 0 || right2 == 0 || !isInstalled)
                {
                    result.Clear();
                    return result;
                }
            }

            if (isAllowed)
            {
                // Takes the first employee of the first legal company, in dictionary order, as the
                // employee to check.
                int firstFoundEmployee = int.Parse(UserDictionary[token].LegalCompanyDictionary.Values.First().LegalEmployeeDictionary.Values.First().Id);
                // The employee is checked against result[0].Id, the first company in the list
                // built above, under a new RequestScope.
                if (!IsOurUsesEmployeOneof3In3ReisendeVersion(firstFoundEmployee, token, result[0].Id))
                {
                    result.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a list of companies for Travelmanager
        /// </summary>
        /// <returns></returns>
        public IList<CompanyBase> GetCompanyListForApp(string token)
        {
            // Returns the same active companies with a database name as GetCompanyList, but
            // without its rights, installation or licence checks.
            List<CompanyBase> result = new List<CompanyBase>();

            foreach (var companyInfo in UserDictionary[token].GenerateLegalCompanyDictionary(CompanyShortInfoFilter.COMPANY_DB_NAME_NEEDED | CompanyShortInfoFilter.COMPANY_ACTIVE).Values)
            {
                result.Add(companyInfo.Company);
            }
            return result;
        }

        /// <summary>
        /// Gets a dictionary of employees for Travelmanager
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, EmployeeBase> GetLegalEmployeeDictionary(string token, string companyId)
        {
            // Builds the employees visible to the calling user, keyed by invariant id string, from
            // LoadEmployeeInfos called with the user's own id.
            Dictionary<string, EmployeeBase> employeeBaseDictionary = new Dictionary<string, EmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                UserInfo userInfo = UserDictionary[token];

                foreach (IEmployeeInfo employeeInfo in TravelExpensesManager.LoadEmployeeInfos(Int32.Parse(userInfo.Id, CultureInfo.InvariantCulture)))
                {
                    string id = employeeInfo.Id.ToString(CultureInfo.InvariantCulture);
                    EmployeeBase employeeBase = new EmployeeBase(id)
                    {
                        PersonnelNumber = employeeInfo.Number,
                        FirstName = employeeInfo.FirstName,
                        LastName = employeeInfo.LastName
                    };

                    // Dictionary.Add throws ArgumentException if LoadEmployeeInfos returns the
                    // same id twice.
                    employeeBaseDictionary.Add(id, employeeBase);
                }
            }

            return employeeBaseDictionary;
        }


        /// <summary>
        /// Gets a list of databaseColumns sizes
        /// </summary>
        /// <returns></returns>
        public IList<TravelExpensesDatabaseColumnSize> GetDatabaseColumnSizes(string token, string companyId)
        {
            // Rights are checked for the company only. A new DatabaseInfoService lists the column
            // sizes, and each one is wrapped for the client.
            CheckRights(token, companyId);
            IList<TravelExpensesDatabaseColumnSize> datenbankFeldGrossen = new List<TravelExpensesDatabaseColumnSize>();

            using (new RequestScope(token, companyId))
            {
                DatabaseInfoService databaseInfoService = new DatabaseInfoService();

                foreach (IDatabaseColumnSize databaseInfo in databaseInfoService.GetDatabaseColumnSizes())
                {
                    datenbankFeldGrossen.Add(new TravelExpensesDatabaseColumnSize(databaseInfo));
                }
            }

            return datenbankFeldGrossen;
        }

        /// <summary>
        /// Gibt die Travel-Id und IRequestId zu einem Mitarbeiter sowie die Personalnummer des AntragsStellers zurück, falls dieser nicht der Gesuchte ist.
        /// </summary>
        /// <param name="token">Authentifizierungstoken</param>
        /// <param name="companyId">Id der Firma</param>
        /// <param name="employeeId">Mitarbeiter Id</param>
        /// <returns>TravelId, Antrags Id sowie die Personalnummer des AntragsStellers</returns>
        public IList<TravelExpensesRequest> GetTravelExpensesRequestsByEmployee(string token, string companyId, string employeeId)
        {
            // Uses the same GetTravelRequestsByEmployee call, with false, that GetTripList uses.
            // Here each request becomes one entry, with its RequestId formatted in CurrentCulture.
            CheckRights(token, companyId, employeeId);

            IList<TravelExpensesRequest> requestList = new List<TravelExpensesRequest>();
            using (new RequestScope(token, companyId))
            {
                Int32 employeeInt = Convert.ToInt32(employeeId, CultureInfo.InvariantCulture);
                foreach (ITravelRequestInfo requestInfo in TravelExpensesManager.GetTravelRequestsByEmployee(employeeInt, false))
                {
                    string requestInfoId = requestInfo.RequestId.ToString(CultureInfo.CurrentCulture);
                    requestList.Add(new TravelExpensesRequest(requestInfoId, requestInfo));
                }
            }

            return requestList;
        }

        /// <summary>
        /// Gets a dictionary of all employees of a company
        /// </summary>
        /// <returns></returns>
        public override IDictionary<string, EmployeeBase> GetAllEmployeeDictionary(string token, string companyId)
        {
            // Same shape as GetLegalEmployeeDictionary, but LoadEmployeeInfos is called with 0
            // instead of the user's id.
            Dictionary<string, EmployeeBase> employeeBaseDictionary = new Dictionary<string, EmployeeBase>();

            using (new RequestScope(token, companyId))
            {
                foreach (IEmployeeInfo employeeInfo in TravelExpensesManager.LoadEmployeeInfos(0))
                {
                    string id = employeeInfo.Id.ToString(CultureInfo.InvariantCulture);
                    EmployeeBase employeeBase = new EmployeeBase(id)
                    {
                        PersonnelNumber = employeeInfo.Number,
                        FirstName = employeeInfo.FirstName,
                        LastName = employeeInfo.LastName
                    };
                    // As in the legal dictionary, a repeated employee id makes Add throw
                    // ArgumentException.
                    employeeBaseDictionary.Add(id, employeeBase);
                }
            }

            return employeeBaseDictionary;
        }

        /// <summary>
        /// Gets a list of employees
        /// </summary>
        /// <param name="token">The authentification token</param>
        /// <param name="companyId">The id of the company for which to fetch the employees</param>
        /// <returns>List of employees</returns>
        public IList<TravelEmployeeBase> GetEmployeeList(string token, string companyId)
        {
            // Reads only the cached legal employee dictionary for the token and company. No
            // manager call and no RequestScope are involved.
            List<TravelEmployeeBase> employeeList = new List<TravelEmployeeBase>();

            foreach (var employeeInfo in UserDictionary[token].LegalCompanyDictionary[companyId].LegalEmployeeDictionary.Values)
            {
                employeeList.Add(new TravelEmployeeBase(employeeInfo.Id, employeeInfo));
            }

            return employeeList;
        }

        /// <summary>
        /// Gets a specific employee
        /// </summary>
        /// <param name="token">The authentification token</param>
        /// <param name="companyId">The id of the company for which to fetch the employees</param>
        /// <param name="employeeId">The id of the employee</param>
        /// <returns>A travel employee</returns>
        public TravelEmployeeBase GetEmployee(string token, string companyId, string employeeId)
        {
            // Loads one employee entity by its numeric id and returns null when none exists. The
            // entity is disposed after TravelEmployeeBase has been built from it.
            CheckRights(token, companyId, employeeId);

            using (new RequestScope(token, companyId))
            {
                Int32 employeeInt = Convert.ToInt32(employeeId, CultureInfo.InvariantCulture);
                using (IEmployee employeeEntry = TravelExpensesManager.LoadEmployeeById(employeeInt))
                {
                    if (employeeEntry == null)
                    {
                        return null;
                    }
                    return new TravelEmployeeBase(employeeId, employeeEntry, true);
                }
            }
        }

        /// <summary>
        /// Generic handlers get the URL first. After that the templates are tried top to bottom,
        /// and only the first branch whose template matches runs. HttpException is reported and
        /// rethrown, TimeoutException is rethrown untouched, and any other exception is reported
        /// and replaced by HTTP 500.
        /// </summary>
        public override string WebGet(string url)
        {
            try
            {
                // Generate generic responses for all, where no custom data is needed
                string content;
                // When a registered handler can answer the URL, its content is returned at once
                // and none of the templates below are tried.
                if (HandlerList.Parse(url, out content))
                {
                    return content;
                }

                Dictionary<string, string> parameters;

                if (WebGetMatch(url, "/{token}/companies", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetCompanyList(parameters["token"]));
                }
                else if (WebGetMatch(url, "/healthcheck", out parameters))
                {
                    // The health check needs no token and returns the Version property with the
                    // current local time.
                    content = SecureHttpImpl.SerializeToJson(new PingResult() { Version = this.Version, Date = DateTime.Now });
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetEmployeeList(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetEmployee(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTripList(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips/{tripId}", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTrip(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["tripId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips/{beginn}/{ende}", out parameters))
                {
                    DateTime beginn;
                    DateTime ende;

                    // This route expects dates as yyyy-MM-dd, while the query-string routes below
                    // use dd.MM.yyyy. If either date fails to parse, content stays unset and the
                    // URL falls through to base.WebGet.
                    if (DateTime.TryParseExact(parameters["beginn"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out beginn) &&
                        DateTime.TryParseExact(parameters["ende"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out ende))
                    {
                        content = SecureHttpImpl.SerializeToJson(GetTrips(parameters["token"], parameters["companyId"], parameters["employeeId"], beginn, ende));
                    }
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trip/new?personnelNumber={personnelNumber}&trip={trip}", out parameters))
                {
                    // The trip arrives as JSON inside the query parameter and is deserialised into
                    // Trip with DataContractJsonSerializer before SaveNewTrip runs.
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(Trip));
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(parameters["trip"])))
                    {
                        Trip trip = (Trip)dataContractJsonSerializer.ReadObject(stream);
                        content = SecureHttpImpl.SerializeToJson(SaveNewTrip(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["personnelNumber"], trip));
                    }
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trip/save?trip={trip}", out parameters))
                {
                    // Same JSON deserialisation as for a new trip, but the result goes to
                    // UpdateTrip.
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(Trip));
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(parameters["trip"])))
                    {
                        Trip trip = (Trip)dataContractJsonSerializer.ReadObject(stream);
                        content = SecureHttpImpl.SerializeToJson(UpdateTrip(parameters["token"], parameters["companyId"], parameters["employeeId"], trip));
                    }
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/receiptTypes/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetReceiptTypeList(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/paymentTypes/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetPaymentTypeList(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trip/updateHotelReceipts?trip={trip}", out parameters))
                {
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(Trip));
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(parameters["trip"])))
                    {
                        Trip trip = (Trip)dataContractJsonSerializer.ReadObject(stream);
                        UpdateHotelReceiptsWithNewIds(parameters["token"], parameters["companyId"], parameters["employeeId"], trip);
                        // After the hotel receipts have been re-linked, the client receives the
                        // JSON string "ok".
                        content = SecureHttpImpl.SerializeToJson("ok");
                    }
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/travelExpensesOptions/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTravelExpensesOptions(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/validTaxRates/", out parameters))
                {
                    // This route returns every tax-rate set. The departureDate variant below
                    // returns only the one valid on that date.
                    content = SecureHttpImpl.SerializeToJson(GetTaxRates(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/validTaxRates?departureDate={departureDate}", out parameters))
                {
                    // Stays null when departureDate is not dd.MM.yyyy, and that null is what gets
                    // serialised.
                    var result = default(TravelExpensesTaxRates);

                    DateTime travelDepartureDate;
                    if (DateTime.TryParseExact(parameters["departureDate"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out travelDepartureDate))
                    {
                        result = GetValidTaxRates(parameters["token"], parameters["companyId"], travelDepartureDate);
                    }

                    content = SecureHttpImpl.SerializeToJson(result);
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/bookingStatusList/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTravelExpensesBookingStatusList(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trip/checkOverlappingTrips?trip={trip}", out parameters))
                {
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(Trip));
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(parameters["trip"])))
                    {
                        Trip trip = (Trip)dataContractJsonSerializer.ReadObject(stream);
                        content = SecureHttpImpl.SerializeToJson(CheckOverlappingTrips(parameters["token"], parameters["companyId"], parameters["employeeId"], trip));
                    }
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/cars/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTravelExpensesCars(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/travelExpensesAppOptions/", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTravelExpensesAppOptions(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/nextSynchronizedReceiptNumber?departureDate={departureDate}", out parameters))
                {
                    // "0" is returned when departureDate does not parse, and in that case no
                    // sequence value is consumed.
                    string receiptNumber = "0";

                    DateTime travelDepartureDate;
                    if (DateTime.TryParseExact(parameters["departureDate"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out travelDepartureDate))
                    {
                        receiptNumber = GetNextSynchronizedReceiptNumber(parameters["token"], parameters["companyId"], travelDepartureDate);
                    }
                    content = SecureHttpImpl.SerializeToJson(receiptNumber);
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/foreignCountries?departureDate={departureDate}&expenseGroupId={expenseGroupId}&isCity={isCity}", out parameters))
                {
                    // Stays null unless all three parameters parse. bool.TryParse accepts only
                    // "true" or "false", in any letter case.
                    IList<TravelExpensesForeignCountry> foreignCountries = null;

                    DateTime travelDepartureDate;

                    int expenseGroupId;
                    bool isCity;

                    if (DateTime.TryParseExact(parameters["departureDate"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out travelDepartureDate)
                        && int.TryParse(parameters["expenseGroupId"], out expenseGroupId)
                        && bool.TryParse(parameters["isCity"], out isCity))
                    {
                        foreignCountries = GetForeignCountries(parameters["token"], parameters["companyId"], travelDepartureDate, expenseGroupId, isCity);
                    }

                    content = SecureHttpImpl.SerializeToJson(foreignCountries);
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/foreignCurrencies?receiptDate={receiptDate}", out parameters))
                {
                    // Stays null when receiptDate is not in dd.MM.yyyy format.
                    IList<TravelExpensesForeignCurrency> foreignCurrencies = null;

                    DateTime receiptDate;

                    if (DateTime.TryParseExact(parameters["receiptDate"], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out receiptDate))
                    {
                        foreignCurrencies = GetForeignCurrencies(parameters["token"], parameters["companyId"], receiptDate);
                    }

                    content = SecureHttpImpl.SerializeToJson(foreignCurrencies);
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/updateCurrencyExchangeRate?currencyFromId={currencyFromId}&currencyToId={currencyToId}&newExchangeRate={newExchangeRate}", out parameters))
                {
                    TravelExpensesCurrencyExchangeRate result = null;

                    int currencyFromId;

                    int currencyToId;

                    double newExchangeRate;

                    // The rate is parsed with InvariantCulture and NumberStyles.Any, so "1.25"
                    // means 1.25, while the two ids use int.TryParse with the current culture.
                    if (int.TryParse(parameters["currencyFromId"], out currencyFromId)
                        && int.TryParse(parameters["currencyToId"], out currencyToId)
                        && double.TryParse(parameters["newExchangeRate"], NumberStyles.Any, CultureInfo.InvariantCulture, out newExchangeRate))
                    {
                        result = UpdateCurrencyExchangeRate(parameters["token"], parameters["companyId"], currencyFromId, currencyToId, newExchangeRate);
                    }
                    content = SecureHttpImpl.SerializeToJson(result);
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/travelExpensesRequestsByEmployee", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetTravelExpensesRequestsByEmployee(parameters["token"], parameters["companyId"], parameters["employeeId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/textControlsLength", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(GetDatabaseColumnSizes(parameters["token"], parameters["companyId"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips/{tripId}/documents/{fileName}?contents={content}", out parameters))
                {
                    // The document content travels inside the contents query parameter, and the
                    // message or result string of SaveTravelDocument is returned as JSON.
                    content = SecureHttpImpl.SerializeToJson(SaveTravelDocument(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["tripId"], parameters["fileName"], parameters["content"]));
                }
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips/{tripId}/documents?delete={fileName}", out parameters))
                {
                    content = SecureHttpImpl.SerializeToJson(DeleteTravelDocument(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["tripId"], parameters["fileName"]));
                }
                // über den WebGet Controller geht ja gar kein MemoryStream, sondern nur der String des Speicherortes.
                else if (WebGetMatch(url, "/{token}/companies/{companyId}/employees/{employeeId}/trips/{tripId}/documents/{fileName}", out parameters))
                {
                    // The prefixed string from LoadTravelDocument is returned directly, without
                    // JSON serialisation and without the base fallback.
                    return LoadTravelDocument(parameters["token"], parameters["companyId"], parameters["employeeId"], parameters["tripId"], parameters["fileName"]);
                }

                // Any branch that left content null or empty, for example because a parse failed,
                // ends up at base.WebGet below.
                if (!String.IsNullOrEmpty(content))
                {
                    return content;
                }

                return base.WebGet(url);
            }
            catch (HttpException httpException)
            {
                // The error is reported against the request URL and then rethrown with its
                // original status.
                ErrorReport.HandleServerClientError<ConnectionManager>(httpException, url);
                throw;
            }
            catch (TimeoutException)
            {
                // Timeouts are rethrown as they are, without a report and without being turned
                // into HTTP 500.
                throw;
            }
            catch (Exception exception)
            {
                // Every other exception is reported with the URL, then replaced by an
                // HttpException with status 500 and the message "reisekosten".
                ErrorReport.HandleServerClientError<ConnectionManager>(exception, url);
                throw new HttpException(500, "reisekosten");
            }
        }

        #endregion
    }
}
