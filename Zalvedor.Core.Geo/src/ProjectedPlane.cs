/*
 * Plane over ProjectedPointD that reads and writes its x and y fields directly, with one shared
 * instance.
 */
namespace Zalvedor.Core.Geo;

public sealed class ProjectedPlane : Plane<ProjectedPointD> {
    public static readonly ProjectedPlane Instance = new();

    public override ProjectedPointD ConstructPoint(double x, double y) => new(x, y);
    public override (double x, double y) XY(ProjectedPointD pt) => (pt.x, pt.y);
}
