namespace Zalvedor.Core.Geo;

/// <summary>
/// Static factory and (optional) convenience statics to support the simple creation Line types
/// </summary>
public readonly struct Line : IGeoLine, IGeoSegment
{
    /// <summary>
    /// Create a new line using the specified Measure to define the geometry of the line and its bounds
    /// </summary>
    public Line(Measure measure, GeoPoint start, GeoPoint end)
    {
        Measure = measure;
        Start = start;
        End = end;
    }

    #region Properties

    /// <summary>
    /// The Measure used to define the geometry of the line and its bounds
    /// </summary>
    public Measure Measure { get; }
    public GeoPoint Start { get; }
    public GeoPoint End { get; }
    #endregion

    #region Factory and conversion methods

    /// <summary>
    /// Create a rhumb line in the principal earth coordinate system between 2 points
    /// </summary>
    public static RhumbLine Rhumb(GeoPoint start, GeoPoint end) => new RhumbLine(start, end);

    /// <summary>
    /// Create a great circle between two points in the principal coordinate system
    /// </summary>
    public static GreatCircle GreatCircle(GeoPoint start, GeoPoint end) => new GreatCircle(start, end);

    /// <summary>
    /// Conversions go through ToLine, so the Line takes the source type's own Measure.
    /// </summary>
    public static implicit operator Line(RhumbLine rhumbLine) => rhumbLine.ToLine();
    public static implicit operator Line(GreatCircle gc) => gc.ToLine();
    #endregion

    /// <summary>
    /// Returns a description of a line of the given measure between two points
    /// </summary>
    internal static string ToString<T>(Measure measure, T from, T to) where T : ILatLon => $"{measure} line from {from.ToString("DM6")} to {to.ToString("DM6")}";

    internal static string ToString<TLine>(TLine line) where TLine : IGeoLine => ToString(line.Measure, line.Start, line.End);

    /// <summary>
    /// Override of the default ToString method returns a string supplied wth the format information
    /// </summary>
    public override string ToString() => ToString(this);
}

/// <summary>
/// A great-circle segment whose Measure is always the GC measure and is not stored per instance.
/// </summary>
public readonly struct GreatCircle : IGeoLine, IGeoSegment
{
    public static Measure Measure => Zalvedor.Core.Geo.Measure.GC;
    public GreatCircle(GeoPoint start, GeoPoint end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// The explicit interface member lets generic IGeoLine code see the static Measure.
    /// </summary>
    Measure IGeoLine.Measure => Measure;
    public GeoPoint Start { get; }
    public GeoPoint End { get; }

    /// <summary>
    /// Override of the default ToString method returns a string supplied wth the format information
    /// </summary>
    public override string ToString() => Line.ToString(this);
}
