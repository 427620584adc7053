/*
 * Computes rhumb-line (constant-bearing) measurements between two points on the ellipsoid.
 * Bearings come from differences in meridional latitude and longitude. Lengths combine the
 * north–south meridian arc with an east–west departure. Moving a point inverts the same relations.
 * Between uses a cartesian bisector when both points share a parametric latitude away from the
 * poles, and otherwise averages meridional latitude and longitude. Longitude differences are
 * wrapped into [-π, π] throughout, so a leg never goes the long way round the antimeridian.
 */
using System;

namespace Zalvedor.Core.Geo;

internal sealed class RhumbMeasure : Measure
{
    public override string ToString() => "Rhumb";

    /// <summary>
    /// Each part is computed only when its flag bit is set in measurementKind. Any part not
    /// requested is returned as Invalid.
    /// </summary>
    public override Measurement GetMeasurement(GeoPoint start, GeoPoint end,
        MeasureKind measurementKind = MeasureKind.Everything)
    {
        Bearing direction = Bearing.Invalid;
        Distance dist = Distance.Invalid;
        if ((measurementKind & MeasureKind.Bearings) != 0)
        {
            direction = HeadingFrom_Internal(start, end);
        }

        if ((measurementKind & MeasureKind.Length) != 0)
        {
            dist = Length(start, end);
        }

        return new Measurement(dist, direction);
    }

    public override Distance Length(GeoPoint start, GeoPoint end)
    {
        // The result is the hypotenuse of two legs: md2, the difference in meridian arc length,
        // and q, the east–west departure along the rhumb.
        double lat1 = start.LatGeodetic.Radians;
        double lon1 = start.Lon.Radians;
        double lat2 = end.LatGeodetic.Radians;
        double lon2 = end.Lon.Radians;

        Distance md1 = start.MeridionalArcLength();
        Distance md2 = end.MeridionalArcLength() - md1;

        double dLon = lon2 - lon1;
        // Wraps the longitude difference onto the short side. For example, 170° to -170° gives
        // -340°, which becomes +20°.
        if (dLon > Math.PI) dLon -= Math.PI * 2.0;
        else if (dLon < -Math.PI) dLon += Math.PI * 2.0;

        Distance q;
        // if dPhi is 0, then we're on a parallel
        if (Math.Abs(lat2 - lat1) > 0.0001)
        {
            double dpsi = end.LatMeridional.Radians - start.LatMeridional.Radians;

            q = dLon * md2 / dpsi;
        }
        else
        {
            q = GeoPoint.FromGeodetic((lat1 + lat2) / 2.0, 0.0, AngleUnits.Rads)
                .MeridionalArcLengthPerMeridionalPart(AngleUnits.Rads) * dLon;
        }

        return new Distance( /* Pythagoras */
            Math.Sqrt(Math.Pow(md2.ToMetres(), 2) + Math.Pow(q.ToMetres(), 2)), Distance.Units.Metres);
    }

    public override GeoPoint Between(GeoPoint point1, GeoPoint point2)
    {
        point1.CartesianParametric().XYZ(out var x1, out var y1, out var z1, LatitudeType.Parametric,
            CartesianParametricCoordinate.NormalisationType.Normalised);
        point2.CartesianParametric().XYZ(out var x2, out var y2, out var z2, LatitudeType.Parametric,
            CartesianParametricCoordinate.NormalisationType.Normalised);

        // Both points are first taken as unit-normalised parametric cartesian vectors, so z alone
        // encodes the parametric latitude.
        double deltaZ = z1 - z2;
        // Only equal z (the same parametric latitude) takes the averaging path below.
        if (Math.Abs(deltaZ) < 1e-7)
        {
            // points with the same parametric latitude
            double z = (z1 + z2) / 2.0;
            // Near the poles (|z| ≥ 0.999) the horizontal components are too short to bisect
            // reliably, so those cases fall through.
            if (Math.Abs(z) < 0.999)
            {
                double hDist1 = Math.Sqrt(Math.Pow(x1, 2) + Math.Pow(y1, 2));
                double hDist2 = Math.Sqrt(Math.Pow(x2, 2) + Math.Pow(y2, 2));

                // Weighting each horizontal vector by the other's length gives both equal
                // magnitude, so their sum points along the bisecting longitude.
                double xBar = x1 * hDist2 + x2 * hDist1;
                double yBar = y1 * hDist2 + y2 * hDist1;

                // Longitudes (nearly) half a turn apart cancel and leave no bisector, so they fall
                // through to the meridional midpoint.
                double barSquared = Math.Pow(xBar, 2) + Math.Pow(yBar, 2);
                if (barSquared > 1e-12)
                {
                    // Rescales so that x² + y² = 1 − z², putting the midpoint back on the same
                    // normalised surface at latitude z.
                    double rescaler = Math.Sqrt((1.0 - Math.Pow(z, 2)) / barSquared);
                    xBar *= rescaler;
                    yBar *= rescaler;

                    return GeoPoint.FromCartesianParametric(xBar, yBar, z);
                }
            }
        }

        double psiRadians1 = point1.LatMeridional.Radians;
        double lamRadians1 = point1.Lon.Radians;
        double psiRadians2 = point2.LatMeridional.Radians;
        double lamRadians2 = point2.Lon.Radians;

        // The latitude midpoint is taken in meridional latitude and converted back to geodetic,
        // which puts it on the rhumb line rather than at the plain geodetic average.
        double phiBarRadians = GeoPoint.FromMeridional((psiRadians1 + psiRadians2) / 2.0, 0, AngleUnits.Rads)
            .LatGeodetic.Radians;

        double lamBarRadians = (lamRadians1 + lamRadians2) / 2.0;
        // When the longitudes straddle the antimeridian, the plain mean lands on the wrong side
        // and is shifted by half a turn. For example, 160° and -170° average to -5°, which becomes
        // 175°.
        if (Math.Abs(lamRadians1 - lamRadians2) > Math.PI) lamBarRadians += lamBarRadians < 0 ? Math.PI : -Math.PI;

        return GeoPoint.FromGeodetic(phiBarRadians, lamBarRadians, AngleUnits.Rads);
    }

    public override GeoPoint Move(GeoPoint start, Bearing brg, Distance distance) =>
        EndFrom_Internal(start, brg, distance);

    public override CylRect BoundingBox(GeoPoint start, GeoPoint end) => new CylRect(start, end);

#region Private Implementation

    private static Bearing HeadingFrom_Internal(GeoPoint point1, GeoPoint point2)
    {
        double psiRadians1 = point1.LatMeridional.Radians;
        double lamRadians1 = point1.Lon.Radians;
        double psiRadians2 = point2.LatMeridional.Radians;
        double lamRadians2 = point2.Lon.Radians;

        double dMerdLat = psiRadians2 - psiRadians1;
        double dLon = lamRadians2 - lamRadians1;
        if (dLon > Math.PI) dLon -= Math.PI * 2.0;
        else if (dLon < -Math.PI) dLon += Math.PI * 2.0;
        // Atan2(east, north) yields a bearing clockwise from north: due east (dPsi = 0, dLon > 0)
        // gives π/2, and due south gives ±π.
        return new Bearing(Math.Atan2(dLon, dMerdLat), AngleUnits.Rads);
    }

    private static GeoPoint EndFrom_Internal(GeoPoint start, Bearing brg, Distance dist)
    {
        if (!start.IsValid) return GeoPoint.Invalid;

        // For simplicity, use geodetics
        double phiRadians1 = start.LatGeodetic.Radians;
        double lamRadians1 = start.Lon.Radians;

        // The northward component moves the meridian arc length, and inverting that arc gives the
        // end latitude directly.
        Distance northings = dist * brg.Cos();
        Distance meridionalArcLength2 = start.MeridionalArcLength() + northings;
        double phiRadians2 =
            GeoPoint.InverseMeridionalArcLength(AngleUnits.Rads, meridionalArcLength2);

        Distance eastings = (dist * brg.Sin());
        double deltaLon;
        double dPsi, midLat;
        // With more than a metre of northing, longitude change is eastings scaled by
        // dPsi/northings. Otherwise that ratio degenerates on an east–west course, so eastings are
        // divided by the mid-latitude scale.
        if (northings.Abs().ToMetres() > 1.0)
        {
            dPsi = GeoPoint.FromGeodetic(phiRadians2, 0.0, AngleUnits.Rads).LatMeridional.Radians
                - start.LatMeridional.Radians;
            deltaLon = eastings * dPsi / northings;
        }
        else
        {
            midLat = (phiRadians1 + phiRadians2) / 2.0;
            deltaLon = eastings / GeoPoint.FromGeodetic(midLat, 0.0, AngleUnits.Rads)
                .MeridionalArcLengthPerMeridionalPart(AngleUnits.Rads);
        }

        // A rhumb leg needing more than half a turn of longitude is rejected as Invalid rather
        // than wrapped.
        if (Math.Abs(deltaLon) > Math.PI) return GeoPoint.Invalid;

        double lamRadians2 = lamRadians1 + deltaLon;
        if (lamRadians2 < -Math.PI) lamRadians2 += Math.PI * 2.0;
        else if (lamRadians2 > Math.PI) lamRadians2 -= Math.PI * 2.0;

        return GeoPoint.FromGeodetic(phiRadians2, /* λ */ lamRadians2, AngleUnits.Rads);
    }

#endregion
}
