/*
 * Checks great-circle and rhumb measures (length, bearings, moving, midpoints, bounding boxes,
 * closest approach), the line types built on them, dateline crossing, Douglas-Peucker
 * simplification, planar helpers over three point types, generic bounds, and rhumb arcs fitted
 * through three points. Every point is built through GeoPoint.FromGeodetic via P. The Near helper
 * asserts validity before comparing degrees, so an invalid result fails there rather than by
 * coincidence of its coordinates. Tests share only static read-only fixtures, so they may run in
 * any order. Tolerances reflect how each expected number was rounded.
 */
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.GeoPix;

namespace Zalvedor.Tests;

// Expected geodesic values from Vincenty on WGS84, rhumb values from meridian arc and isometric
// latitude on WGS84, both worked out independently of this library.
public class GeoMeasureTests
{
    /// <summary>
    /// Shared fixture pair: the geodesic values 343923.12 m, 148.0459 and 149.9514 degrees, and the
    /// rhumb values 343938.96 m and 149.013578 degrees used throughout all refer to London as start
    /// and Paris as end.
    /// </summary>
    static readonly GeoPoint London = GeoPoint.FromGeodetic(51.5074, -0.1278);
    static readonly GeoPoint Paris = GeoPoint.FromGeodetic(48.8566, 2.3522);

    /// <summary>
    /// Shorthand so InlineData degrees, latitude first and then longitude, become geodetic points.
    /// </summary>
    static GeoPoint P(double lat, double lon) => GeoPoint.FromGeodetic(lat, lon);

    /// <summary>
    /// Tolerance is in degrees; 1e-6 degrees of latitude is about 0.11 m on the ground.
    /// </summary>
    static void Near(GeoPoint p, double lat, double lon, double tol = 1e-6)
    {
        Assert.True(p.IsValid);
        Assert.Equal(lat, p.LatGeodetic.Degrees, tol);
        Assert.Equal(lon, p.Lon.Degrees, tol);
    }

    /// <summary>
    /// Attribute arguments cannot hold object references, so theories pass a name and this maps it
    /// to the singleton measure; any name other than "GC" gives the rhumb measure.
    /// </summary>
    static Measure M(string name) => name == "GC" ? Measure.GC : Measure.Rhumb;

    // Job 21: great-circle measure
    [Fact]
    public void GC_MeasurementGivesGeodesicLengthAndBearings()
    {
        // Deconstructs into distance, start bearing and end bearing; the end bearing is about 1.9
        // degrees greater than the start because a geodesic's azimuth changes along its path.
        var (d, b1, b2) = Measure.GC.GetMeasurement(London, Paris);
        Assert.Equal(343923.12, d.ToMetres(), 0.05);
        Assert.Equal(148.0459, b1.ToDegrees(), 1e-4);
        Assert.Equal(149.9514, b2.ToDegrees(), 1e-4);
        // The MeasureKind.Length overload must give the same distance as the full measurement.
        Assert.Equal(343923.12, Measure.GC.GetMeasurement(London, Paris, MeasureKind.Length).Distance.ToMetres(), 0.05);
        // Compared without tolerance, so identical points must give exactly Distance.Zero, not a
        // rounding residue.
        Assert.Equal(Distance.Zero, Measure.GC.Length(London, London));
    }

    /// <summary>
    /// Inverse of the measurement above: moving from London along the start bearing for the
    /// geodesic length must land on Paris, within 1e-5 degrees because the bearing and distance
    /// inputs are rounded.
    /// </summary>
    [Fact]
    public void GC_MoveFollowsTheGeodesic() =>
        Near(Measure.GC.Move(London, Bearing.FromDegrees(148.0459), Distance.FromMetres(343923.12)), 48.8566, 2.3522, 1e-5);

    [Fact]
    public void GC_BetweenIsTheGeodesicMidpoint()
    {
        // The geodesic from (50,-60) to (50,0) peaks at 54.00498N halfway.
        Near(Measure.GC.Between(P(50, -60), P(50, 0)), 54.00498, -30, 1e-4);
        // Identical ends must return a point equal to the input, compared with no tolerance.
        Assert.Equal(London, Measure.GC.Between(London, London));
        // On a very short segment the midpoint sits within 1e-7 degrees of the plain average, so
        // small spans must keep full precision.
        Near(Measure.GC.Between(P(10, 20), P(10.0001, 20.0001)), 10.00005, 20.00005, 1e-7);
        // Along the equator the geodesic is the equator itself, so the midpoint is at half the
        // longitude, 0.35.
        Near(Measure.GC.Between(P(0, 0), P(0, 0.7)), 0, 0.35, 3e-9);
    }

    /// <summary>
    /// Northern arcs bulge north, so south equals the endpoint latitude 50; the southern row
    /// mirrors that. The third row spans the antimeridian from 170 to -170, so west is 170 and east
    /// -170 rather than the smaller and larger longitude.
    /// </summary>
    [Theory]
    [InlineData(50, -60, 50, 0, 54.004979, 50)]
    [InlineData(-50, -60, -50, 0, -50, -54.004979)]
    [InlineData(50, 170, 50, -170, 50.432504, 50)]
    public void GC_BoundingBoxReachesTheVertexLatitude(double lat1, double lon1, double lat2, double lon2, double north, double south)
    {
        // The bulge is widened by 1%, so allow that much beyond the vertex.
        var box = Measure.GC.BoundingBox(P(lat1, lon1), P(lat2, lon2));
        // North may pass the vertex by up to 0.05 degrees but never fall short of it, and south
        // the same way downward.
        Assert.InRange(box.NorthGeodeticDegrees, north - 1e-6, north + 0.05);
        Assert.InRange(box.SouthGeodeticDegrees, south - 0.05, south + 1e-6);
        // West and east come straight from the start and end longitudes, in that order, even
        // across the dateline.
        Assert.Equal(lon1, box.WestDegrees, 1e-6);
        Assert.Equal(lon2, box.EastDegrees, 1e-6);
    }

    /// <summary>
    /// A meridian arc has no bulge, so its box is just its ends; as with the London-Paris rectangle
    /// further down, the expected rectangle lists the northern point first whichever order the
    /// measure was given.
    /// </summary>
    [Fact]
    public void GC_BoundingBoxOfAMeridianArcIsItsEnds() =>
        Assert.Equal(new CylRect(P(52, 0), P(50, 0)), Measure.GC.BoundingBox(P(50, 0), P(52, 0)));

    [Fact]
    public void GreatCircleLineUsesTheGCMeasure()
    {
        // Line.GreatCircle exposes its measure both through the IGeoLine interface property and,
        // after conversion to Line, through Line.Measure; both must be the same singleton.
        var gc = Line.GreatCircle(London, Paris);
        Assert.Same(Measure.GC, ((IGeoLine)gc).Measure);
        Assert.Equal(343923.12, gc.Length().ToMetres(), 0.05);
        // Measure() called as a method returns the full measurement, unlike the Measure property
        // read through the interface.
        Assert.Equal(149.9514, gc.Measure().EndBearing.ToDegrees(), 1e-4);
        // The implicit conversion to the general Line type must keep the great-circle measure.
        Line line = gc;
        Assert.Same(Measure.GC, line.Measure);
    }

    // Job 22: rhumb-line measure
    [Theory]
    [InlineData(50, -5, 40, -70, 5224929.40, 257.719648)]
    [InlineData(51.5074, -0.1278, 48.8566, 2.3522, 343938.96, 149.013578)]
    [InlineData(60, 0, 60, 10, 558000.02, 90)]
    [InlineData(30, 170, 40, -170, 2132459.93, 58.650872)]
    public void Rhumb_MeasurementGivesLengthAndConstantBearing(double lat1, double lon1, double lat2, double lon2, double metres, double brg)
    {
        // A rhumb line holds one bearing, so start and end bearings must both match. The
        // London-Paris row is 15.84 m longer than the geodesic, the 60N row runs due east along a
        // parallel, and the last row must take the 20-degree eastward span across 180 rather than
        // 340 degrees west.
        var (d, b1, b2) = Measure.Rhumb.GetMeasurement(P(lat1, lon1), P(lat2, lon2));
        Assert.Equal(metres, d.ToMetres(), 0.01);
        Assert.Equal(brg, b1.ToDegrees(), 1e-5);
        Assert.Equal(brg, b2.ToDegrees(), 1e-5);
    }

    /// <summary>
    /// Inverse of the measurement rows, with bearing and distance given to more digits so the end
    /// lands within 1e-7 degrees; the last row must wrap from 170 past 180 to -170.
    /// </summary>
    [Theory]
    [InlineData(50, -5, 257.7196484, 5224929.403, 40, -70)]
    [InlineData(60, 0, 90, 558000.016, 60, 10)]
    [InlineData(30, 170, 58.65087198, 2132459.930, 40, -170)]
    public void Rhumb_MoveReachesTheEnd(double lat, double lon, double brg, double metres, double lat2, double lon2) =>
        Near(Measure.Rhumb.Move(P(lat, lon), Bearing.FromDegrees(brg), Distance.FromMetres(metres)), lat2, lon2, 1e-7);

    /// <summary>
    /// On the 60N parallel 10 degrees is 558000 m, so half a turn is about 10.04e6 m; 11e6 m due
    /// east goes past it and the result must be flagged invalid rather than wrapped.
    /// </summary>
    [Fact]
    public void Rhumb_MoveBeyondHalfATurnOfLongitudeIsInvalid() =>
        Assert.False(Measure.Rhumb.Move(P(60, 0), Bearing.E, Distance.FromMetres(11e6)).IsValid);

    /// <summary>
    /// Latitude is halved in isometric terms and converted back, so 0 to 60N gives 35.30969 rather
    /// than 30. Rows on one parallel reduce to the longitude midpoint; the 45 to -135 row is
    /// exactly half a turn apart and expects -45.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 60, 0, 35.309690, 0)]
    [InlineData(0, 0, 60, 0.0001, 35.309690, 0.00005)]
    [InlineData(30, 170, 40, -170, 35.154766, 180)]
    [InlineData(40, 10, 40, 20, 40, 15)]
    [InlineData(40, 170, 40, -170, 40, 180)]
    [InlineData(40, 45, 40, -135, 40, -45)]
    public void Rhumb_BetweenIsTheMidpointInMeridionalLatitude(double lat1, double lon1, double lat2, double lon2, double lat, double lon)
    {
        // e.g. isometric latitude of 60N halved, back to geodetic: 35.30969N.
        var mid = Measure.Rhumb.Between(P(lat1, lon1), P(lat2, lon2));
        Assert.Equal(lat, mid.LatGeodetic.Degrees, 1e-5);
        // Longitudes are compared modulo 360 so 180 and -180 agree: with the difference d = 360,
        // (360 + 540) % 360 - 180 = 0, and with d = 0, 540 % 360 - 180 = 0.
        Assert.Equal(0, (mid.Lon.Degrees - lon + 540) % 360 - 180, 1e-6);
    }

    [Fact]
    public void RhumbLineUsesTheRhumbMeasure()
    {
        var rl = Line.Rhumb(London, Paris);
        // Line.Rhumb answers through its own Length and Measure methods, matching the rhumb
        // measurement of the same ends.
        Assert.Equal(343938.96, rl.Length().ToMetres(), 0.01);
        Assert.Equal(149.013578, rl.Measure().StartBearing.ToDegrees(), 1e-5);
        Line line = rl;
        Assert.Same(Measure.Rhumb, line.Measure);
        // A rhumb line has no bulge beyond its ends, so the box's north is London's latitude and
        // its east Paris's longitude.
        var box = rl.BoundingBox();
        Assert.Equal(51.5074, box.NorthGeodeticDegrees, 1e-6);
        Assert.Equal(2.3522, box.EastDegrees, 1e-6);
    }

    // Job 23: closest approach
    [Fact]
    public void GC_ClosestApproachOnAMeridian() =>
        // Geodesic distance from (51,1) to the meridian 0 is least at 51.00428N.
        Near(Measure.GC.ClosestApproach(P(51, 1), Measure.GC, P(50, 0), P(52, 0)), 51.0043, 0, 1e-4);

    /// <summary>
    /// CreateLine gives a line carrying the chosen measure, and its ClosestApproach uses that
    /// measure for both the distance and the line's shape; only on the meridian rows do the two
    /// answers differ, by 0.0043 degrees.
    /// </summary>
    [Theory]
    // A rhumb line meets a meridian at right angles along a parallel; the equator is a geodesic.
    [InlineData("Rhumb", 51, 1, 50, 0, 52, 0, 51, 0)]
    [InlineData("GC", 51, 1, 50, 0, 52, 0, 51.0043, 0)]
    [InlineData("GC", 10, 20, 0, 0, 0, 40, 0, 20)]
    [InlineData("Rhumb", 10, 20, 0, 0, 0, 40, 0, 20)]
    public void ClosestApproachOfALine(string measure, double lat, double lon, double lat1, double lon1, double lat2, double lon2, double eLat, double eLon) =>
        Near(M(measure).CreateLine(P(lat1, lon1), P(lat2, lon2)).ClosestApproach(P(lat, lon)), eLat, eLon, 1e-4);

    /// <summary>
    /// Mixed case: distance measured by rhumb onto a great-circle line, and the result follows the
    /// rhumb answer, latitude 51.
    /// </summary>
    [Fact]
    public void RhumbClosestApproachOntoAGreatCircle() =>
        Near(Measure.Rhumb.ClosestApproach(P(51, 1), Line.GreatCircle(P(50, 0), P(52, 0))), 51, 0, 1e-4);

    /// <summary>
    /// With both ends equal the line collapses to a point, and both measures must return exactly
    /// that point, compared without tolerance.
    /// </summary>
    [Theory]
    [InlineData("GC")]
    [InlineData("Rhumb")]
    public void ClosestApproachOfAZeroLengthLineIsItsPoint(string measure) =>
        Assert.Equal(P(50, 0), M(measure).ClosestApproach(P(51, 1), M(measure), P(50, 0), P(50, 0)));

    // Job 24: lines
    [Theory]
    [InlineData("GC")]
    [InlineData("Rhumb")]
    public void SplitHalvesTheLineInItsMeasure(string measure)
    {
        // Split must give two lines meeting at the measure's own midpoint, running from the
        // original start to the original end and keeping the original measure.
        var line = M(measure).CreateLine(London, Paris);
        line.Split(out var first, out var second);
        Assert.Equal(M(measure).Between(London, Paris), first.End);
        Assert.Equal(first.End, second.Start);
        Assert.Equal(London, first.Start);
        Assert.Equal(Paris, second.End);
        Assert.Same(M(measure), second.Measure);
        // The two halves must add up to the whole within 1 cm in both measures.
        Assert.Equal(line.Length().ToMetres(), first.Length().ToMetres() + second.Length().ToMetres(), 0.01);
        // Rhumb Between halves the meridional latitude, not the length.
        if (measure == "GC")
            Assert.Equal(first.Length().ToMetres(), second.Length().ToMetres(), 0.01);
    }

    [Fact]
    public void PointsBecomeConnectedLines()
    {
        // Three points make two consecutive lines, each starting where the previous one ended.
        var pts = new[] { London, Paris, P(45, 5) };
        // AsGeoLines takes the measure as an argument, while AsRhumbLines and AsGreatCircles fix
        // it.
        var gl = pts.AsGeoLines(Measure.Rhumb).ToList();
        var rl = pts.AsRhumbLines().ToList();
        var gc = pts.AsGreatCircles().ToList();
        Assert.Equal(2, gl.Count);
        Assert.Equal(2, rl.Count);
        Assert.Equal(2, gc.Count);
        Assert.Same(Measure.Rhumb, gl[0].Measure);
        Assert.Equal((London, Paris, Paris, P(45, 5)), (gl[0].Start, gl[0].End, gl[1].Start, gl[1].End));
        Assert.Equal((London, Paris, Paris, P(45, 5)), (rl[0].Start, rl[0].End, rl[1].Start, rl[1].End));
        Assert.Equal((London, Paris, Paris, P(45, 5)), (gc[0].Start, gc[0].End, gc[1].Start, gc[1].End));
        // One point or none gives no lines at all.
        Assert.Empty(new[] { London }.AsGreatCircles());
        Assert.Empty(Array.Empty<GeoPoint>().AsGeoLines(Measure.GC));
    }

    [Fact]
    public void LineExtensionsUseTheGivenMeasure()
    {
        // This overload builds the line by moving from London on a bearing for a distance, so its
        // End is computed, landing on Paris within 1e-5 degrees.
        var line = Measure.GC.CreateLine(London, Bearing.FromDegrees(148.0459), Distance.FromMetres(343923.12));
        Near(line.End, 48.8566, 2.3522, 1e-5);
        // A line made by great-circle move can still be measured by rhumb, giving the rhumb length
        // 343938.96 m rather than the geodesic one.
        Assert.Equal(343938.96, line.Length(Measure.Rhumb).ToMetres(), 0.01);
        Assert.Equal(149.013578, Measure.Rhumb.HeadingFrom(London, Paris).ToDegrees(), 1e-5);
        Assert.Equal(148.0459, Measure.GC.HeadingFrom(London, Paris).ToDegrees(), 1e-4);
        Assert.Equal(149.9514, line.Measure(Measure.GC).EndBearing.ToDegrees(), 1e-4);
        Assert.Equal(Measure.Rhumb.Between(line.Start, line.End), line.Between(Measure.Rhumb));
        Near(Measure.Rhumb.Move(London, Bearing.FromDegrees(149.013578), Distance.FromMetres(343938.96)), 48.8566, 2.3522, 1e-5);
        // Ends given in reverse order still give the same rectangle as London then Paris.
        Assert.Equal(new CylRect(London, Paris), Measure.Rhumb.BoundingBox(Paris, London));
        // Split on a rhumb line hands its measure on to the halves.
        Line.Rhumb(London, Paris).Split(out var r1, out _);
        Assert.Same(Measure.Rhumb, r1.Measure);
    }

    // Job 25: dateline crossing
    [Theory]
    [InlineData("Rhumb", 30, 170, 40, -170, CrossingDirection.East, 35.154766)]
    [InlineData("Rhumb", -20, -175, 10, 165, CrossingDirection.West, -12.698751)]
    [InlineData("GC", 30, 170, 40, -170, CrossingDirection.East, 35.724365)]
    [InlineData("GC", -20, -175, 10, 165, CrossingDirection.West, -12.981614)]
    public void DatelineCrossingLatitude(string measure, double lat1, double lon1, double lat2, double lon2, CrossingDirection dir, double lat)
    {
        // Each row crosses 180 degrees. The rhumb crossing latitude for 30,170 to 40,-170 equals
        // the rhumb midpoint, 35.154766, because 180 is exactly halfway in longitude and along a
        // rhumb line isometric latitude changes in step with longitude; the geodesic crosses
        // further north, at 35.724365.
        var line = M(measure).CreateLine(P(lat1, lon1), P(lat2, lon2));
        Assert.True(line.CrossesDateline());
        // The crossing splits the line at the antimeridian into a first part ending at End1 and a
        // second part starting at Start2.
        var x = line.GetDatelineCrossing();
        Assert.True(x.Crosses);
        Assert.Equal(dir, x.Direction);
        Assert.Equal(lat, x.CrossingLatitude, 1e-6);
        // Compared exactly: an eastward crossing ends the first part at +180 and starts the second
        // at -180, and a westward one the reverse.
        Assert.Equal(dir == CrossingDirection.East ? 180 : -180, x.End1.Lon.Degrees);
        Assert.Equal(dir == CrossingDirection.East ? -180 : 180, x.Start2.Lon.Degrees);
    }

    [Theory]
    [InlineData("Rhumb", 30, 10, 40, 20)]
    [InlineData("GC", 30, 170, 40, -5)]
    public void NoDatelineCrossing(string measure, double lat1, double lon1, double lat2, double lon2)
    {
        // The great-circle row runs from 170 to -5, 175 degrees westward against 185 eastward, so
        // the shorter way does not reach 180.
        var line = M(measure).CreateLine(P(lat1, lon1), P(lat2, lon2));
        Assert.False(line.CrossesDateline());
        Assert.False(line.GetDatelineCrossing().Crosses);
    }

    // Job 26: Douglas-Peucker
    static readonly Vector2D[] Peak =
        { new(0, 0), new(1, 0.9), new(2, 2), new(3, 0.9), new(4, 0) };

    [Fact]
    public void SimplifyKeepsOnlyPointsBeyondTolerance()
    {
        // (1,0.9) and (3,0.9) lie 0.0707 off the sides of the peak; (2,2) lies 2 off the base.
        var junk = new List<Vector2D>();
        var kept = new List<Vector2D>();
        // The callback form reports every input point to either the kept or the junk action; kept
        // points come out in input order with both ends included.
        DouglasPeucker.Simplify(Peak, 0.25, kept.Add, junk.Add);
        Assert.Equal(new[] { Peak[0], Peak[2], Peak[4] }, kept);
        Assert.Equal(new[] { Peak[1], Peak[3] }, junk);
        // The returning form: 0.004 is below both side offsets, so nothing is dropped, while 4.1
        // is beyond both the 0.0707 offsets and the peak's 2, so only the ends remain.
        Assert.Equal(Peak, DouglasPeucker.Simplify(Peak, 0.004));
        Assert.Equal(new[] { Peak[0], Peak[4] }, DouglasPeucker.Simplify(Peak, 4.1));
        // An empty input gives an empty result.
        Assert.Empty(DouglasPeucker.Simplify(Array.Empty<Vector2D>(), 1.0));
    }

    [Fact]
    public void SimplifyWithSelectorAndPixelMetric()
    {
        var named = Peak.Select((v, i) => (name: "p" + i, v)).ToList();
        // The selector overload simplifies arbitrary items through a projected vector and returns
        // the items themselves, here their names.
        Assert.Equal(new[] { "p0", "p2", "p4" }, DouglasPeucker.Simplify(named, n => n.v, 0.25).Select(n => n.name));
        var px = Peak.Select(v => new PixelPointF((float)v.X, (float)v.Y)).ToList();
        // For PixelPointF the distance metric is passed explicitly.
        var kept = DouglasPeucker.Simplify<PixelPointF>(px, DouglasPeucker.DistanceMetrics.PixelPoint, 0.5);
        Assert.Equal(new[] { px[0], px[2], px[4] }, kept);
        // A single point is returned as it is.
        Assert.Single(DouglasPeucker.Simplify(new[] { new Vector2D(1, 1) }, 1.0));
    }

    // A caller's vector whose Components is its own stored array.
    sealed record StoredVector(double[] Components) : IVector<double>;

    [Fact]
    public void SimplifyLeavesACallersStoredComponentsUnchanged()
    {
        // Every point is kept here, so the result equals the input by value; the check after it
        // proves Simplify wrote nothing into the caller's Components array.
        var pts = new[] { new StoredVector([0, 0]), new([5, 0.1]), new([1, 0.6]), new([10, 0]) };
        Assert.Equal(pts, DouglasPeucker.Simplify(pts, 0.25));
        Assert.Equal(new[] { 0.0, 0.0 }, pts[0].Components);
    }

    [Fact]
    public void SimplifyKeepsTheCornersOfAClosedRing()
    {
        // First and last points coincide, so the first chord has zero length, yet all four corners
        // must come back for both the vector and the pixel forms.
        var ring = new[] { new Vector2D(0, 0), new(10, 0), new(10, 10), new(0, 10), new(0, 0) };
        Assert.Equal(ring, DouglasPeucker.Simplify(ring, 1.0));
        var px = ring.Select(v => new PixelPointF((float)v.X, (float)v.Y)).ToList();
        Assert.Equal(px, DouglasPeucker.Simplify<PixelPointF>(px, DouglasPeucker.DistanceMetrics.PixelPoint, 1.0));
    }

    [Theory]
    [InlineData(1, 1, 1, 1)]
    [InlineData(3, 1, 1, 2)]
    [InlineData(-1, 0, 0, 1)]
    public void DistanceMetricsLineAndSegment(double x, double y, double toLine, double toSegment)
    {
        // The tuple overload measures to the infinite line and the Vector2D overload to the
        // segment. For (3,1) against (0,0)-(2,0) the line gives 1 squared, 1, while the segment's
        // nearest point is (2,0), giving 2; for (-1,0) the point lies on the line, 0, but 1 beyond
        // the segment's start.
        Assert.Equal(toLine, DouglasPeucker.DistanceMetrics.SquaredEuclideanDistance((x, y), (0, 0), (2, 0)), 1e-12);
        Assert.Equal(toSegment, DouglasPeucker.DistanceMetrics.SquaredEuclideanDistance(new Vector2D(x, y), new Vector2D(0, 0), new Vector2D(2, 0)), 1e-12);
    }

    // Job 27: planes
    static readonly ProjectedPointD[] Square = { new(0, 0), new(4, 0), new(4, 4), new(0, 4) };
    static ProjectedPointD Q(double x, double y) => new(x, y);

    [Theory]
    [InlineData(2, 2, true)]
    [InlineData(5, 2, false)]
    [InlineData(2, -0.5, false)]
    [InlineData(0.1, 3.9, true)]
    public void PointInPolygon(double x, double y, bool inside)
    {
        // The square is given open, then closed by repeating its first vertex; both must give the
        // same answer. No row lies on an edge.
        Assert.Equal(inside, ProjectedPlane.Instance.PointInPolygon(Q(x, y), Square));
        Assert.Equal(inside, ProjectedPlane.Instance.PointInPolygon(Q(x, y), Square.Append(Square[0])));
    }

    [Fact]
    public void PlaneSignedAreaWithOrientation()
    {
        // Counter-clockwise with y up is negative.
        Assert.Equal(-16, ProjectedPlane.Instance.SignedArea(Square), 1e-9);
        // Reversing the vertex order flips the sign but keeps the 16 of the 4 by 4 square.
        Assert.Equal(16, ProjectedPlane.Instance.SignedArea(Square.Reverse()), 1e-9);
    }

    [Fact]
    public void PlaneCentroid()
    {
        var plane = ProjectedPlane.Instance;
        // Triangle (0,0), (6,0), (0,3) has its centroid at the vertex mean, (2,1).
        var c = plane.Centroid(new[] { Q(0, 0), Q(6, 0), Q(0, 3) });
        Assert.Equal((2.0, 1.0), (c.x, c.y));
        // Collinear points fall back to the midpoint of the ends.
        var m = plane.Centroid(new[] { Q(0, 0), Q(1, 1), Q(4, 4) });
        Assert.Equal((2.0, 2.0), (m.x, m.y));
    }

    [Fact]
    public void PlanePolylineLengthInterpolateAndMidpoint()
    {
        var plane = ProjectedPlane.Instance;
        var pts = new[] { Q(0, 0), Q(3, 4), Q(3, 10) };
        // Segment lengths 5 (a 3-4-5 step) and 6 add to 11.
        Assert.Equal(11, plane.PolylineLength(pts), 1e-12);
        // Distance 8 passes the first segment's 5 and goes 3 along the second, giving (3,7); 20 is
        // past the end and stops at the last point.
        var p = plane.Interpolate(pts, 8);
        Assert.Equal((3.0, 7.0), (p.x, p.y));
        var end = plane.Interpolate(pts, 20);
        Assert.Equal((3.0, 10.0), (end.x, end.y));
        // The midpoint is at half the length, 5.5: 0.5 into the second segment, (3,4.5).
        var mid = plane.Midpoint(pts);
        Assert.Equal((3.0, 4.5), (mid.x, mid.y));
        Assert.Equal(5, plane.Distance(Q(0, 0), Q(3, 4)), 1e-12);
    }

    [Fact]
    public void MidpointOfAStationaryTrackIsItsPoint()
    {
        // Every segment has zero length, and the midpoint must still be the shared point.
        var mid = ProjectedPlane.Instance.Midpoint(new[] { Q(1, 1), Q(1, 1), Q(1, 1) });
        Assert.Equal((1.0, 1.0), (mid.x, mid.y));
    }

    [Fact]
    public void PlaneIntersectDistanceAndParallel()
    {
        var plane = ProjectedPlane.Instance;
        // The diagonals cross at (1,1); the next pair both have slope 1, so Intersect returns
        // false.
        Assert.True(plane.Intersect((Q(0, 0), Q(2, 2)), (Q(0, 2), Q(2, 0)), out var x));
        Assert.Equal((1.0, 1.0), (x.x, x.y));
        Assert.False(plane.Intersect((Q(0, 0), Q(2, 2)), (Q(0, 1), Q(2, 3)), out _));
        // StrictIntersect returns (5,0) even though it lies beyond the first segment's end at x 1,
        // so here the segments act as infinite lines.
        var s = plane.StrictIntersect((Q(0, 0), Q(1, 0)), (Q(5, -1), Q(5, 1)));
        Assert.Equal((5.0, 0.0), (s.x, s.y));
        Assert.Equal(5, plane.DistanceFromPointToLine(Q(2, 5), (Q(0, 0), Q(4, 0))), 1e-12);
        // Offsetting by 2 moves both ends 2 away from the line and keeps the 3-4-5 segment length
        // 5; the -2 copy lies on the other side, so the two copies are 4 apart.
        var (a, b) = plane.CreateParallelLine(2, (Q(1, 1), Q(4, 5)));
        Assert.Equal(2, plane.DistanceFromPointToLine(a, (Q(1, 1), Q(4, 5))), 1e-12);
        Assert.Equal(2, plane.DistanceFromPointToLine(b, (Q(1, 1), Q(4, 5))), 1e-12);
        Assert.Equal(5, plane.Distance(a, b), 1e-12);
        Assert.Equal(4, plane.Distance(a, plane.CreateParallelLine(-2, (Q(1, 1), Q(4, 5))).Item1), 1e-12);
        // Positive distance is to the right of the direction of travel.
        var (r0, r1) = plane.CreateParallelLine(2, (Q(0, 0), Q(10, 0)));
        Assert.Equal((0.0, -2.0, 10.0, -2.0), (r0.x, r0.y, r1.x, r1.y));
    }

    [Fact]
    public void GeoAndPixelPlanesMapTheirAxes()
    {
        // GeoPlane x is longitude, y latitude.
        var g = GeoPlane.Instance.Interpolate(new[] { SPoint.FromDegs(10, 0), SPoint.FromDegs(10, 8) }, 2);
        Assert.Equal((10.0, 2.0), (g.GeodeticLatDegs, g.LonDegs));
        // The polygon spans latitude 0 to 2 and longitude 0 to 4, which contains latitude 1,
        // longitude 3.
        Assert.True(GeoPlane.Instance.PointInPolygon(SPoint.FromDegs(1, 3),
            new[] { SPoint.FromDegs(0, 0), SPoint.FromDegs(0, 4), SPoint.FromDegs(2, 4), SPoint.FromDegs(2, 0) }));
        // PixelPlane gives the same triangle centroid, (2,1), as a PixelPointF.
        var px = new PixelPlane().Centroid(new[] { new PixelPointF(0, 0), new PixelPointF(6, 0), new PixelPointF(0, 3) });
        Assert.Equal(new PixelPointF(2, 1), px);
    }

    // Job 28: bounds
    static readonly Bounds<ProjectedPointD> Box = new(stackalloc[] { Q(10, 0), Q(0, 10), Q(3, 3) });

    [Fact]
    public void ProjectedBoundsOperations()
    {
        // The bounds of (10,0), (0,10) and (3,3) run from (0,0) to (10,10).
        Assert.Equal((0.0, 0.0, 10.0, 10.0), (Box.Min.x, Box.Min.y, Box.Max.x, Box.Max.y));
        // Clamp keeps the overlap with the other bounds: x 5 to 10, y 0 to 8.
        var c = Box.Clamp(new Bounds<ProjectedPointD>(Q(5, -5), Q(20, 8)));
        Assert.Equal((5.0, 0.0, 10.0, 8.0), (c.Min.x, c.Min.y, c.Max.x, c.Max.y));
        // Expand grows each side by the given x and y: 1 and 2.
        var e = Box.Expand(Q(1, 2));
        Assert.Equal((-1.0, -2.0, 11.0, 12.0), (e.Min.x, e.Min.y, e.Max.x, e.Max.y));
        Assert.Equal((5.0, 5.0), (Box.Centre.x, Box.Centre.y));
        // Within counts points on the edge as inside.
        Assert.True(Box.Within(Q(10, 10)));
        Assert.False(Box.Within(Q(10.1, 5)));
        var pts = new[] { Q(-5, 5), Q(15, 20), Q(3, 3), Q(double.PositiveInfinity, double.NegativeInfinity) };
        // Clip moves each array element in place onto the box, infinities included: positive
        // infinity x goes to 10 and negative infinity y to 0.
        Box.Clip(pts);
        Assert.Equal(new[] { Q(0, 5), Q(10, 10), Q(3, 3), Q(10, 0) }, pts);
    }

    [Theory]
    [InlineData(10, 10, 12, 12, true)]
    [InlineData(-5, -5, 20, 20, true)]
    [InlineData(2, 2, 3, 3, true)]
    [InlineData(11, 0, 12, 1, false)]
    [InlineData(0, 11, 1, 12, false)]
    public void BoundsIntersect(double x0, double y0, double x1, double y1, bool expected)
    {
        // Touching only at the corner (10,10) counts as intersecting; the other rows enclose, are
        // enclosed, or sit just outside on one axis. The same rows are checked on PixelPointF
        // bounds.
        Assert.Equal(expected, Box.Intersects(new Bounds<ProjectedPointD>(Q(x0, y0), Q(x1, y1))));
        var pb = new Bounds<PixelPointF>(new PixelPointF(0, 0), new PixelPointF(10, 10));
        Assert.Equal(expected, pb.Intersects(new Bounds<PixelPointF>(new PixelPointF((float)x0, (float)y0), new PixelPointF((float)x1, (float)y1))));
    }

    [Fact]
    public void BoundsTransformUsesAllCornersAndPixelBounds()
    {
        // A shear moves the side corners (0,10) and (10,0) outside the diagonal's box.
        var t = Box.Transform(p => new PixelPointF((float)(p.x - p.y), (float)(p.x + p.y)));
        Assert.Equal((new PixelPointF(-10, 0), new PixelPointF(10, 20)), (t.Min, t.Max));
        Assert.Equal(new PixelPointF(0, 10), t.Centre);
        var pt = new PixelPointF(30, -4);
        // Clip by ref moves (30,-4) onto the nearest edge, (10,0).
        t.Clip(ref pt);
        Assert.Equal(new PixelPointF(10, 0), pt);
        Assert.True(t.Within(new PixelPointF(-10, 20)));
        var e = t.Expand(new PixelPointF(1, 2));
        Assert.Equal((new PixelPointF(-11, -2), new PixelPointF(11, 22)), (e.Min, e.Max));
    }

    // Job 29: rhumb arcs
    [Theory]
    // Points 10 km by rhumb from the centre at bearings 30, 90 and 150, or 150, 90, 30.
    [InlineData(50, 0, 50.077859107, 0.069795533, 50, 0.139478274, 49.922139842, 0.069682905, 120)]
    [InlineData(50, 0, 49.922139842, 0.069682905, 50, 0.139478274, 50.077859107, 0.069795533, -120)]
    [InlineData(-20, 179.95, -19.921770942, 179.997767856, -20, -179.954440722, -20.078228368, 179.997791459, 120)]
    public void RhumbArcThroughThreePoints(double cLat, double cLon, double aLat, double aLon, double bLat, double bLon, double eLat, double eLon, double sweep)
    {
        // From3Points fits the arc through start, middle and end; the sweep sign follows the turn,
        // +120 for bearings 30 to 150 clockwise and -120 for the reverse order. The third row
        // crosses the antimeridian.
        var arc = RhumbArc.From3Points(P(aLat, aLon), P(bLat, bLon), P(eLat, eLon));
        Assert.True(arc.IsValid);
        Near(arc.Centre, cLat, cLon, 1e-6);
        Assert.Equal(10000, arc.Radius.ToMetres(), 0.1);
        Assert.Equal(sweep, arc.ArcSize.Degrees, 1e-3);
        // Arc length is radius times sweep in radians: 10000 x 2pi/3, about 20944 m.
        Assert.Equal(10000 * 2 * Math.PI / 3, arc.ArcLength.ToMetres(), 0.5);
        // The interpolation parameter runs 0 to 1 along the arc, and 0.5 lands on the middle point
        // because it sits at the middle bearing.
        var interp = arc.GetInterpolation();
        Near(interp.Interpolate(0), aLat, aLon, 1e-6);
        Near(interp.Interpolate(0.5), bLat, bLon, 1e-6);
        Near(interp.Interpolate(1), eLat, eLon, 1e-6);
    }

    /// <summary>
    /// Three identical points define no circle, so the arc must be invalid.
    /// </summary>
    [Fact]
    public void RhumbArcOfOnePointIsInvalid() =>
        Assert.False(RhumbArc.From3Points(P(50, 0), P(50, 0), P(50, 0)).IsValid);
}
