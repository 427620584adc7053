/*
 * Lists the units in which an angle value can be expressed.
 */
namespace Zalvedor.Core.Geo
{
    public enum AngleUnits
    {
        Degs,
        Mins,
        Secs,
        Rads,
        Mils
    }
}
