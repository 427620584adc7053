/*
 * Determines whether a geographic line crosses the ±180° meridian and, if so, at what latitude. A
 * longitude difference of 180° or more between the line's start and end is taken as a crossing.
 * Rhumb lines are solved in closed form as a straight line in longitude and meridional latitude,
 * while other measures are narrowed down by repeatedly splitting the line. The resulting struct
 * records the direction and latitude and supplies the two points on either side of the dateline
 * where the line is cut.
 */
namespace Zalvedor.Core.Geo;


public readonly struct DatelineCrossing
{
    public DatelineCrossing(CrossingDirection direction, double crossingLatitude)
    {
        Direction = direction;
        CrossingLatitude = crossingLatitude;
    }

    public CrossingDirection Direction { get; }
    public double CrossingLatitude { get; }

    public bool Crosses => Direction != CrossingDirection.None;
    /// <summary>
    /// An eastward crossing ends its first piece at longitude 180, and the second piece starts at
    /// -180. A westward crossing does the reverse.
    /// </summary>
    public GeoPoint End1 => GeoPoint.FromGeodetic(CrossingLatitude, Direction == CrossingDirection.East ? 180 : -180);
    public GeoPoint Start2 => GeoPoint.FromGeodetic(CrossingLatitude, Direction == CrossingDirection.East ? -180 : 180);
}

public static class DatelineExtensions
{
    public static DatelineCrossing FindDatelineCrossingIterative<TLine>(TLine tline) where TLine : IGeoLine
    {
        // Subtracts end from start, so a start of 170° and an end of -170° give 340°, which is
        // classed East.
        var dLon = (tline.Start.Lon - tline.End.Lon).Degrees;
        if (Math.Abs(dLon) < 180)
        {
            return new DatelineCrossing();
        }

        var line = tline.ToLine();

        // A difference of exactly 180 is classed West, and it also fails the loop condition, so it
        // returns the default crossing.
        var direction = dLon > 180 ? CrossingDirection.East : CrossingDirection.West;

        // dLon is not changed inside the loop, so the loop ends only through one of its returns.
        while (Math.Abs(dLon) > 180)
        {
            var gp = line.Between();
            var startLat = line.Start.LatGeodetic.Degrees;
            var endLat = line.End.LatGeodetic.Degrees;
            var latm = gp.LatGeodetic.Degrees;
            var lon = gp.Lon.Abs().Degrees;
            if (Math.Abs(lon - 180) < 1e-7)
            {
                // start or end on the dateline.
                return new DatelineCrossing(direction, latm);
            }

            var l1 = Math.Abs(endLat - startLat);
            var l2 = Math.Abs(latm - startLat);
            var l3 = Math.Abs(latm - endLat);
            // Stops once the start, end and split point all share a latitude within 1e-7 degrees,
            // for example a line along the equator.
            if (l1 < 1e-7 && l2 < 1e-7 && l3 < 1e-7)
            {
                // split points are identical, probably any of the results will do, but
                // we must terminate.
                return new DatelineCrossing(direction, latm);
            }

            // Keeps whichever half has ends on opposite sides of the dateline by longitude sign.
            // With a start at 170° and a split point at -175°, the signs differ and start..gp is
            // kept.
            var useFirst = Math.Sign(line.Start.Lon.Degrees) != Math.Sign(gp.Lon.Degrees);
            line = GeoLineExtensions.CreateLine(
                line.Measure,
                useFirst ? line.Start : gp,
                useFirst ? gp : line.End
            );
        }

        return new DatelineCrossing();
    }


    public static DatelineCrossing GetRhumbDatelineCrossing(GeoPoint from, GeoPoint to, double dLon)
    {
        var direction = dLon > 180.0 ? CrossingDirection.East : CrossingDirection.West;
        // The loxodrome line appears as a straight line in Meridional Latitude space, so we use that to determine the dateline crossing.
        // Longitude is always in the range -180 to 180.
        // A rhumb line always increases in longitude as it moves from start to end, even if it wraps around the antimeridian.
        var shiftedTargetLon = MathX.Rad(direction == CrossingDirection.East ? 180.0 : -180.0);
        ProjectedPointD p1 = new(from.Lon.Radians, from.LatMeridional.Radians);
        ProjectedPointD p2 = new(
            to.Lon.Radians + 2 * shiftedTargetLon,
            to.LatMeridional.Radians);
        // p3 and p4 form a vertical segment at the dateline, long enough in meridional latitude to
        // meet the line. The boolean result of Intersect is discarded.
        ProjectedPointD p3 = new(shiftedTargetLon, 1000);
        ProjectedPointD p4 = new(shiftedTargetLon, -1000);
        _ = ProjectedPlane.Instance.Intersect((p1, p2), (p3, p4), out var intersection);
        // Converts the meridional y back to geodetic latitude in degrees.
        var latAtCrossing = GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(MathX.Deg(intersection.y));
        return new DatelineCrossing(direction, latAtCrossing);
    }

    public static DatelineCrossing GetDatelineCrossing<TLine>(this TLine line)
        where TLine : IGeoLine
    {
        var dLon = (line.Start.Lon - line.End.Lon).Degrees;
        if (Math.Abs(dLon) < 180)
        {
            return new DatelineCrossing();
        }


        return line.Measure == Measure.Rhumb
            ? GetRhumbDatelineCrossing(line.Start, line.End, dLon)
            : FindDatelineCrossingIterative(line);
    }

    /// <summary>
    /// Uses the same &gt;= 180 threshold that GetDatelineCrossing applies before it computes a
    /// crossing.
    /// </summary>
    public static bool CrossesDateline<TLine>(this TLine line)
        where TLine : IGeoLine
    {
        var delLon = line.Start.Lon.Degrees - line.End.Lon.Degrees;
        return Math.Abs(delLon) >= 180;
    }
 
}
