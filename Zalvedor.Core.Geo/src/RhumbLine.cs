/*
 * Pairs two points as a line measured with the shared rhumb measure, wherever IGeoLine is
 * expected.
 */
namespace Zalvedor.Core.Geo;

public readonly record struct RhumbLine(GeoPoint Start, GeoPoint End) : IGeoLine, IGeoSegment {
    public static Measure Measure { get => Zalvedor.Core.Geo.Measure.Rhumb; }
    Measure IGeoLine.Measure => Measure;
    public override string ToString() => Line.ToString(this);
}
