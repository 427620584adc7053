// ReSharper disable CoVariantArrayConversion

using System.Collections;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Core.Geo;

public static class DouglasPeucker
{
    /// <summary>
    /// Gives the distance of q from the line through p0 and p1. The tolerance passed to Simplify
    /// must be in the same units, which means squared units for the squared metrics.
    /// </summary>
    public delegate double DistanceMetric<in TPoint>(TPoint q, TPoint p0, TPoint p1);

    public static class DistanceMetrics
    {
        public static double PixelPoint(PixelPointF q, PixelPointF p1, PixelPointF p2)
        {
            var ln = p2.DistanceTo(p1);
            // Coincident p1 and p2 have no line, so the distance is to p1, as in the metric below.
            if (ln == 0)
                return q.DistanceTo(p1);
            // Perpendicular distance from q to the infinite line through p1 and p2.
            var z = Math.Abs((q._x * (p2._y - p1._y)) - (q._y * (p2._x - p1._x)) + (p2._x * p1._y) - (p2._y * p1._x));
            // For p1 (0,0), p2 (4,0) and q (2,3), z = |0 - 12 + 0 - 0| = 12 and the length is 4,
            // giving a distance of 3.
            return  z / ln;
        }

        /// <summary>
        /// Measures the squared distance to the infinite line, which avoids a square root. The same
        /// example as above gives 144/16 = 9.
        /// </summary>
        public static double SquaredEuclideanDistance((double x, double y) q, (double x, double y) p1, (double x, double y) p2)
        {
            var lx = p2.x - p1.x;
            var ly = p2.y - p1.y;
            var magnitude = lx * lx + ly * ly;
            if (magnitude == 0)
            {
                var plx = q.x - p1.x;
                var ply = q.y - p1.y;
                return plx * plx + ply * ply;
            }

            var z = Math.Abs((q.x * (p2.y - p1.y)) - (q.y * (p2.x - p1.x)) + (p2.x * p1.y) - (p2.y * p1.x));
            return z * z / magnitude;
        }

        /// <summary>
        /// Unlike the two-dimensional overloads, this measures the distance to the segment,
        /// clamping the projection to its ends. For a = (0,0), b = (4,0) and q = (6,1): t = 24,
        /// magnitude = 16 and i = 1.5, so a moves to b and the result is 4 + 1 = 5.
        /// </summary>
        public static double SquaredEuclideanDistance<T>(T p, T p1, T p2)
            where T : IVector<double>
        {
            var q = p.Components;
            var n = q.Length;
            var a = (double[])p1.Components.Clone();
            var b = p2.Components;

            // The direction b−a.
            var l = b.Zip(a, (bi, ai) => bi - ai).ToArray();
            // A zero-length segment skips the projection and measures to p1.
            if (l.Any(Nonzero))
            {
                var t = q
                    .Zip(a, (a1, b1) => a1 - b1)
                    .Zip(l, (a1, b1) => a1 * b1)
                    .Sum();
                var magnitude = l
                    .Sum(d => d * d);
                var i = t / magnitude;
                // When i <= 0, a stays at p1.
                if (i > 1)
                {
                    a = b;
                }
                else if (i > 0)
                {
                    for (var c = 0; c < n; c++)
                    {
                        // a is a copy, so the caller's point stays as it is.
                        a[c] += l[c] * i;
                    }
                }
            }

            for (var c = 0; c < n; c++)
            {
                // Reuses l to hold q − a.
                l[c] = q[c] - a[c];
            }

            return l.Sum(d => d * d);
        }
    }

    /// <summary>
    /// Pairs an item with its coordinates so the vector-based Simplify can run on arbitrary items
    /// and still hand back the original item.
    /// </summary>
    private struct CoordinateProxy<T, TPoint> : IVector<double>
        where TPoint : IVector<double>
    {
        public T _t;
        private TPoint _c;

        public CoordinateProxy(T thing, TPoint coords)
        {
            _t = thing;
            _c = coords;
        }

        public double[] Components => _c.Components;
    }

    /// <summary>
    /// Runs Douglas–Peucker without recursion. A BitArray marks the kept points, and a stack holds
    /// the pending (start, end) index ranges. A single point never enters the loop and is output,
    /// and two points stop at the first check.
    /// </summary>
    public static void Simplify<TPoint>(IEnumerable<TPoint> original, DistanceMetric<TPoint> distanceMetric,
        double tolerance, Action<TPoint> output, Action<TPoint>? junk = null)
    {
        var points = original.ToList();

        var count = points.Count;
        // Empty input has no endpoints to keep, so nothing is output.
        if (count == 0) return;
        var keep = new BitArray(count);
        var i = 0;
        var k = count - 1;
        Stack<int>? stack = new();
        keep[i] = keep[k] = true;
        while (k > 0)
        {
            var d = 0.0;
            var maxIndex = 0;
            for (var index = i + 1; index < k; index++)
            {
                var distance = distanceMetric(points[index], points[i], points[k]);
                // The strict comparison keeps the first of several equally far points and never
                // selects a NaN distance.
                if (!(distance > d))
                {
                    continue;
                }

                maxIndex = index;
                d = distance;
            }

            // A point exactly at the tolerance is dropped. On a split, the right half
            // (maxIndex..k) is processed next, and the left half is pushed for later.
            if (d > tolerance)
            {
                keep[maxIndex] = true;
                stack.Push(i);
                stack.Push(maxIndex);
                i = maxIndex;
            }
            else
            {
                if (stack.Count == 0)
                {
                    break;
                }

                // Resumes the left half of the most recent split.
                k = stack.Pop();
                i = stack.Pop();
            }
        }

        // Emits points in their original order, sending each one to output or to junk. A null junk
        // skips the dropped points.
        for (var ix = 0; ix < count; ix++)
        {
            var act = keep[ix] ? output : junk;
            act?.Invoke(points[ix]);
        }
    }

    private static bool Nonzero(double d)
    {
        return d != 0.0;
    }


    /// <summary>
    /// For a tolerance of 0.5 units, pass 0.25.
    /// </summary>
    public static void Simplify<TPoint>(IEnumerable<TPoint> original, double toleranceSquared,
        Action<TPoint> output, Action<TPoint>? junk = null)
        where TPoint : IVector<double>
    {
        Simplify(original, DistanceMetrics.SquaredEuclideanDistance, toleranceSquared, output, junk);
    }

    public static IList<TPoint> Simplify<TPoint>(IEnumerable<TPoint> original, DistanceMetric<TPoint> distanceMetric,
        double tolerance)
    {
        var list = new List<TPoint>();
        Simplify(original, distanceMetric, tolerance, list.Add);
        return list;
    }

    public static IList<TPoint> Simplify<TPoint>(IEnumerable<TPoint> original, double toleranceSquared)
        where TPoint : IVector<double>
    {
        var list = new List<TPoint>();
        Simplify(original, toleranceSquared, list.Add);
        return list;
    }

    public static IList<T> Simplify<T, TPoint>(IEnumerable<T> original, Func<T, TPoint> coordinateSelector,
        double toleranceSquared)
        where TPoint : IVector<double>
    {
        var list = new List<T>();
        Simplify(original, coordinateSelector, toleranceSquared, list.Add);
        return list;
    }

    public static void Simplify<T, TPoint>(IEnumerable<T> original, Func<T, TPoint> coordinateSelector,
        double toleranceSquared, Action<T> output, Action<T>? junk = null)
        where TPoint : IVector<double>
    {
        // Forward returns null for a null junk, which then skips the dropped items. output is
        // assumed to be non-null.
        Simplify(original.Select(t => new CoordinateProxy<T, TPoint>(t, coordinateSelector(t))),
            toleranceSquared, Forward<T, TPoint>(output)!, Forward<T, TPoint>(junk));
    }

    private static Action<CoordinateProxy<T, TPoint>>? Forward<T, TPoint>(Action<T>? dest)
        where TPoint : IVector<double>
    {
        return dest == null ? null : cp => dest(cp._t);
    }
}
