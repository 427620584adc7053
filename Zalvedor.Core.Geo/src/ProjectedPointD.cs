using System.Globalization;

namespace Zalvedor.Core.Geo;

/// <summary>
/// A point on a projected plane, in double precision; public fields so bounds can clip in place.
/// </summary>
public struct ProjectedPointD
{
    public double x;
    public double y;

    public ProjectedPointD(double x, double y)
    {
        this.x = x;
        this.y = y;
    }

    public static ProjectedPointD Invalid => new(double.NaN, double.NaN);

    public static ProjectedPointD operator +(ProjectedPointD a, ProjectedPointD b) => new(a.x + b.x, a.y + b.y);

    public static ProjectedPointD operator -(ProjectedPointD a, ProjectedPointD b) => new(a.x - b.x, a.y - b.y);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", x, y);
}
