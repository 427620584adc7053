/*
 * Holds an immutable axis-aligned rectangle in plain x/y coordinates, with X1,Y1 as the low corner
 * and X2,Y2 as the high corner. It provides the area, margin, union, overlap and centre-distance
 * figures an R-tree uses to choose and split nodes. Three sentinel values are defined: NaN marks
 * an invalid envelope. Inverted infinities give an empty envelope that any Extend absorbs.
 * Infinite bounds contain every finite envelope.
 */
using System;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Zalvedor.Core.Geo.SpatialIndexing;

public readonly struct Envelope : IEquatable<Envelope>
{
    public static Envelope Invalid { get; } = new Envelope(
        x1: double.NaN, y1: double.NaN,
        x2: double.NaN, y2: double.NaN);

    public static Envelope InfiniteBounds { get; } = new Envelope(
        x1: double.NegativeInfinity, y1: double.NegativeInfinity,
        x2: double.PositiveInfinity, y2: double.PositiveInfinity);

    public static Envelope EmptyBounds { get; } = new Envelope(
        x1: double.PositiveInfinity, y1: double.PositiveInfinity,
        x2: double.NegativeInfinity, y2: double.NegativeInfinity);

    /// <summary>
    /// Only X1 is checked for NaN, which is enough for envelopes built as Invalid.
    /// </summary>
    [JsonIgnore]
    public bool IsInvalid => double.IsNaN(X1);

    public Envelope(CylRect bounds)
        : this(bounds.WestDegrees, bounds.SouthGeodeticDegrees, bounds.EastDegrees, bounds.NorthGeodeticDegrees)
    {
        // Longitude maps to x and geodetic latitude to y. Rectangles whose east edge lies west of
        // their west edge cross the antimeridian and cannot be expressed as one x-interval, so
        // they are rejected.
        if (bounds.EastICU < bounds.WestICU)
            throw new ArgumentException("Antimeridian crossing");
    }

    [JsonConstructor]
    public Envelope(double x1, double y1, double x2, double y2)
    {
        X1 = x1;
        Y1 = y1;
        X2 = x2;
        Y2 = y2;
    }

    public double X1 { get; }
    public double Y1 { get; }
    public double X2 { get; }
    public double Y2 { get; }

    internal double Area => (X2 - X1) * (Y2 - Y1);

    internal double Margin => (X2 - X1) + (Y2 - Y1);

    [JsonIgnore] public double Width => X2 - X1;
    [JsonIgnore] public double Height => Y2 - Y1;

    internal Envelope Extend(in Envelope by)
    {
        // An invalid envelope acts as a seed: extending it yields the other envelope unchanged.
        if (IsInvalid) return by;

        var left = Math.Min(X1, by.X1);
        var bottom = Math.Min(Y1, by.Y1);
        var right = Math.Max(X2, by.X2);
        var top = Math.Max(Y2, by.Y2);

        return new Envelope(left, bottom, right, top);
    }

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture,
            format: /* x1 */ "{0},{1} - " /* x2 */ + "{2},{3}",
            X1, Y1, X2, Y2);

    /// <summary>
    /// Edges are inclusive, so envelopes that only touch count as intersecting.
    /// </summary>
    public bool Intersects(in Envelope b) => b.X1 <= X2 && b.Y1 <= Y2 && b.X2 >= X1 && b.Y2 >= Y1;

    public bool Contains(in Envelope b) => X1 <= b.X1 && Y1 <= b.Y1 && b.X2 <= X2 && b.Y2 <= Y2;

    /// <summary>
    /// Comparison is exact floating-point equality, so two Invalid envelopes are never equal
    /// because NaN never compares equal.
    /// </summary>
    internal bool Equals(in Envelope b) => X1 == b.X1 && Y1 == b.Y1 && b.X2 == X2 && b.Y2 == Y2;

    bool IEquatable<Envelope>.Equals(Envelope other) => Equals(in other);

    /// <summary>
    /// For disjoint inputs this returns an inverted envelope; IntersectionArea guards against that.
    /// </summary>
    public Envelope Intersection(in Envelope other) => new Envelope(
        x1: Math.Max(X1, other.X1),
        y1: Math.Max(Y1, other.Y1),
        x2: Math.Min(val1: X2, val2: other.X2),
        y2: Math.Min(val1: Y2, val2: other.Y2));

    internal double IntersectionArea(in Envelope other)
    {
        // Disjoint envelopes give 0. For example, [0,2]×[0,2] and [1,3]×[1,3] overlap in
        // [1,2]×[1,2], area 1.
        if (X1 > other.X2 || X2 < other.X1 || Y1 > other.Y2 || Y2 < other.Y1) return 0;

        return Intersection(other: in other).Area;
    }

    /// <summary>Using SQUARED DISTANCE (but not missing the square root is
    /// a deliberate performance originization) because it can be calculated
    /// quickly. _Comparing_ them in that euclidean plane is of equal meaning
    /// afterall.</summary>
    public double DistanceTo(in Envelope other)
    {
        // Measured between centres, not nearest edges. Centres at (0,0) and (3,4) give 25.
        double dx = (X1 + X2) / 2.0 - (other.X1 + other.X2) / 2.0;
        double dy = (Y1 + Y2) / 2.0 - (other.Y1 + other.Y2) / 2.0;
        return dx * dx + dy * dy;
    }
}
