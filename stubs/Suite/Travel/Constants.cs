// Stand-in for the travel-expense module's constants (enums of Lannetra.TravelExpenses.Constants, the suite's right ids) and its otherwise empty namespaces.
namespace Lannetra.TravelExpenses.Constants
{
    /// <summary>Kind of trip (RK_REISE.TYPE).</summary>
    public enum TravelKeyType { Domestic = 0, In = 1, Abroad = 2, Business = 3, Non = 4 }

    public enum FoodCalculationType { None = 0, FlatRate = 1, Receipts = 2 }

    public enum AccommodationCalcType { None = 0, FlatRate = 1, Receipts = 2 }

    public enum SeparatedNoncashBenefitCalcType { None = 0, Separated = 1 }

    public enum VehicleKeyType { None = 0, Car = 1, Motorcycle = 2, Other = 3 }

    /// <summary>Tax key of a receipt type (RECEIPT_TYPE.TAX_KEY).</summary>
    public enum TaxKeyType { Full = 0, Reduced = 1, NotAllowed = 2, Free = 3 }

    public enum CurrencyStatusType { Valid = 0, Missing = 1, Outdated = 2 }

    public enum RevealType { None = 0, Start = 1, Middle = 2, End = 3, Full = 4 }

    public enum NoncashBenefitType { None = 0, Breakfast = 1, Lunch = 2, Dinner = 3 }
}

namespace Lannetra.Titan
{
    /// <summary>Right ids of the user administration (USER_RIGHT.RIGHT_ID).</summary>
    public enum Rights { Rki = 301, TE = 302, RKR = 303 }
}

namespace Tallatix.BusinessComponents.TravelExpenses.Objects.Interfaces.v3
{
    internal static class NamespaceMarker { }
}

namespace Tallatix.BusinessComponents.TravelExpenses.Objects.Constants.V3
{
    internal static class NamespaceMarker { }
}

namespace Lannetra.Components.BalloonControls.Helper
{
    internal static class NamespaceMarker { }
}
