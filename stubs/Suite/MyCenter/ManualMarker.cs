// Stands in for the suite's namespace Lannetra.AbsentTimes.Bo.Objects.Lx.v3.Manual (imported by the sources, no type used from it).
namespace Lannetra.AbsentTimes.Bo.Objects.Lx.v3.Manual
{
    internal static class NamespaceMarker
    {
    }
}
