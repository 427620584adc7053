using System.Collections.Generic;
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Geo;

/// <summary>
/// Extensions to interrogate IGeoLine types specifically and generically using ILatLon interfaces.
/// </summary>
public static class GeoLineExtensions
{

    /// <summary>
    /// Splits the line approx half way along its length into two new lines
    /// </summary>
    public static void Split<TLine>(this TLine line, out Line first, out Line second) where TLine : IGeoLine => Split(line.ToLine(), out first, out second);

    /// <summary>
    /// Splits the line approx half way along its length into two new lines
    /// </summary>
    public static void Split(this Line line, out Line first, out Line second)
    {
        GeoPoint mid = line.Between();
        first = new Line(line.Measure, line.Start, mid);
        second = new Line(line.Measure, mid, line.End);
    }

    /// <summary>
    /// Returns an enumartion of Line type (in the supplied Measure) where each line's Start is connected to the 
    /// previous line's End
    /// </summary>
    public static IEnumerable<Line> AsGeoLines<TPoint>(this IEnumerable<TPoint> points, Measure measure) where TPoint : ILatLon
    {
        using IEnumerator<TPoint> e = points.GetEnumerator();
        if (!e.MoveNext()) yield break;
        // Each point is converted only once, because the end of one line is reused as the start of
        // the next.
        GeoPoint to = e.Current.ToGeoPoint();
        while (e.MoveNext())
        {
            GeoPoint from = to;
            to = e.Current.ToGeoPoint();
            yield return new Line(measure, from, to);
        }
    }

    /// <summary>
    /// Returns an enumartion of Rhumb Line type where each line's Start is connected to the 
    /// previous line's End
    /// </summary>
    public static IEnumerable<RhumbLine> AsRhumbLines<TPoint>(this IEnumerable<TPoint> points) where TPoint : ILatLon
    {
        using IEnumerator<TPoint> e = points.GetEnumerator();
        if (!e.MoveNext()) yield break;
        GeoPoint to = e.Current.ToGeoPoint();
        while (e.MoveNext())
        {
            GeoPoint from = to;
            to = e.Current.ToGeoPoint();
            yield return new RhumbLine(from, to);
        }
    }

    /// <summary>
    /// Returns an enumartion of type Great Circle Line type (form the Line statics) where each line's Start is connected to the 
    /// previous line's End
    /// </summary>
    public static IEnumerable<GreatCircle> AsGreatCircles<TPoint>(this IEnumerable<TPoint> points) where TPoint : ILatLon
    {
        using IEnumerator<TPoint> e = points.GetEnumerator();
        if (!e.MoveNext()) yield break;
        GeoPoint to = e.Current.ToGeoPoint();
        while (e.MoveNext())
        {
            GeoPoint from = to;
            to = e.Current.ToGeoPoint();
            yield return new GreatCircle(from, to);
        }
    }

    /// <summary>
    /// Return the IGeoSegment Type as a Line type
    /// </summary>
    public static Line ToLine<TLine>(this TLine line) where TLine : IGeoLine => line.ToLine(line.Measure);

    /// <summary>
    /// Return the IGeoSegment Type as a Line type using the identified Measure to define the geometry of its bounds.
    /// </summary>
    public static Line ToLine<TSegment>(this TSegment seg, Measure measure) where TSegment : IGeoSegment => measure.CreateLine(seg.Start, seg.End);

    /// <summary>
    /// Creates a Line (with supplied properties) from one point to another in the supplied coorindate system
    /// </summary>
    public static Line CreateLine(this Measure measure, GeoPoint start, GeoPoint end) => new Line(measure, start, end);

    /// <summary>
    /// Creates a Line (with supplied properties) from one point which is defined by a direction and distance in the nominated system
    /// </summary>
    /// <param name="measure">Measure (see static properties in class) to define the Measure of this Great Circle</param>
    /// <param name="start">GeoPoint to define the start point of the great circle</param>
    /// <param name="brg">Bearing in Angle type </param>
    /// <param name="distance">Distance in the identified Measure</param>
    public static Line CreateLine(this Measure measure, GeoPoint start, Bearing brg, Distance distance) => new Line(measure, start, measure.Move(start, brg, distance));

    /// <summary>
    /// Creates a Line (with supplied properties) from one ILatLon point to another in the supplied coorindate system.  Note that
    /// the ILatLon should not be altitude aware - use SPoint for that.
    /// </summary>
    public static Line CreateLine<TPoint>(this Measure measure, TPoint start, TPoint end) where TPoint : ILatLon => new Line(measure, start.ToGeoPoint(), end.ToGeoPoint());

    /// <summary>
    /// Distance between start and end points in the measure identified, which will normally be the coordinate system of the 
    /// points passed.
    /// </summary>
    public static Distance Length<TLine>(this TLine line) where TLine : IGeoLine => line.Length(line.Measure);
    /// <summary>
    /// Distance between start and end points in the measure identified, which will normally be the coordinate system of the 
    /// points passed.
    /// </summary>
    public static Distance Length<TSegment>(this TSegment segment, Measure measure) where TSegment : IGeoSegment => measure.Length(segment.Start, segment.End);
    /// <summary>
    /// Distance between start and end points in the measure identified, which will normally be the coordinate system of the 
    /// points passed.
    /// </summary>
    public static Distance Length<TPoint>(this Measure measure, TPoint start, TPoint end) where TPoint : ILatLon => measure.Length(start.ToGeoPoint(), end.ToGeoPoint());


    /// <summary>
    /// Provides a collection of measurements relating to the point, such as distances and bearings, that are defined by the system concerned.
    /// </summary>
    public static Measurement Measure<TLine>(this TLine line, MeasureKind measurement = MeasureKind.Everything) where TLine : IGeoLine => Measure<TLine>(line, line.Measure, measurement);
    /// <summary>
    /// Provides a collection of measurements relating to the point, such as distances and bearings, that are defined by the system concerned.
    /// </summary>
    public static Measurement Measure<TSegment>(this TSegment seg, Measure measure, MeasureKind measurement = MeasureKind.Everything) where TSegment : IGeoSegment => measure.GetMeasurement(seg.Start, seg.End, measurement);
    /// <summary>
    /// Provides a collection of measurements relating to the point, such as distances and bearings, that are defined by the system concerned.
    /// </summary>
    public static Measurement Measure<TPoint>(this Measure measure, TPoint start, TPoint end, MeasureKind measurement = MeasureKind.Everything) where TPoint : ILatLon => measure.GetMeasurement(start.ToGeoPoint(), end.ToGeoPoint(), measurement);

    /// <summary>
    /// A point mid-way between start and end on the system co-ordinate system.
    /// </summary>
    public static GeoPoint Between<TLine>(this TLine line) where TLine : IGeoLine => line.Between(line.Measure);
    /// <summary>
    /// A point mid-way between start and end on the system co-ordinate system.
    /// </summary>
    public static GeoPoint Between<TSegment>(this TSegment seg, Measure measure) where TSegment : IGeoSegment => measure.Between(seg.Start, seg.End);
    /// <summary>
    /// A point mid-way between start and end on the system co-ordinate system.
    /// </summary>
    public static GeoPoint Between<TPoint>(this Measure measure, TPoint start, TPoint end) where TPoint : ILatLon => measure.Between(start.ToGeoPoint(), end.ToGeoPoint());

    /// <summary>
    /// Provides a collection of measurements relating to the point, such as distances and bearings, that are defined by the systemclass.
    /// </summary>
    public static Bearing HeadingFrom<TPoint>(this Measure measure, TPoint start, TPoint end) where TPoint : ILatLon => measure.Measure(start, end, MeasureKind.Bearings).StartBearing;

    /// <summary>
    /// Provides a new point at distance away from start in the system measure identified
    /// </summary>
    public static GeoPoint Move<TPoint>(this Measure measure, TPoint start, Bearing bearing, Distance distance) where TPoint : ILatLon => measure.Move(start.ToGeoPoint(), bearing, distance);

    /// <summary>
    /// The closest approach between this line and an arbitrary point in the same coordinate system.
    /// While this may be theoretically generic, the Measure of the supplied point
    /// is not necessarily respected (expecially using rhumb lines).
    /// </summary>
    public static GeoPoint ClosestApproach<TLine, TPoint>(this TLine line, TPoint from) where TLine : IGeoLine where TPoint : ILatLon => line.Measure.ClosestApproach(from.ToGeoPoint(), line);
    /// <summary>
    /// BoundingBox
    /// </summary>
    public static CylRect BoundingBox<TLine>(this TLine line) where TLine : IGeoLine => line.BoundingBox(line.Measure);
    /// <summary>
    /// BoundingBox
    /// </summary>
    public static CylRect BoundingBox<TSegment>(this TSegment segment, Measure measure) where TSegment : IGeoSegment => measure.BoundingBox(segment.Start, segment.End);
    /// <summary>
    /// BoundingBox
    /// </summary>
    public static CylRect BoundingBox<TPoint>(this Measure measure, TPoint start, TPoint end) where TPoint : ILatLon => measure.BoundingBox(start.ToGeoPoint(), end.ToGeoPoint());
}
