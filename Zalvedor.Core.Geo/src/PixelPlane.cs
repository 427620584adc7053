/*
 * Plane over PixelPointF; constructed points are narrowed to float, so computed coordinates keep
 * only float precision.
 */
namespace Zalvedor.Core.Geo;

using GeoPix;

public sealed class PixelPlane : Plane<PixelPointF> {
    public override PixelPointF ConstructPoint(double x, double y) => new((float)x, (float)y);
    public override (double x, double y) XY(PixelPointF pt) => (pt._x, pt._y);
}
