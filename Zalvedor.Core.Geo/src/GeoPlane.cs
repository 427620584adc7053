/*
 * Treats geographic points as planar, with longitude degrees as x and geodetic latitude degrees as
 * y.
 */
namespace Zalvedor.Core.Geo;

public sealed class GeoPlane : Plane<SPoint> {
    public static readonly GeoPlane Instance = new();

    /// <summary>
    /// The y value is handed to FromDegs first, so a point built here reads back through XY as the
    /// same (x, y).
    /// </summary>
    public override SPoint ConstructPoint(double x, double y) => SPoint.FromDegs(y, x);
    public override (double x, double y) XY(SPoint pt) => (pt.LonDegs, pt.GeodeticLatDegs);
}
