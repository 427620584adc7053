/*
 * Base for line metrics: each subclass supplies measurement, midpoint, moving along a bearing and
 * a bounding box, and Length reads only the distance from a length-only measurement.
 * ClosestApproach finds the point on a target line nearest a search point by iteration. At a trial
 * point it compares the line's heading, taken with the target's measure, with the heading to the
 * search point, taken with this measure. It projects the distance onto the line and moves two
 * trial points along the line by that damped amount. It repeats until the projected error falls
 * under a tolerance or both trial points sit at one pole; no count limits the loop, and nothing
 * keeps the result between the target's endpoints.
 */
namespace Zalvedor.Core.Geo;

using Zalvedor.Core.Geo.GeoPix;

public abstract partial class Measure {
    public abstract Measurement GetMeasurement(GeoPoint start, GeoPoint end, MeasureKind measureKind = MeasureKind.Everything);
    public abstract GeoPoint Between(GeoPoint start, GeoPoint end);
    public abstract GeoPoint Move(GeoPoint start, Bearing bearing, Distance distance);
    public abstract CylRect BoundingBox(GeoPoint start, GeoPoint end);
    public virtual Distance Length(GeoPoint start, GeoPoint end) => GetMeasurement(start, end, MeasureKind.Length).Distance;

    public GeoPoint ClosestApproach<TLine>(GeoPoint start, TLine targetLine) where TLine : IGeoLine
        => ClosestApproach(start, targetLine.Measure, targetLine.Start, targetLine.End);

    public virtual GeoPoint ClosestApproach(GeoPoint start, Measure targetMetric, GeoPoint targetStart, GeoPoint targetEnd) {
        // A zero-length target has no heading to follow, so its start is the answer.
        if (targetMetric.Length(targetStart, targetEnd) == Distance.Zero) {
            return targetStart;
        }

        var minTolerance = Distance.FromMetres(0.01);
        GeoPoint tstart = targetStart;
        GeoPoint tend = targetEnd;
        double damping = 0.99;
        while (true) {
            // The heading is taken between the two current trial points, so it follows the line's
            // own metric at the trial position rather than at the original start.
            var lineBearing = GeoLineExtensions.HeadingFrom(targetMetric, tstart, tend);
            var bearingToStart = GeoLineExtensions.HeadingFrom(this, tstart, start);
            var deviation = lineBearing - bearingToStart;
            var cosDev = deviation.Cos();
            // The cosine of the deviation turns this distance into its component along the line; a
            // search point straight ahead gives the full distance, one abeam gives zero.
            var distToTrialA1 = Length(tstart, start);


            var alternativePerpErr = 0d;
            Distance perpErr;
            // Beyond 500 km a spherical right-triangle relation replaces the flat projection,
            // using 60 nautical miles per degree of arc: 600 nm is 10°, and with cosDev 0.5 the
            // step is atan(tan 10° × 0.5) ≈ 5.04°, about 302 nm instead of 300.
            if (distToTrialA1 > Distance.FromMetres(500000)) {
                var del = Angle.FromDegrees(distToTrialA1.Value(Distance.Units.NauticalMiles) / 60.0);
                alternativePerpErr = Math.Atan(Math.Tan(del.Radians) * cosDev);

                // Past 90° of arc the tangent changes sign, so the step's sign is forced back to
                // that of cosDev to keep moving toward the search point.
                if (cosDev >= 0 != alternativePerpErr >= 0) {
                    alternativePerpErr *= -1;
                }

                perpErr = new Distance(60.0 * Angle.FromRadians(alternativePerpErr).Degrees, Distance.Units.NauticalMiles);
            }
            else {
                perpErr = cosDev * distToTrialA1;
            }

            // The tolerance is a millionth of the distance but at least 1 cm, so 100 km gives 10
            // cm; beyond 9,000 km it is fixed at 200 m.
            var tolerance = Distance.Max(new[] { minTolerance, 1e-6 * distToTrialA1 });
            if (distToTrialA1 > Distance.FromMetres(9e6)) {
                tolerance = Distance.FromMetres(200);
            }

            if (perpErr.Abs() < tolerance) {
                return tstart;
            }

            {
                // When both trial points lie within 1e-7 degrees of the same pole no heading can
                // be taken, so the pole at the search point's longitude is returned.
                var lat = tstart.LatGeodetic;
                if (lat.Degrees > 89.9999999) {
                    lat = tend.LatGeodetic;
                    if (lat.Degrees > 89.9999999) {
                        return GeoPoint.FromGeodetic(Angle.FromDegrees(90), start.Lon);
                    }
                }

                lat = tstart.LatGeodetic;
                if (lat.Degrees < -89.9999999) {
                    lat = tend.LatGeodetic;
                    if (lat.Degrees < -89.9999999) {
                        return GeoPoint.FromGeodetic(Angle.FromDegrees(-90), start.Lon);
                    }
                }
            }

            // A forward step halves the damping while it stays above 0.0001; a backward step
            // raises it by 5% while it is under 0.9.
            if (perpErr > Distance.Zero) {
                if (damping > 0.0001) {
                    damping *= 0.5;
                }
            }
            else if (damping < 0.9) {
                damping *= 1.05;
            }

            perpErr *= damping;
            // The second trial point sits at 99% of the step so a heading can be taken between the
            // two; when the step is under 1 km, it is pushed 10 m back toward the search point
            // so the two never coincide.
            var dErr2 = 0.99 * perpErr;
            if (perpErr.Abs() < new Distance(1, Distance.Units.Kilometres)) {
                dErr2 += Distance.FromMetres(dErr2 > Distance.Zero ? -10 : 10);
            }

            {
                var searchPoint = tstart;
                // Both new trial points are measured from the old first trial point, so the pair
                // straddles nothing and the next heading runs along the step direction.
                tstart = targetMetric.Move(searchPoint, lineBearing, perpErr);

                // An invalid result halves the step, and the second point's step with it, until
                // Move gives a valid point.
                while (!tstart.IsValid) {
                    perpErr *= 0.5;
                    dErr2 *= 0.5;
                    tstart = targetMetric.Move(searchPoint, lineBearing, perpErr);
                }

                tend = targetMetric.Move(searchPoint, lineBearing, dErr2);

                // The second point is shrunk on its own, so it may end closer to the old point
                // than 99% of the first step.
                while (!tend.IsValid) {
                    dErr2 *= 0.5;
                    tend = targetMetric.Move(searchPoint, lineBearing, dErr2);
                }
            }
        }
    }
}
