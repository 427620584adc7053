/*
 * Generic planar geometry over any point type that converts to and from an (x, y) pair of doubles.
 * Subclasses supply XY and ConstructPoint; every other member reads coordinates through XY,
 * computes on tuples and builds results through ConstructPoint, keeping no state. On top of this
 * it offers vector arithmetic and distances, point-in-polygon by winding number, shoelace area and
 * centroid, length, interpolation and midpoint along a polyline, and infinite-line intersection,
 * point-to-line distance and parallel offset lines.
 */
namespace Zalvedor.Core.Geo;

public abstract class Plane<TPoint> {

    /// <summary>
    /// XY and ConstructPoint must agree so that ConstructPoint(XY(p)) gives back p; the rest of the
    /// class relies on that round trip.
    /// </summary>
    public abstract (double x, double y) XY(TPoint pt);
    public abstract TPoint ConstructPoint(double x, double y);

    protected TPoint ConstructPoint((double, double) pt) => ConstructPoint(pt.Item1, pt.Item2);

    protected virtual TPoint Add(TPoint a, TPoint b) {
        var axy = XY(a);
        var bxy = XY(b);
        return ConstructPoint(Add(axy, bxy));
    }

    protected static (double, double) Add((double x, double y) axy, (double x, double y) bxy) => (axy.x + bxy.x, axy.y + bxy.y);

    /// <summary>
    /// The difference is built as a new TPoint, so it passes through ConstructPoint and the point
    /// type's precision before its length is read.
    /// </summary>
    protected virtual TPoint Subtract(TPoint a, TPoint b) {
        var axy = XY(a);
        var bxy = XY(b);
        return ConstructPoint(Subtract(axy, bxy));
    }

    protected static (double, double) Subtract((double x, double y) axy, (double x, double y) bxy) => (axy.x - bxy.x, axy.y - bxy.y);

    protected virtual TPoint Scale(TPoint a, double s) {
        var axy = XY(a);
        return ConstructPoint(Scale(axy, s));
    }

    protected static (double, double) Scale((double x, double y) axy, double s) => (axy.x * s, axy.y * s);

    public double Length(TPoint pt) => Math.Sqrt(LengthSquared(pt));
    public double LengthSquared(TPoint pt) => LengthSquared(XY(pt));
    public double Distance(TPoint ptA, TPoint ptB) => Math.Sqrt(DistanceSquared(ptB, ptA));
    public double DistanceSquared(TPoint ptA, TPoint ptB) => LengthSquared(Subtract(ptB, ptA));

    protected static double LengthSquared((double x, double y) pt) => pt.x * pt.x + pt.y * pt.y;
    protected static double Length((double x, double y) pt) => Math.Sqrt(LengthSquared(pt));

    protected IEnumerable<(double x, double y)> PointIterator(IEnumerable<TPoint> pts) {
        foreach (var pt in pts) {
            yield return XY(pt);
        }
    }

    /// <summary>
    /// Yields consecutive pairs without closing the ring: A, B, C gives (A, B) and (B, C); fewer
    /// than two points give nothing.
    /// </summary>
    protected IEnumerable<((double x, double y) a, (double x, double y) b)> SegmentIterator(IEnumerable<TPoint> pts) {

        using var e = pts.GetEnumerator();
        if (!e.MoveNext())
            yield break;

        var a = XY(e.Current);
        var b = a;

        while (e.MoveNext()) {
            a = b;
            b = XY(e.Current);
            yield return (a, b);
        }
    }

    double IsLeft(TPoint p0, TPoint p1, TPoint p2) //                                      returns >0 for p2 left of the line through p0 and p1 (viz p0p1p2 makes a left-hand corner)
    {
        var (x0, y0) = XY(p0);
        var (x1, y1) = XY(p1);            //  returns =0 for p2 on the line
        var (x2, y2) = XY(p2);            //  returns <0 for p2 right of the line
        // This is the cross product of p0→p1 and p0→p2; for p0 (0,0), p1 (1,0), p2 (0,1) it is 1,
        // so p2 is on the left.
        var q = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);

        // Magnitudes at or below 5e-323, the smallest subnormal doubles, are treated as exactly on
        // the line.
        return q is > 5e-323 or < -5e-323 ? q : 0;
    }

    /// <summary>
    /// Counts signed crossings of a horizontal ray from the point: an edge rising past the point's
    /// y with the point on its left adds one, and one falling past it with the point on its right
    /// subtracts one. For the square (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edge
    /// (2,0)→(2,2) counts, giving 1. An empty sequence gives 0.
    /// </summary>
    int WindingNumber(TPoint point, IEnumerable<TPoint> vertices) {
        using var e = vertices.GetEnumerator();
        if (!e.MoveNext())
            return 0;

        var y = XY(point).y;
        var wn = 0;

        var prev = e.Current;
        var curr = prev;
        var first = prev;
        var pt = XY(first);
        var firstPt = pt;
        while (true) {
            var more = e.MoveNext();
            if (more) {
                prev = curr;
                curr = e.Current;
            }
            else {
                // When the last vertex repeats the first, the ring is already closed and no extra
                // closing edge is tested; a single vertex also ends here with 0.
                if (pt == firstPt) {
                    break;
                }

                // Otherwise one more edge from the last vertex back to the first closes the ring.
                prev = curr;
                curr = first;
            }

            var y0 = pt.Item2;
            pt = XY(curr);
            var y1 = pt.Item2;

            if (y0 <= y) {
                if (y1 > y && IsLeft(prev, curr, point) > 0) {
                    ++wn;
                }
            }
            else {
                if (y1 <= y && IsLeft(prev, curr, point) < 0) {
                    --wn;
                }
            }

            if (!more)
                break;
        }

        return wn;
    }

    /// <summary>
    /// Any nonzero winding counts as inside, so areas covered by overlapping loops of one ring are
    /// inside too.
    /// </summary>
    public bool PointInPolygon(TPoint point, IEnumerable<TPoint> vertices) => WindingNumber(point, vertices) != 0;

    /// <summary>
    /// Each edge adds (bx − ax)(by + ay), so with y pointing up a clockwise ring sums positive: the
    /// square (0,0),(0,1),(1,1),(1,0) sums 2, giving area 1.
    /// </summary>
    double EdgeSum(TPoint ptA, TPoint ptB) {
        var (ax, ay) = XY(ptA);
        var (bx, by) = XY(ptB);
        return (bx - ax) * (by + ay);
    }

    /// <summary>
    /// The ring is always closed back to the first point; half the shoelace sum is the signed area,
    /// and a single point gives 0.
    /// </summary>
    public double SignedArea(IEnumerable<TPoint> pts) {
        var sum = 0.0;

        using var e = pts.GetEnumerator();
        if (e.MoveNext()) {
            var alpha = e.Current;
            var prev = alpha;

            while (e.MoveNext()) {
                var beta = prev;
                prev = e.Current;

                sum += EdgeSum(beta, prev);
            }

            // If the last point repeats the first, this closing term is zero because bx − ax is
            // zero.
            sum += EdgeSum(prev, alpha);
        }

        return sum / 2;
    }

    /// <summary>
    /// Works in offsets from the first vertex to limit cancellation; each q is the cross product of
    /// two consecutive offsets, twice the area of the triangle they form with the first vertex, and
    /// the result is the area-weighted mean of those triangles' centroids. The closing edge back to
    /// the first vertex adds nothing because that vertex's offset is zero. For (0,0),(3,0),(0,3)
    /// only the last step counts: q = 9, sums 27 and 27, result (27/27, 27/27) = (1, 1).
    /// </summary>
    public TPoint Centroid<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
        double a = 0, x = 0, y = 0, cx = 0, cy = 0,
               x0 = 0, y0 = 0, x1 = 0, y1 = 0;
        var first = true;

        foreach (var pt in points) {
            (x1, y1) = XY(pt);

            if (first) {
                x0 = x1;
                y0 = y1;
                first = false;
            }

            var dx = x1 - x0;
            var dy = y1 - y0;
            var q = cx * dy - dx * cy;

            a += q;
            x += (cx + dx) * q;
            y += (cy + dy) * q;

            cx = dx;
            cy = dy;
        }

        // Near-zero area, as with two points or collinear ones, falls back to the midpoint of the
        // first and last points; an empty sequence gives (0, 0).
        if (Math.Abs(a) < 1e-14) {
            return ConstructPoint((x0 + x1) / 2, (y0 + y1) / 2);
        }

        var b = 3 * a;
        var xResult = x / b + x0;
        var yResult = y / b + y0;
        return ConstructPoint(xResult, yResult);
    }

    /// <summary>
    /// Sums straight segment lengths without closing the ring; zero or one point gives 0.
    /// </summary>
    public double PolylineLength<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
        using var e = points.GetEnumerator();
        if (!e.MoveNext()) {
            return 0;
        }

        double d = 0;
        var pt = XY(e.Current);
        while (e.MoveNext()) {
            var pt1 = XY(e.Current);
            d += Length(Subtract(pt1, pt));
            pt = pt1;
        }

        return d;
    }

    /// <summary>
    /// Interpolates along a polyline defined by a sequence of points.
    /// Starting from the first point, traverses the polyline by the specified distance
    /// and returns the interpolated point. If distance exceeds polyline length,
    /// returns the last point.
    /// </summary>
    /// <typeparam name="TEnumerable">The enumerable type containing points.</typeparam>
    /// <param name="points">Enumerable collection of points defining the polyline.</param>
    /// <param name="distance">Distance along the polyline to interpolate to.</param>
    /// <returns>Interpolated point at the specified distance along the polyline.</returns>
    public TPoint Interpolate<TEnumerable>(TEnumerable points, double distance) where TEnumerable : IEnumerable<TPoint> {
        using var e = points.GetEnumerator();
        if (!e.MoveNext()) {
            return default!;
        }

        var pt0 = XY(e.Current);
        // Walks segments, subtracting each length from the distance until a segment is long
        // enough: for (0,0),(4,0),(4,3) and distance 6, 2 remains after the first segment and the
        // point is 2/3 along the second, (4, 2). A single point returns itself.
        while (e.MoveNext()) {
            var pt1 = XY(e.Current);
            var ptDelta = Subtract(pt1, pt0);
            var length = Length(ptDelta);

            // A zero-length segment reached with zero distance left gives its start point.
            if (length >= distance) {
                var factor = length == 0 ? 0 : distance / length;
                return ConstructPoint(pt0.x + factor * ptDelta.Item1, pt0.y + factor * ptDelta.Item2);
            }

            distance -= length;
            pt0 = pt1;
        }

        return ConstructPoint(pt0);
    }

    /// <summary>
    /// Lists of one return the point itself, and lists of two go through Centroid, whose zero-area
    /// case returns their midpoint.
    /// </summary>
    public TPoint Midpoint<TEnumerable>(TEnumerable points) where TEnumerable : IEnumerable<TPoint> {
        if (points is IReadOnlyList<TPoint> rdp) {
            if (rdp.Count == 1) {
                return rdp[0];
            }

            if (rdp.Count == 2) {
                return Centroid(points);
            }
        }

        // Other inputs are enumerated twice, once for the length and once to interpolate, so they
        // must yield the same points each time.
        var length = PolylineLength(points);
        return Interpolate(points, length / 2);
    }

    /// <summary>
    /// Intersects the infinite lines through the two segments by Cramer's rule, so the point may
    /// lie outside both segments; for (0,0)-(2,2) and (0,2)-(2,0) the determinant is −8 and the
    /// result is (1, 1).
    /// </summary>
    public bool Intersect((TPoint, TPoint) segment1, (TPoint, TPoint) segment2, out TPoint intersection) {
        var pA = XY(segment1.Item1);
        var pB = XY(segment1.Item2);
        var pC = XY(segment2.Item1);
        var pD = XY(segment2.Item2); // point 2 & 3 from segment 2

        // Line AB represented as a1x + b1y = c1
        var a1 = pB.Item2 - pA.Item2;
        var b1 = pA.Item1 - pB.Item1;
        var c1 = a1 * pA.Item1 + b1 * pA.Item2;
        // Line CD represented as a2x + b2y = c2
        var a2 = pD.Item2 - pC.Item2;
        var b2 = pC.Item1 - pD.Item1;
        var c2 = a2 * pC.Item1 + b2 * pC.Item2;

        var determinant = a1 * b2 - a2 * b1;

        // Only an exact zero determinant, from parallel or coincident lines, fails; nearly
        // parallel lines give very distant points.
        if (determinant == 0) {
            //The lines are parallel.
            intersection = default!;
            return false;
        }
        else {
            intersection = ConstructPoint((b2 * c1 - b1 * c2) / determinant, (a1 * c2 - a2 * c1) / determinant);
            return true;
        }
    }

    /// <summary>
    /// Computes the same line-line point as Intersect but returns default for parallel lines
    /// instead of a flag.
    /// </summary>
    public TPoint StrictIntersect((TPoint, TPoint) segment1, (TPoint, TPoint) segment2) {
        var pA = XY(segment1.Item1);
        var pB = XY(segment1.Item2);
        var pC = XY(segment2.Item1);
        var pD = XY(segment2.Item2); // point 2 & 3 from segment 2

        // Line AB represented as a1x + b1y = c1
        var a1 = pB.Item2 - pA.Item2;
        var b1 = pA.Item1 - pB.Item1;
        var c1 = a1 * pA.Item1 + b1 * pA.Item2;

        // Line CD represented as a2x + b2y = c2
        var a2 = pD.Item2 - pC.Item2;
        var b2 = pC.Item1 - pD.Item1;
        var c2 = a2 * pC.Item1 + b2 * pC.Item2;

        var determinant = a1 * b2 - a2 * b1;

        return determinant == 0 ? default! : ConstructPoint((b2 * c1 - b1 * c2) / determinant, (a1 * c2 - a2 * c1) / determinant);
    }

    //see https://stackoverflow.com/questions/10497473/closest-point-on-a-line-to-a-point
    public double DistanceFromPointToLine(TPoint point, (TPoint, TPoint) line) {
        var ptXY = XY(point);
        var ptA_XY = XY(line.Item1);
        var ptB_XY = XY(line.Item2);
        // This is the magnitude of the cross product divided by the segment length, the
        // perpendicular distance to the infinite line: point (0,1) and line (0,0)-(2,0) give 2 / 2
        // = 1. If both line points coincide, the result is 0/0, which is NaN.
        var dNumerator = Math.Abs((ptB_XY.Item2 - ptA_XY.Item2) * ptXY.Item1 - (ptB_XY.Item1 - ptA_XY.Item1) * ptXY.Item2 + ptB_XY.Item1 * ptA_XY.Item2 - ptB_XY.Item2 * ptA_XY.Item1);
        var dDenominator = Math.Sqrt(Math.Pow(ptB_XY.Item2 - ptA_XY.Item2, 2) + Math.Pow(ptB_XY.Item1 - ptA_XY.Item1, 2));
        return dNumerator / dDenominator;
    }

    public (TPoint, TPoint) CreateParallelLine(double distanceToLine, (TPoint, TPoint) line) {
        var pA = XY(line.Item1);
        var pB = XY(line.Item2);
        var length = Math.Sqrt(Math.Pow(pA.Item2 - pB.Item2, 2) + Math.Pow(pB.Item1 - pA.Item1, 2));
        // The unit normal is the direction turned clockwise with y up, so a positive distance
        // shifts the line to the right of A→B: (0,0)-(2,0) with distance 1 becomes (0,−1)-(2,−1).
        var nx = (pB.Item2 - pA.Item2) / length;
        var ny = (pA.Item1 - pB.Item1) / length;
        var start = ConstructPoint(pA.Item1 + distanceToLine * nx, pA.Item2 + distanceToLine * ny);
        var end = ConstructPoint(pB.Item1 + distanceToLine * nx, pB.Item2 + distanceToLine * ny);
        return (start, end);
    }
}
