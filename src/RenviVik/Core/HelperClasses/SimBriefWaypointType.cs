/*
 * Waypoint kinds with gapped codes; casting other integers yields unnamed values.
 */
namespace RenviVik.Core.HelperClasses
{
    enum SimBriefWayPointType
    {
        Airport = 1,
        NDB = 2,
        VOR = 3,
        NamedFix = 11,
        LatLonFix = 28
    }
}
