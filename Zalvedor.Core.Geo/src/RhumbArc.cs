/*
 * Describes an arc about a centre measured with rhumb lines: its end points, radius and signed
 * sweep, where a positive sweep is clockwise. From3Points fits the centre from start, middle and
 * end points, using the middle of their bounding box as a local origin. Each pass takes a planar
 * centre in degree offsets from that origin, measures rhumb distances from it to the three
 * original points and shifts working copies of the points by their deviation from the mean radius.
 * This repeats until the summed deviation is small enough or 40 passes are spent.
 */
namespace Zalvedor.Core.Geo;

public readonly record struct RhumbArc(GeoPoint Centre, GeoPoint StartPoint, GeoPoint EndPoint, Distance Radius, Angle ArcSize) {
    /// <summary>
    /// The end points are not checked; a zero sweep or non-positive radius makes the arc invalid.
    /// </summary>
    public bool IsValid => ArcSize.IsValid && ArcSize.Abs() > Angle.Zero && Centre.IsValid && Radius.IsValid && Radius > Distance.Zero;
    /// <summary>
    /// Radius times the absolute sweep in radians, so a 10 nm radius over 90° gives about 15.7 nm.
    /// </summary>
    public Distance ArcLength => Radius * ArcSize.Abs().Radians;
    public RhumbArcInterpolation GetInterpolation() => new(this);

    public static RhumbArc From3Points(GeoPoint a, GeoPoint b, GeoPoint c) {
        // The success flag is discarded, so a failed fit returns whatever values the search had
        // reached.
        _ = CentreOfSmallCircle(a, b, c, out var centre, out var radius, out var arcSize, out var _);
        return new RhumbArc(centre, a, c, radius, arcSize);
    }

    /// <summary>
    /// 1/6000 nautical mile, about 0.31 m; rhumb segments shorter than this count as coincident
    /// points.
    /// </summary>
    static readonly Distance s_dist100thSecond = new(1.0 / 60 / 100, Distance.Units.NauticalMiles);
    /// <summary>
    /// Forces the sweep's sign to match the direction: clockwise −90° becomes 270°, anticlockwise
    /// 90° becomes −270°, and a zero sweep becomes a full turn of ±360°.
    /// </summary>
    private static Angle NormaliseAngleSign(bool clockwise, Angle sweepAngle) {
        if (sweepAngle == Angle.Zero) {
            return clockwise ? Angle.FromDegrees(360) : Angle.FromDegrees(-360);
        }

        if (clockwise) {
            if (sweepAngle < Angle.Zero) {
                sweepAngle = Angle.FromRadians(2 * Math.PI + sweepAngle.Radians);
            }
        }
        else if (sweepAngle > Angle.Zero) {
            sweepAngle = -Angle.FromRadians(2 * Math.PI - sweepAngle.Radians);
        }

        return sweepAngle;
    }

    static bool CentreOfSmallCircle(GeoPoint cllStart, GeoPoint cllThirdPointOnArc, GeoPoint cllEnd, out GeoPoint cllCentre, out Distance radius, out Angle arcSize, out Distance error) {
        var bClockwise = true;
        radius = Distance.Invalid;
        arcSize = Angle.Invalid;
        cllCentre = GeoPoint.Invalid;
        error = Distance.Zero;
        //  calculate an approximate centre
        var cll1 = cllStart;
        var cll2 = cllThirdPointOnArc;
        var cll3 = cllEnd;
        // The union of the three pairwise boxes is the box around all three points; its centre
        // becomes the origin for the planar offsets.
        var rect = new CylRect(new SPoint(cll1), new SPoint(cll2));
        var r2 = new CylRect(new SPoint(cll2), new SPoint(cll3));
        rect = rect.Union(ref r2);
        r2 = new(new SPoint(cll3), new SPoint(cll1));
        rect = rect.Union(ref r2);
        var cllApproxCentre = rect.Centre.ToGeoPoint();
        var dLonCentre = cllApproxCentre.Lon.Degrees;
        var dLatCentre = cllApproxCentre.LatGeocentric.Degrees;
        var cllPara1Trial1 = cllStart;
        var cllPara2Trial1 = cllThirdPointOnArc;
        var cllPara3Trial1 = cllEnd;
        for (var i = 0; i < 40; ++i) {
            if (!CalculateApproxCentre(out cllCentre, ref bClockwise, cllPara1Trial1, cllPara2Trial1, cllPara3Trial1, dLonCentre, dLatCentre)) {
                return false;
            }

            var rhmb = GeoLineExtensions.Measure(new RhumbLine(cllCentre, cllStart), MeasureKind.Everything);
            var rhmb2 = GeoLineExtensions.Measure(new RhumbLine(cllCentre, cllThirdPointOnArc), MeasureKind.Everything);
            var rhmb3 = GeoLineExtensions.Measure(new RhumbLine(cllCentre, cllEnd), MeasureKind.Everything);
            // The radius is the mean of the three rhumb distances, and the error is the sum of
            // each distance's absolute deviation from that mean.
            radius = (rhmb.Distance + rhmb2.Distance + rhmb3.Distance) / 3;
            var dist1 = rhmb.Distance - radius;
            var dist2 = rhmb2.Distance - radius;
            var dist3 = rhmb3.Distance - radius;
            // The sweep is the bearing change from the centre-to-start line to the centre-to-end
            // line, with its sign set by the triangle's orientation.
            arcSize = NormaliseAngleSign(bClockwise, (rhmb3.StartBearing - rhmb.StartBearing).ToAngle());
            error = dist1.Abs() + dist2.Abs() + dist3.Abs();


            // The allowed error loosens with passes: 1 cm for the first four, 10 cm for the next
            // three and 1 m after that.
            if (error < new Distance(i < 4 ? 0.01 : i < 7 ? 0.1 : 1, Distance.Units.Metres)) {
                return true;
            }

            // Only the working copies move, each along its centre-to-point bearing by its signed
            // deviation; the original points are still what is measured on every pass.
            cllPara1Trial1 = RhumbLine.Measure.Move(cllPara1Trial1, rhmb.EndBearing, dist1);
            cllPara2Trial1 = RhumbLine.Measure.Move(cllPara2Trial1, rhmb2.EndBearing, dist2);
            cllPara3Trial1 = RhumbLine.Measure.Move(cllPara3Trial1, rhmb3.EndBearing, dist3);
        }

        return false;
    }

    /// <summary>
    /// Finds where two perpendicular bisectors meet in a flat plane of degree offsets from the
    /// origin: one through the rhumb midpoint of points one and two, one through that of points two
    /// and three. Longitudes are first unwrapped around the origin so that segments crossing ±180°
    /// stay continuous.
    /// </summary>
    private static bool CalculateApproxCentre(out GeoPoint cllCentre, ref bool bClockwise, GeoPoint cll1, GeoPoint cll2, GeoPoint cll3, double dLonCentre, double dLatCentre) {
        cllCentre = GeoPoint.FromGeodetic(-200, -200);
        var rhmb1 = new RhumbLine(cll1, cll2);
        var m1 = GeoLineExtensions.Measure(rhmb1, MeasureKind.Everything);
        var cllRhumb1Mid = RhumbLine.Measure.Move(rhmb1.Start, m1.StartBearing, m1.Distance * 0.5);
        var rhmb2 = new RhumbLine(cll2, cll3);
        var m2 = GeoLineExtensions.Measure(rhmb2, MeasureKind.Everything);
        var cllRhumb2Mid = RhumbLine.Measure.Move(rhmb2.Start, m2.StartBearing, m2.Distance * 0.5);
        var dXm1 = NormLongitude(cll1.Lon.Degrees, dLonCentre) - dLonCentre;
        var dYm1 = cll1.LatGeodetic.Degrees - dLatCentre;
        var dXm2 = NormLongitude(cll2.Lon.Degrees, dLonCentre) - dLonCentre;
        var dYm2 = cll2.LatGeodetic.Degrees - dLatCentre;
        var dXm3 = NormLongitude(cll3.Lon.Degrees, dLonCentre) - dLonCentre;
        var dYm3 = cll3.LatGeodetic.Degrees - dLatCentre;
        var dXp1 = NormLongitude(cllRhumb1Mid.Lon.Degrees, dLonCentre) - dLonCentre;
        var dYp1 = cllRhumb1Mid.LatGeodetic.Degrees - dLatCentre;
        var dXp2 = NormLongitude(cllRhumb2Mid.Lon.Degrees, dLonCentre) - dLonCentre;
        var dYp2 = cllRhumb2Mid.LatGeodetic.Degrees - dLatCentre;
        var d = (dXm1 - dXm2) * (dYm3 - dYm2) - (dXm3 - dXm2) * (dYm1 - dYm2);

        // Near-collinear points get special cases. If both segments are shorter than the
        // threshold, there is no centre. If one is short, the midpoint of the other is the centre.
        // If the first and third points coincide, the middle point is taken as opposite the start,
        // so the first midpoint is the centre. Any other collinear case fails.
        if (Math.Abs(d) < 1E-10) {
            if (m1.Distance < s_dist100thSecond && m2.Distance < s_dist100thSecond) {
                return false;
            }

            if (m1.Distance < s_dist100thSecond) {
                cllCentre = cllRhumb2Mid;
                return true;
            }

            if (m2.Distance < s_dist100thSecond) {
                cllCentre = cllRhumb1Mid;
                return true;
            }

            if (new RhumbLine(cll1, cll3).Length() < s_dist100thSecond) {
                cllCentre = cllRhumb1Mid;
                return true;
            }

            return false;
        }

        var dLonIntsect = ((dXm1 - dXm2) * (dYm3 - dYm2) * dXp1 - (dXm2 - dXm3) * (dYm2 - dYm1) * dXp2 + (dYp2 - dYp1) * (dYm2 - dYm1) * (dYm3 - dYm2)) / d;

        double dLatIntsect;
        // The bisector with the larger latitude change is used for the latitude, keeping its
        // divisor away from zero.
        if (Math.Abs(dYm2 - dYm1) > Math.Abs(dYm3 - dYm2)) {
            dLatIntsect = (dXm1 - dXm2) / (dYm2 - dYm1) * (dLonIntsect - dXp1) + dYp1;
        }
        else {
            dLatIntsect = (dXm2 - dXm3) / (dYm3 - dYm2) * (dLonIntsect - dXp2) + dYp2;
        }

        // Centres more than 60 degrees from the origin on either axis are rejected.
        if (Math.Abs(dLonIntsect) > 60 || Math.Abs(dLatIntsect) > 60) {
            return false;
        }

        cllCentre = GeoPoint.FromGeodetic(dLatIntsect + dLatCentre, DenormLongitude(dLonIntsect + dLonCentre, dLonCentre));
        // The orientation is only updated on success, so a failed pass keeps the previous one.
        bClockwise = IsClockwiseTriangle(dXm1, dYm1, dXm2, dYm2, dXm3, dYm3);
        return true;
    }

    private static bool IsClockwiseTriangle(double x1, double y1, double x2, double y2, double x3, double y3) {
        var xDelta1 = x2 - x1;
        var yDelta1 = y2 - y1;
        var xDelta2 = x3 - x1;
        var yDelta2 = y3 - y1;
        // This is the negated usual cross product, so it is positive for a clockwise turn with x
        // east and y north: (0,0), (0,1), (1,0) gives 1.
        return xDelta2 * yDelta1 - xDelta1 * yDelta2 > 0;
    }

    //  Normalize longitude
    //  Computes a value near the given center.
    //  Assumes that it is a longitude, and backed off from the passed
    //  value by 360 degrees.
    private static double NormLongitude(double d, double lonCentre) {
        // With the centre at 170, a longitude of −175 is below −10, so it becomes 185.00000001; a
        // centre of exactly 0 changes nothing.
        if (lonCentre > 0) {
            if (d < lonCentre - 180) {
                return d + 360.00000001;
            }
        }
        else if (lonCentre < 0) {
            if (d > lonCentre + 180) {
                return d - 360.00000001;
            }
        }

        return d;
    }

    /// <summary>
    /// Undoes NormLongitude for a result that has left ±180: with a positive centre, 184 becomes
    /// −176.00000001.
    /// </summary>
    private static double DenormLongitude(double d, double lonCentre) {
        if (lonCentre > 0) {
            if (d > 180) {
                return d - 360.00000001;
            }
        }
        else if (lonCentre < 0) {
            if (d < -180) {
                return d + 360.00000001;
            }
        }

        return d;
    }
}
