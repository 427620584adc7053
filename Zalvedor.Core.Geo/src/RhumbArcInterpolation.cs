/*
 * Yields points on a rhumb arc: fraction p turns the centre-to-start bearing by p times the sweep,
 * then moves one radius from the centre.
 */
namespace Zalvedor.Core.Geo;

public readonly record struct RhumbArcInterpolation(GeoPoint Centre, GeoPoint StartPoint, Angle ArcSize, Distance Radius) {


    public RhumbArcInterpolation(RhumbArc arc) : this(arc.Centre, arc.StartPoint, arc.ArcSize, arc.Radius) { }

    /// <summary>
    /// Computed once when the value is built, so each Interpolate call reuses it; p = 0 gives the
    /// start and p = 1 the end bearing.
    /// </summary>
    private Bearing StartBearing { get; } = GeoLineExtensions.Measure(new RhumbLine(Centre, StartPoint), MeasureKind.Bearings).StartBearing;

    public GeoPoint Interpolate(double p) {
        var b = StartBearing + (ArcSize * p).Bearing();
        return RhumbLine.Measure.Move(Centre, b, Radius);
    }
}
