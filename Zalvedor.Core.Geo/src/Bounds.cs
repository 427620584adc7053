/*
 * Models an axis-aligned rectangle over a generic point type, held as a min corner and a max
 * corner. All geometry is delegated to a shared static BoundsOperations, which implements the
 * operations for ProjectedPointD (double coordinates) and PixelPointF (float coordinates).
 * Bounds<T> reaches it through IBoundsOperations<T>, so only those two point types work. Generic
 * members such as Width, Height and Clamp convert each corner to a pair of doubles and build
 * results back through CreatePoint. Transform maps all four corners and rebuilds a box from the
 * mapped points.
 */
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Geo;



public readonly struct Bounds<T> where T : struct
{
    public Bounds(T min, T max)
    {
        _pMin = min;
        _pMax = max;
    }


    public T Min => _pMin;
    public T Max => _pMax;
    /// <summary>
    /// Computes max minus min on each axis, so min (2,3) and max (10,5) give Width 8 and Height 2.
    /// </summary>
    public double Width => Deconstruct(in _pMax).x - Deconstruct(in _pMin).x;
    public double Height => Deconstruct(in _pMax).y - Deconstruct(in _pMin).y;

    private readonly T _pMin;
    private readonly T _pMax;

    private static (double x, double y) Deconstruct(in T pt)
    {
        // Both DeconstructPoint overloads widen the coordinates to double, so the same arithmetic
        // serves float and double points.
        _ops.DeconstructPoint(pt, out var x, out var y);
        return (x, y);
    }

    /// <summary>
    /// This is a static field of a generic struct, so each closed Bounds&lt;T&gt; gets its own
    /// instance. For any T other than the two implemented point types, the `as` cast yields null,
    /// and every member that uses it fails.
    /// </summary>
    private static IBoundsOperations<T> _ops = new BoundsOperations() as IBoundsOperations<T>;

    /// <summary>
    /// Builds the smallest box that holds every point. An empty span gives ProjectedPointD.Invalid
    /// for both corners for projected points, or default for pixel points.
    /// </summary>
    public Bounds(ReadOnlySpan<T> points)
    {
        _ops.CreateFromPoints(out _pMin, out _pMax, points);
    }

    /// <summary>
    /// Intersects the two boxes by taking the larger minimum and the smaller maximum on each axis.
    /// For example, (0,0)-(10,10) clamped to (5,-5)-(20,8) gives (5,0)-(10,8). Disjoint boxes
    /// produce a Min above the Max on the axis where they do not meet.
    /// </summary>
    public Bounds<T> Clamp(Bounds<T> toBounds)
    {
        _ops.DeconstructPoint(_pMin, out double xMin, out double yMin);
        _ops.DeconstructPoint(_pMax, out double xMax, out double yMax);
        _ops.DeconstructPoint(toBounds._pMin, out double txMin, out double tyMin);
        _ops.DeconstructPoint(toBounds._pMax, out double txMax, out double tyMax);

        var pMin = (Math.Max(xMin, txMin), Math.Max(yMin, tyMin));
        var pMax = (Math.Min(xMax, txMax), Math.Min(yMax, tyMax));

        // Goes through the CreatePoint extension, which narrows to float for PixelPointF.
        return new Bounds<T>(_ops.CreatePoint(pMin.Item1, pMin.Item2), _ops.CreatePoint(pMax.Item1, pMax.Item2));
    }

    /// <summary>
    /// Moves min down by diff and max up by diff, so (0,0)-(10,10) expanded by (1,2) becomes
    /// (-1,-2)-(11,12).
    /// </summary>
    public Bounds<T> Expand(T diff)
    {
        return _ops.Expand(_pMin, _pMax, diff);
    }

    /// <summary>
    /// Maps all four corners, not just Min and Max, because a transformation can carry any corner
    /// to an extreme of the result. The stackalloc span is why T2 must be unmanaged.
    /// </summary>
    public Bounds<T2> Transform<T2>(Func<T, T2> transformation) where T2 : unmanaged
    {
        // Gets the other two corners, (min.x, max.y) and (max.x, min.y).
        _ops.OppositeCorners(_pMin, _pMax, out var p0, out var p1);

        Span<T2> pts = stackalloc T2[]
            { transformation(Min), transformation(Max), transformation(p0), transformation(p1) };
        return new Bounds<T2>(pts);
    }

    /// <summary>
    /// Clamps each array element in place, one axis at a time.
    /// </summary>
    public void Clip(T[] pts)
    {
        _ops.Clip(_pMin, _pMax, pts);
    }

    public void Clip(ref T other)
    {
        _ops.Clip(_pMin, _pMax, ref other);
    }


    /// <summary>
    /// Edges count as inside.
    /// </summary>
    public bool Within(in T other)
    {
        return _ops.Within(_pMin, _pMax, other);
    }

    /// <summary>
    /// Returns true only when the intervals overlap on both axes. Boxes that merely touch at an
    /// edge count as intersecting.
    /// </summary>
    public bool Intersects(in Bounds<T> other)
    {
        return _ops.Intersects(_pMin, _pMax, other._pMin, other._pMax);
    }

    public T Centre => _ops.Centre(_pMin, _pMax);

    public override string ToString()
    {
        return $"{Min} - {Max}";
    }
}

public static class BoundsExtensions
{
    /// <summary>
    /// The two CreatePoint overloads on BoundsOperations differ only in their out-parameter type,
    /// since C# overloads cannot differ by return type alone. This wrapper turns that out value
    /// into a return value so it can be used inline.
    /// </summary>
    public static T CreatePoint<T>(this IBoundsOperations<T> ops, double x, double y) where T : struct
    {
        ops.CreatePoint(x, y, out var pp);
        return pp;
    }
}

public class BoundsOperations :
    IBoundsOperations<ProjectedPointD>,
    IBoundsOperations<PixelPointF>
{
    public void Clip(ProjectedPointD min, ProjectedPointD max, ref ProjectedPointD pt)
    {
        Clip(min.x, max.x, min.y, max.y, ref pt);
    }

    public void Clip(ProjectedPointD min, ProjectedPointD max, ProjectedPointD[] pts)
    {
        for (var ix = 0; ix < pts.Length; ix++)
        {
            Clip(min.x, max.x, min.y, max.y, ref pts[ix]);
        }
    }

    /// <summary>
    /// Pins each coordinate into its range. For example, x = 15 with a range of [0,10] becomes 10,
    /// and x = -3 becomes 0. NaN fails both comparisons and passes through unchanged.
    /// </summary>
    private void Clip(double xmin, double xmax, double ymin, double ymax, ref ProjectedPointD point)
    {
        point.x = point.x < xmin ? xmin :
            point.x > xmax ? xmax : point.x;
        point.y = point.y < ymin ? ymin :
            point.y > ymax ? ymax : point.y;
        if (double.IsInfinity(point.x))
        {
            point.x = double.IsPositiveInfinity(point.x) ? xmax : xmin;
        }

        if (double.IsInfinity(point.y))
        {
            point.y = double.IsPositiveInfinity(point.y) ? ymax : ymin;
        }
    }

    public bool Within(ProjectedPointD min, ProjectedPointD max, ProjectedPointD pt)
    {
        return pt.x >= min.x && pt.x <= max.x && pt.y >= min.y && pt.y <= max.y;
    }

    private void Minimise(ref double current, double newValue)
    {
        current = Math.Min(current, newValue);
    }


    private void Maximise(ref double current, double newValue)
    {
        current = Math.Max(current, newValue);
    }

    /// <summary>
    /// Seeds both corners from the first point and then widens them axis by axis. The resulting
    /// corners can therefore mix coordinates from different points: (3,1), (0,5) and (2,2) give min
    /// (0,1) and max (3,5).
    /// </summary>
    public void CreateFromPoints(out ProjectedPointD pMin, out ProjectedPointD pMax, ReadOnlySpan<ProjectedPointD> pts)
    {
        if (pts.Length == 0)
        {
            pMin = pMax = ProjectedPointD.Invalid;
            return;
        }


        // ProjectedPointD is a struct, as Bounds<ProjectedPointD> requires, so pMin and pMax are
        // separate copies. Updating one through ref leaves the other, and the span, untouched.
        pMin = pMax = pts[0];

        for (var index = 1; index < pts.Length; index++)
        {
            var t = pts[index];
            Minimise(ref pMin.x, t.x);
            Minimise(ref pMin.y, t.y);
            Maximise(ref pMax.x, t.x);
            Maximise(ref pMax.y, t.y);
        }
    }

    public ProjectedPointD Centre(ProjectedPointD pMin, ProjectedPointD pMax)
    {
        // Adds half the span to the minimum, so (0,0) and (4,6) give (2,3).
        return new ProjectedPointD(pMin.x + (pMax.x - pMin.x) / 2.0, pMin.y + (pMax.y - pMin.y) / 2.0);
    }

    public void Clip(PixelPointF min, PixelPointF max, ref PixelPointF pt)
    {
        Clip(min._x, max._x, min._y, max._y, ref pt);
    }

    public void Clip(PixelPointF min, PixelPointF max, PixelPointF[] pts)
    {
        for (var ix = 0; ix < pts.Length; ix++)
        {
            Clip(min._x, max._x, min._y, max._y, ref pts[ix]);
        }
    }

    private void Clip(float xmin, float xmax, float ymin, float ymax, ref PixelPointF point)
    {
        point._x = point._x < xmin ? xmin :
            point._x > xmax ? xmax : point._x;
        point._y = point._y < ymin ? ymin :
            point._y > ymax ? ymax : point._y;
        if (double.IsInfinity(point._x))
        {
            point._x = float.IsPositiveInfinity(point._x) ? xmax : xmin;
        }

        if (double.IsInfinity(point._y))
        {
            point._y = float.IsPositiveInfinity(point._y) ? ymax : ymin;
        }
    }

    public bool Within(PixelPointF min, PixelPointF max, PixelPointF pt)
    {
        return pt._x >= min._x && pt._x <= max._x && pt._y >= min._y && pt._y <= max._y;
    }

    private void Minimise(ref float current, float newValue)
    {
        current = Math.Min(current, newValue);
    }


    private void Maximise(ref float current, float newValue)
    {
        current = Math.Max(current, newValue);
    }

    public void CreateFromPoints(out PixelPointF pMin, out PixelPointF pMax, ReadOnlySpan<PixelPointF> pts)
    {
        if (pts.Length == 0)
        {
            // Unlike the projected overload, which returns an Invalid marker, an empty span here
            // yields the default point for both corners.
            pMin = pMax = default;
            return;
        }

        pMax = pMin = pts[0];
        for (var index = 1; index < pts.Length; index++)
        {
            var t = pts[index];
            Minimise(ref pMin._x, t._x);
            Minimise(ref pMin._y, t._y);
            Maximise(ref pMax._x, t._x);
            Maximise(ref pMax._y, t._y);
        }
    }

    public PixelPointF Centre(PixelPointF pMin, PixelPointF pMax)
    {
        // Averages the two corners, so (0,0) and (4,6) give (2,3).
        return new PixelPointF((pMin._x + pMax._x) / 2.0f, (pMin._y + pMax._y) / 2.0f);
    }

    /// <summary>
    /// Tests closed one-dimensional intervals [a,b] for overlap, assuming a &lt;= b. The first two
    /// checks catch an endpoint of one interval lying inside the other, and the third catches one
    /// interval covering the other. For example, [5,8] against [0,6] passes the first check, [0,10]
    /// against [2,3] passes the third, and [0,2] against [2,4] counts as overlapping.
    /// </summary>
    private static bool Intersects<T>((T a, T b) one, (T a, T b) other) where T : struct, IComparable<T>
    {
        // Check if `one`'s endpoints are within `other`'s bounds
        if ((one.a.CompareTo(other.a) >= 0 && one.a.CompareTo(other.b) <= 0))
        {
            return true;
        }

        if ((one.b.CompareTo(other.a) >= 0 && one.b.CompareTo(other.b) <= 0))
        {
            return true;
        }

        if (one.a.CompareTo(other.a) <= 0 && one.b.CompareTo(other.b) >= 0)
        {
            return true;
        }
        return false;
    }

    public bool Intersects(ProjectedPointD pMin1, ProjectedPointD pMax1, ProjectedPointD pMin2, ProjectedPointD pMax2)
    {
        return Intersects((pMin1.x, pMax1.x), (pMin2.x, pMax2.x)) &&
               Intersects((pMin1.y, pMax1.y), (pMin2.y, pMax2.y));
    }

    public bool Intersects(PixelPointF pMin1, PixelPointF pMax1, PixelPointF pMin2, PixelPointF pMax2)
    {
        return Intersects((pMin1._x, pMax1._x), (pMin2._x, pMax2._x)) &&
               Intersects((pMin1._y, pMax1._y), (pMin2._y, pMax2._y));
    }

    /// <summary>
    /// Swaps the second coordinates of two corners, so (0,0) and (4,3) give (0,3) and (4,0).
    /// </summary>
    private void OppositeCorners<TPt>((TPt, TPt) p0, (TPt, TPt) p1, out (TPt, TPt) p2, out (TPt, TPt) p3) where TPt : struct
    {
        p2 = (p0.Item1, p1.Item2);
        p3 = (p1.Item1, p0.Item2);
    }

    public void OppositeCorners(ProjectedPointD p0, ProjectedPointD p1, out ProjectedPointD p2,
        out ProjectedPointD p3)
    {
        OppositeCorners((p0.x, p0.y), (p1.x, p1.y), out var pp2, out var pp3);

        p2 = new ProjectedPointD(pp2.Item1, pp2.Item2);
        p3 = new ProjectedPointD(pp3.Item1, pp3.Item2);
    }

    public void OppositeCorners(PixelPointF p0, PixelPointF p1, out PixelPointF p2, out PixelPointF p3)
    {
        OppositeCorners((p0._x, p0._y), (p1._x, p1._y), out (float, float) pp2, out (float, float) pp3);
        p2 = new PixelPointF(pp2.Item1, pp2.Item2);
        p3 = new PixelPointF(pp3.Item1, pp3.Item2);
    }

    /// <summary>
    /// Relies on the - and + operators of ProjectedPointD, applying size to each axis.
    /// </summary>
    public Bounds<ProjectedPointD> Expand(ProjectedPointD pMin, ProjectedPointD pMax, ProjectedPointD size)
    {
        return new Bounds<ProjectedPointD>(pMin - size, pMax + size);
    }

    public Bounds<PixelPointF> Expand(PixelPointF pMin, PixelPointF pMax, PixelPointF size)
    {
        return new Bounds<PixelPointF>(pMin - size, pMax + size);
    }

    public void DeconstructPoint(ProjectedPointD pt, out double x, out double y)
    {
        x = pt.x;
        y = pt.y;
    }

    public void DeconstructPoint(PixelPointF pt, out double x, out double y)
    {
        x = pt._x;
        // Widening float to double is exact, so nothing is lost on the way to the shared double
        // arithmetic.
        y = pt._y;
    }

    public void CreatePoint(double x, double y, out ProjectedPointD pp)
    {
        pp = new ProjectedPointD(x, y);
    }
    public void CreatePoint(double x, double y, out PixelPointF pp)
    {
        // Narrowing to float can lose precision, so large or finely resolved values round.
        pp = new PixelPointF((float)x, (float)y);
    }
}
