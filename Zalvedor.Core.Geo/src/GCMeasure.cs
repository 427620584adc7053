/*
 * Solves distance, bearing, destination, midpoint and bounding-box problems on the WGS84
 * ellipsoid, working on normalised parametric (reduced-latitude) unit vectors. Length and
 * CalculateLengthAndBearings solve the inverse problem by iterating on the longitude difference on
 * an auxiliary sphere. EndFrom_Internal solves the direct problem by iterating on the arc length.
 * Between uses those two solutions for points far apart. For close points it instead runs a
 * one-dimensional search that pushes the chord midpoint out to the surface. BoundingBox widens the
 * endpoint latitudes by an estimated poleward bulge, or by a radius about the midpoint for wide
 * lines.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo;

/// <summary>
/// Holds no fields; every result comes from the arguments and the WGS84 constants on GeoPoint, so
/// one instance can serve all callers.
/// </summary>
internal sealed class GCMeasure : Measure
{
    public override string ToString() => "GC";

    /// <summary>
    /// Only an exact MeasureKind.Length request takes the distance-only path; any other value,
    /// including combinations, runs the full solution and returns the distance and both bearings.
    /// </summary>
    public override Measurement GetMeasurement(GeoPoint start, GeoPoint end, MeasureKind measurements)
    {
        if (measurements == MeasureKind.Length) return new Measurement(Length(start, end));
        return CalculateLengthAndBearings(start, end);
    }

    public override Distance Length(GeoPoint start, GeoPoint end)
    {
        //  See p4 of A guide to co-ordinate systems in Great Britain v2.2 by Ordnance Survey which gives a high precision magnitude for the difference b/n e.g. NGR metres & WGS84 m - smaller than 6.4E-11
        //  Calculate the magnitudes of the vectors
        //  Must use cartesian parametric for both as cartesian might be on different axis
        CartesianParametricCoordinate cp1 = start.CartesianParametric();
        CartesianParametricCoordinate cp2 = end.CartesianParametric();
        double x1, x2, z1;
        double y1, y2, z2;
        // The normalised parametric components are used as cos and sin of the reduced latitude:
        // sqrt(x²+y²) is cos U, z is sin U, and atan2(y, x) is the longitude.
        cp1.XYZ(out x1, out y1, out z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        cp2.XYZ(out x2, out y2, out z2, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        double dAlpha = Math.Atan2(y1, x1);
        double dBeta = Math.Atan2(y2, x2);
        double dAxis = GeoPoint.EllipsoidMajorWGS84;
        // dFlat is the flattening f. dEsq holds 1 - f, i.e. b/a, despite its name.
        double dFlat = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
        const double dEpsilon = 5E-14;
        double dEsq = 1.0 - dFlat;

        // dR, dS start as cos U1 and tan U1, and dP, dQ as cos U2 and tan U2. All four are reused
        // inside the loop for other quantities.
        double dR = Math.Sqrt(Math.Pow(x1, 2) + Math.Pow(y1, 2));
        double dS = z1 / dR;
        double dP = Math.Sqrt(Math.Pow(x2, 2) + Math.Pow(y2, 2));
        double dQ = z2 / dP;

        double dU1 = dR;
        double dV1 = z1;
        double dU2 = dP;
        // Products of tangents cancel cosines, so dTemp1 = cosU1 cosU2, dTemp2 = cosU1 sinU2 and
        // dTemp3 = sinU1 sinU2. These stay fixed through the loop.
        double dTemp1 = dU1 * dU2;
        double dTemp2 = dTemp1 * dQ;
        double dTemp3 = dTemp2 * dS;
        double dLon = dBeta - dAlpha;
        double dOut;
        double dSin;
        double dCos;
        double dEffSin;
        double dInverse;
        double dPx;
        double dCalpha;
        int iLoop = 0;
        double dLamda;

        do
        {
            dSin = Math.Sin(dLon);
            dCos = Math.Cos(dLon);

            // On each pass dS and dQ are the two components of sinσ, dR is sinσ, dP is cosσ and
            // dOut is the arc σ, all for the current λ.
            dS = dU2 * dSin;
            dQ = dTemp2 - (dV1 * dU2 * dCos);
            dR = Math.Sqrt(Math.Pow(dS, 2) + Math.Pow(dQ, 2));
            dP = dTemp1 * dCos + dTemp3;
            dOut = Math.Atan2(dR, dP);

            // sinα = cosU1 cosU2 sinλ / sinσ. The dSin == 0 guard avoids 0/0 for coincident
            // points, where sinσ is also zero.
            if (dSin == 0)
            {
                dEffSin = 0;
            }
            else
            {
                dEffSin = (dTemp1 * dSin) / dR;
            }

            // dInverse is cos²α. When it is positive, dPx becomes cos2σm = cosσ - 2 sinU1 sinU2 /
            // cos²α. Otherwise dPx keeps 2 sinU1 sinU2, which is zero for two equatorial points.
            dInverse = -Math.Pow(dEffSin, 2) + 1.0;
            dPx = 2.0 * dTemp3;
            if (dInverse > 0)
            {
                dPx = -dPx / dInverse + dP;
            }

            dCalpha = Math.Pow(dPx, 2) * 2 - 1;
            // dCalpha is 2cos²2σm - 1 and dCoeff is C = f/16 · cos²α · (4 + f(4 - 3cos²α)).
            double dCoeff = ((-3 * dInverse + 4) * dFlat + 4) * dInverse * dFlat / 16;
            dLamda = dLon;
            // Computes λ = L + (1 - C) f sinα (σ + C sinσ (cos2σm + C cosσ (2cos²2σm - 1))). For
            // two equatorial points a quarter turn apart, sinα = 1, C = 0 and σ = λ, so the loop
            // converges to λ = L/(1 - f).
            dLon = ((dCalpha * dP * dCoeff + dPx) * dR * dCoeff + dOut) * dEffSin;
            dLon = (1.0 - dCoeff) * dLon * dFlat + dBeta - dAlpha;
            iLoop++;
        } while (iLoop < 100 && Math.Abs(dLamda - dLon) > dEpsilon);

        // Computes u² = cos²α (1/(1-f)² - 1). dLon is reused for k1 = (sqrt(1+u²) - 1)/(sqrt(1+u²)
        // + 1), written here as (s + 1 - 2)/(s + 1).
        dLon = Math.Sqrt((1.0 / Math.Pow(dEsq, 2) - 1.0) * dInverse + 1.0) + 1;
        dLon = (dLon - 2.0) / dLon;
        // dDen becomes A = (1 + k1²/4)/(1 - k1). dPsq is -B, where B = k1(1 - 3k1²/8); the sign is
        // absorbed in the final expression.
        double dDen = 1.0 - dLon;
        dDen = (Math.Pow(dLon, 2) / 4.0 + 1.0) / dDen;
        double dPsq = (0.375 * Math.Pow(dLon, 2) - 1.0) * dLon;
        // dLon becomes cosσ(2cos²2σm - 1) and dTemp1 becomes 3 - 4cos²2σm. The nested expression
        // then gives b·A·(σ - Δσ), with Δσ = B sinσ(cos2σm + B/4(cosσ(2cos²2σm - 1) - B/6
        // cos2σm(4sin²σ - 3)(4cos²2σm - 3))). In the equatorial example, cos²α = 0 gives k1 = 0, A
        // = 1 and B = 0, so the length is a(1-f)·L/(1-f) = a·L.
        dLon = dCalpha * dP;
        dTemp1 = 1.0 - dCalpha * 2;
        dTemp1 = ((((Math.Pow(dR, 2) * 4 - 3) * dTemp1 * dPx * dPsq / 6 - dLon) *
                  dPsq / 4 + dPx) * dR * dPsq + dOut) * dDen * dAxis * dEsq;

        return new Distance(dTemp1, Distance.Units.Metres);
    }

    public override GeoPoint Between(GeoPoint point1, GeoPoint point2)
    {
        point1.CartesianParametric().XYZ(out double x1, out double y1, out double z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        point2.CartesianParametric().XYZ(out double x2, out double y2, out double z2, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);

        //  Points well apart are found by travelling half the length along the initial bearing
        if ((x1 - x2).Sqr() + (y1 - y2).Sqr() + (z1 - z2).Sqr() > 0.000346577)
        {
            // Past the squared-chord threshold, the midpoint is where a geodesic from point1 ends
            // after half the ellipsoidal length along the initial bearing. This costs two inverse
            // solutions and one direct solution.
            return EndFrom_Internal(point1, HeadingFrom_Internal(point1, point2), 0.5 * Length(point1, point2));
        }

        // The chord midpoint lies inside the unit sphere. The rest of the method moves it out to
        // the surface.
        double dMidX = (x1 + x2) / 2.0;
        double dMidY = (y1 + y2) / 2.0;
        double dMidZ = (z1 + z2) / 2.0;
        double dMidLength = Math.Sqrt(dMidX.Sqr() + dMidY.Sqr() + dMidZ.Sqr());
        // dMidZ / dMidLength is NaN only when every component is zero, i.e. the two vectors are
        // exact opposites.
        if (double.IsNaN(dMidZ / dMidLength))
        {
            //  Mid-point at the centre, so take a perpendicular direction instead
            double dDirX = y2 - y1;
            // The direction (y2 - y1, x1 - x2, 0) is horizontal. The ±0.01 nudge moves each
            // component away from zero; a zero component becomes -0.01. The new midpoint is the
            // cross product point1 × direction.
            double dDirY = x1 - x2;
            double dDirZ = 0.0;
            dDirX += dDirX > 0.0 ? 0.01 : -0.01;
            dDirY += dDirY > 0.0 ? 0.01 : -0.01;
            dMidX = y1 * dDirZ - z1 * dDirY;
            dMidY = z1 * dDirX - x1 * dDirZ;
            dMidZ = x1 * dDirY - y1 * dDirX;
        }

        // Identical points skip the search, and point1's own vector is converted straight back.
        if (x1 != x2 || y1 != y2 || z1 != z2)
        {
            // n = (p2 - p1) × mid is perpendicular to both the chord and the midpoint vector. The
            // candidate directions alp·n + (1 - alp²)·mid sweep from -n through mid (alp = 0) to
            // +n.
            double nx = (y2 - y1) * dMidZ - (z2 - z1) * dMidY;
            double ny = (z2 - z1) * dMidX - (x2 - x1) * dMidZ;
            double nz = (x2 - x1) * dMidY - (y2 - y1) * dMidX;

            double dAlpLow = -1.0;
            double dDistLow = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpLow);
            double dAlpMid = -0.236;
            double dDistMid = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpMid);
            double dAlpHigh = 1.0;
            double dDistHigh = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpHigh);

            //  Bracket the minimum distance
            while (dDistLow > dDistMid && dDistMid > dDistHigh)
            {
                // While distances keep falling toward the high end, the triple shifts up and
                // extends by 1/0.38197. From (-1, -0.236, 1), the first shift gives low -0.236,
                // mid 1 and high -0.236 + 1.236/0.38197 ≈ 3.0.
                dAlpLow = dAlpMid;
                dAlpMid = dAlpHigh;
                dAlpHigh = dAlpLow + (dAlpMid - dAlpLow) / 0.38197;
                dDistLow = dDistMid;
                dDistMid = dDistHigh;
                dDistHigh = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpHigh);
            }

            while (dDistLow < dDistMid && dDistMid < dDistHigh)
            {
                // This is the mirror of the loop above, extending downward while distances rise
                // toward the high end.
                dAlpHigh = dAlpMid;
                dAlpMid = dAlpLow;
                dAlpLow = dAlpHigh + (dAlpMid - dAlpHigh) / 0.38197;
                dDistHigh = dDistMid;
                dDistMid = dDistLow;
                dDistLow = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpLow);
            }

            //  Golden section search
            double dAlpTry;
            double dDistTry;
            // Each pass probes 0.38197 of the way into the larger sub-interval and keeps the
            // smallest distance in the middle of the triple, until the bracket is no wider than
            // 0.001.
            do
            {
                if (dAlpMid - dAlpLow < dAlpHigh - dAlpMid)
                {
                    dAlpTry = dAlpMid + 0.38197 * (dAlpHigh - dAlpMid);
                    dDistTry = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpTry);
                    if (dDistTry < dDistMid)
                    {
                        dAlpLow = dAlpMid;
                        dAlpMid = dAlpTry;
                        dDistLow = dDistMid;
                        dDistMid = dDistTry;
                    }
                    else
                    {
                        dAlpHigh = dAlpTry;
                        dDistHigh = dDistTry;
                    }
                }
                else
                {
                    dAlpTry = dAlpMid + 0.38197 * (dAlpLow - dAlpMid);
                    dDistTry = DistanceTo(dMidX, dMidY, dMidZ, nx, ny, nz, dAlpTry);
                    if (dDistTry < dDistMid)
                    {
                        dAlpHigh = dAlpMid;
                        dAlpMid = dAlpTry;
                        dDistHigh = dDistMid;
                        dDistMid = dDistTry;
                    }
                    else
                    {
                        dAlpLow = dAlpTry;
                        dDistLow = dDistTry;
                    }
                }
            } while (Math.Abs(dAlpLow - dAlpHigh) > 0.001);

            //  Parabolic interpolation of the minimum
            double dLowTerm = (dAlpMid - dAlpLow) * (dDistMid - dDistHigh);
            // Fits a parabola through the three (alp, distance) pairs and takes its vertex. A zero
            // numerator puts the vertex at the middle probe.
            double dHighTerm = (dAlpMid - dAlpHigh) * (dDistMid - dDistLow);
            double dNumerator = dLowTerm * (dAlpMid - dAlpLow) - dHighTerm * (dAlpMid - dAlpHigh);
            double dDenominator = dLowTerm - dHighTerm;
            if (dNumerator != 0)
            {
                dAlpTry = dAlpMid - 0.5 * dNumerator / dDenominator;
            }
            else
            {
                dAlpTry = dAlpMid;
            }

            // Correct applies the same step that DistanceTo measures at the chosen alp, and adds
            // it to the midpoint vector.
            Correct(ref dMidX, ref dMidY, ref dMidZ, nx, ny, nz, dAlpTry);
        }

        return GeoPoint.FromCartesianParametric(dMidX, dMidY, dMidZ);
    }

    /// <summary>
    /// Delegates to the direct solution, so a negative distance travels along the reversed bearing.
    /// </summary>
    public override GeoPoint Move(GeoPoint start, Bearing brg, Distance distance) => EndFrom_Internal(start, brg, distance);

    public override CylRect BoundingBox(GeoPoint Start, GeoPoint End)
    {
        /*
         * See http://math.answers.com/Q/How_do_you_calculate_a_bounding_box_from_latitude_and_longitude
         * First find the GC mid-point between start and end
           Then add 50% of the distance of the GC between the points and 1.0 to the distance of the GC mid-point for the range.
         */
        double dLat1 = Start.LatGeodetic.Degrees;
        double dLon1 = Start.Lon.Degrees;
        double dLat2 = End.LatGeodetic.Degrees;
        double dLon2 = End.Lon.Degrees;
        double dDeltaLon = Math.Abs(dLon1 - dLon2);
        // The longitude gap is wrapped into 0..180; for example, 170 and -170 give 340, which
        // becomes 20.
        if (dDeltaLon > 180.0) dDeltaLon = 360.0 - dDeltaLon;

        //  We need to calculate the north and south limits when no longitude change
        //  We also would calculate this incorrectly at the Poles, so just catch it here
        //  We're dealing with WGS84 coordinates so use that WGS84 Measure
        //  Better to use a GCMeasure for the calcs to enable the measures to be consistent...
        double dDeltaLat = Math.Abs(dLat1 - dLat2);
        CylRect rtnRect = new CylRect(Start, End);
        // Lines steeper than they are wide, or nearly on a meridian, get the plain endpoint box.
        // For example, (10°N, 0°) to (20°N, 5°E) has a latitude gap of 10, more than 5.
        if (dDeltaLat > dDeltaLon || dDeltaLon < 1E-6)
            return rtnRect;

        // Lines with both gaps under 120° use the latitude-bulge estimate; wider lines fall to the
        // midpoint-radius approach.
        if (dDeltaLat < 120.0 && dDeltaLon < 120.0)
        {
            //  Do it the old fashioned way
            //  Need to work out if dLat1 or 2 would spherically have a N-S extreme if it matters...
            double dNorthExtreme = Math.Max(dLat1, dLat2);
            // Only a northern edge above the equator is adjusted, because the bulge computed below
            // is toward the north pole. Edges within 0.1° of the pole snap to 90.
            if (dNorthExtreme > 0.0)
            {
                if (dNorthExtreme > 89.9)
                {
                    dNorthExtreme = 90.0;
                }
                else
                {
                    //  Bisect Great Circle in 3D to find deviation from straight
                    //  line (I hope! Try it out)
                    CartesianParametricCoordinate cylN = ((dLat1 > dLat2) ? Start : End).CartesianParametric();
                    CartesianParametricCoordinate cylS = ((dLat1 > dLat2) ? End : Start).CartesianParametric();
                    double x1, y1, z1;
                    double x2, y2, z2;
                    cylN.XYZ(out x1, out y1, out z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
                    cylS.XYZ(out x2, out y2, out z2, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
                    // dXDelta scales the southern point's horizontal components to the northern
                    // point's horizontal radius sqrt(1 - z1²). This gives a vector at the northern
                    // height and the southern longitude. Added to the northern vector, it points
                    // along their bisector, which lies above the shared parametric latitude when
                    // the longitudes differ. For example, 50° at 0° and 50° at 60° sum toward 30°,
                    // at a latitude above 50°.
                    double dXDelta = z1.Sqr();
                    dXDelta = Math.Sqrt((1.0 - dXDelta) / (x2.Sqr() + y2.Sqr()));
                    Vector3D d3CorrectionVector = new Vector3D(x2 * dXDelta, y2 * dXDelta, z1);
                    GeoPoint cylAltMidPoint = GeoPoint.FromCartesianParametric(x1 + d3CorrectionVector.X, y1 + d3CorrectionVector.Y, z1 + d3CorrectionVector.Z);
                    // The deviation is the bisector's rise past the northern endpoint. It is
                    // enlarged by 1% and the result is clamped at 90.
                    double dGeodeticDeviation = cylAltMidPoint.LatGeodetic.Degrees - dNorthExtreme;
                    // Debug.WriteLine is compiled only into DEBUG builds.
                    Debug.WriteLine($"North Midpoint: c:{new SPoint(cylAltMidPoint)}, [LL:{cylAltMidPoint}, Δ:{dGeodeticDeviation}");
                    dNorthExtreme += (dGeodeticDeviation * 1.01);
                    if (dNorthExtreme > 90) dNorthExtreme = 90.0;
                }
            }

            double dSouthExtreme = Math.Min(dLat1, dLat2);
            // This mirrors the northern case: the lower latitude is adjusted only when it is south
            // of the equator, and its deviation comes out negative.
            if (dSouthExtreme < 0.0)
            {
                if (dSouthExtreme < -89.9)
                {
                    dSouthExtreme = -90.0;
                }
                else
                {
                    //  Bisect Great Circle in 3D to find deviation from straight
                    //  line (I hope! Try it out)
                    CartesianParametricCoordinate cylS = ((dLat1 < dLat2) ? Start : End).CartesianParametric();
                    CartesianParametricCoordinate cylN = ((dLat1 < dLat2) ? End : Start).CartesianParametric();
                    cylS.XYZ(out double x1, out double y1, out double z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
                    cylN.XYZ(out double x2, out double y2, out double z2, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
                    double dXDelta = z1.Sqr();
                    dXDelta = Math.Sqrt((1 - dXDelta) / (x2.Sqr() + y2.Sqr()));
                    Vector3D d3CorrectionVector = new Vector3D(x2 * dXDelta, y2 * dXDelta, z1);
                    GeoPoint cylAltMidPoint = GeoPoint.FromCartesianParametric(x1 + d3CorrectionVector.X, y1 + d3CorrectionVector.Y, z1 + d3CorrectionVector.Z);
                    double dGeodeticDeviation = cylAltMidPoint.LatGeodetic.Degrees - dSouthExtreme;
                    Debug.WriteLine($"South Midpoint: c:{new SPoint(cylAltMidPoint)}, [LL:{cylAltMidPoint}, Δ:{dGeodeticDeviation}");
                    dSouthExtreme += (dGeodeticDeviation * 1.01);
                    if (dSouthExtreme < -90) dSouthExtreme = -90;
                }
            }

            // The corners take their longitudes from the endpoints in argument order.
            return new CylRect(GeoPoint.FromGeodetic(Angle.FromDegrees(dNorthExtreme), Angle.FromDegrees(dLon1)),
                               GeoPoint.FromGeodetic(Angle.FromDegrees(dSouthExtreme), Angle.FromDegrees(dLon2)));
        }
        else
        {
            //  Use the primitive method
            GeoPoint pMidPoint = Between(Start, End);
            // For wide lines, the radius is 0.51 of the geodesic length plus 1 km, centred on the
            // Between midpoint.
            Distance dHalfLength = Length(Start, End) * 0.51 + new Distance(1.0, Distance.Units.Kilometres);
            //  Walk from mid-point dHalfLength north and south
            //  Create a nice GeographicCoordinate..... and make a CylRect from that as
            // we already have the other bounds
            CylRect rect = new CylRect(new SPoint(pMidPoint), dHalfLength);

            // North and south come from the radius box, and east and west from the endpoint box.
            return new CylRect(rect.NorthGeodeticDegrees, rect.SouthGeodeticDegrees,
                               rtnRect.EastDegrees, rtnRect.WestDegrees, AngleUnits.Degs);
        }
    }

    /*
     * I've made the Bearing with a greater degree of precision than the distance because I know that this method can
     * also give precision to the order of 8 decimal places
     */
    private static Measurement CalculateLengthAndBearings(GeoPoint startPoint, GeoPoint endPoint)
    {
        //  See p4 of A guide to co-ordinate systems in Great Britain v2.2 by Ordnance Survey which gives a high precision magnitude for the difference b/n e.g.
        //  NGR metres & WGS84 m - smaller than 6.4E-11
        //  Calculate the magnitudes of the vectors
        //  Must use cartesian parametric for both as cartesian might be on different axis
        startPoint.CartesianParametric().XYZ(out double x1, out double y1, out double z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        // Runs the same inverse iteration as Length; only the bearing steps after the loop differ.
        endPoint.CartesianParametric().XYZ(out double x2, out double y2, out double z2, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        double dAlpha = Math.Atan2(y1, x1);
        double dBeta = Math.Atan2(y2, x2);
        double dAxis = GeoPoint.EllipsoidMajorWGS84;
        double dFlat = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
        const double dEpsilon = 5E-14;
        double dEsq = 1.0 - dFlat;

        double dR = Math.Sqrt(x1.Sqr() + y1.Sqr());
        double dS = z1 / dR;
        double dP = Math.Sqrt(x2.Sqr() + y2.Sqr());
        double dQ = z2 / dP;

        double dU1 = dR;
        double dV1 = z1;
        double dU2 = dP;
        double dTemp1 = dU1 * dU2;
        double dTemp2 = dTemp1 * dQ;
        double dTemp3 = dTemp2 * dS;
        double dLon = dBeta - dAlpha;
        double dOut;
        double dSin;
        double dCos;
        double dInverse;
        double dPx;
        double dCalpha;
        int iLoop = 0;
        double dLamda;

        do
        {
            dSin = Math.Sin(dLon);
            dCos = Math.Cos(dLon);

            dS = dU2 * dSin;
            dQ = dTemp2 - (dV1 * dU2 * dCos);
            dR = Math.Sqrt(dS.Sqr() + dQ.Sqr());
            dP = dTemp1 * dCos + dTemp3;
            dOut = Math.Atan2(dR, dP);

            double dEffSin = 0;
            if (dSin != 0)
            {
                dEffSin = (dTemp1 * dSin) / dR;
            }

            dInverse = -dEffSin.Sqr() + 1.0;
            dPx = 2.0 * dTemp3;
            if (dInverse > 0)
            {
                dPx = -dPx / dInverse + dP;
            }

            dCalpha = dPx.Sqr() * 2 - 1;
            double dCoeff = ((-3 * dInverse + 4) * dFlat + 4) * dInverse * dFlat / 16;
            dLamda = dLon;
            dLon = ((dCalpha * dP * dCoeff + dPx) * dR * dCoeff + dOut) * dEffSin;
            dLon = (1.0 - dCoeff) * dLon * dFlat + dBeta - dAlpha;
            iLoop++;
        } while (iLoop < 100 && Math.Abs(dLamda - dLon) > dEpsilon);

        // After the loop, dS and dQ still hold cosU2 sinλ and cosU1 sinU2 - sinU1 cosU2 cosλ, so
        // their atan2 is the start azimuth. dTemp3 and dTemp2 can be reused here because the
        // distance part needs only dTemp1, dR, dP, dOut, dPx and dCalpha.
        dTemp3 = Math.Atan2(dS, dQ);
        // The azimuth at the end is atan2(cosU1 sinλ, cosU1 sinU2 cosλ - sinU1 cosU2); adding π
        // gives the back bearing. The old dTemp2 is read on the right before being overwritten.
        dTemp2 = Math.Atan2(dU1 * dSin, dTemp2 * dCos - dV1 * dU2) + Math.PI;
        dLon = Math.Sqrt((1.0 / dEsq.Sqr() - 1.0) * dInverse + 1.0) + 1;
        dLon = (dLon - 2.0) / dLon;
        double dDen = 1.0 - dLon;
        dDen = (dLon.Sqr() / 4.0 + 1.0) / dDen;
        double dPsq = (0.375 * dLon.Sqr() - 1.0) * dLon;
        dLon = dCalpha * dP;
        dTemp1 = 1.0 - dCalpha * 2;
        dTemp1 = ((((dR.Sqr() * 4 - 3) * dTemp1 * dPx * dPsq / 6 - dLon) *
                  dPsq / 4 + dPx) * dR * dPsq + dOut) * dDen * dAxis * dEsq;

        // For non-negative dTemp2, subtracting π recovers the azimuth of travel on arrival at the
        // end point.
        return new Measurement(new Distance(dTemp1, Distance.Units.Metres),
                               new Bearing(dTemp3, AngleUnits.Rads),
                               new Bearing(dTemp2 < 0 ? dTemp2 + Math.PI : dTemp2 - Math.PI, AngleUnits.Rads));
    }

    /// <summary>
    /// Runs the full inverse solution and keeps only the start bearing.
    /// </summary>
    private static Bearing HeadingFrom_Internal(GeoPoint point1, GeoPoint point2)
    {
        return CalculateLengthAndBearings(point1, point2).StartBearing;
    }

    private static GeoPoint EndFrom_Internal(GeoPoint start, Bearing bearing, Distance length)
    {
        //  Sort out dummy input first - handle -ve distance values whilst we're at it
        if (length == Distance.Zero) return start;

        // A negative length is flipped to positive with the reversed bearing, so -5 km at 90°
        // travels 5 km at 270°.
        double dDist = length.ToMetres();
        double dBearingRads;
        if (dDist < 0)
        {
            //  The bearing would actually be the reverse
            dDist = -dDist;
            dBearingRads = (bearing + new Bearing(180.0, AngleUnits.Degs)).Value(AngleUnits.Rads);
        }
        else
        {
            dBearingRads = bearing.Value(AngleUnits.Rads);
        }

        //  Calculate the magnitudes of the vectors
        //  Must use cartesian parametric for both
        start.CartesianParametric().XYZ(out double x1, out double y1, out double z1, LatitudeType.Parametric, CartesianParametricCoordinate.NormalisationType.Normalised);
        double dAlpha = Math.Atan2(y1, x1);
        double dAxis = GeoPoint.EllipsoidMajorWGS84;
        double dFlat = (GeoPoint.EllipsoidMajorWGS84 - GeoPoint.EllipsoidMinorWGS84) / GeoPoint.EllipsoidMajorWGS84;
        double dEsq = 1.0 - dFlat;
        double dR = Math.Sqrt(x1.Sqr() + y1.Sqr());
        // dR is cosU1 and dT is tanU1 at the start point.
        double dT = z1 / dR;

        double dSin = Math.Sin(dBearingRads);
        double dCos = Math.Cos(dBearingRads);
        double dS = 0;
        // dS becomes 2σ1, where tanσ1 = tanU1/cosα1. When cosα1 is exactly zero, dS stays 0.
        if (dCos != 0)
        {
            dS = Math.Atan2(dT, dCos) * 2;
        }
        double dW = dR;
        double dU = z1;
        // sinα = cosU1 sinα1 is constant along the geodesic, and dInverse is cos²α.
        double dEffSin = dW * dSin;
        double dInverse = -dEffSin.Sqr() + 1.0;
        // dCalpha is reused for k1, dDen for A and dPsq for -B, derived exactly as in Length.
        double dCalpha = Math.Sqrt((1.0 / dEsq.Sqr() - 1.0) * dInverse + 1.0) + 1;
        dCalpha = (dCalpha - 2.0) / dCalpha;
        double dDen = 1.0 - dCalpha;
        dDen = (dCalpha.Sqr() / 4.0 + 1.0) / dDen;
        double dPsq = (0.375 * dCalpha.Sqr() - 1.0) * dCalpha;
        // The first guess is σ = s/(bA), with b = a(1 - f); dT keeps it as the constant term of
        // each pass.
        dT = dDist / (dEsq * dAxis * dDen);
        double dTemp = dT;
        double dCoeff;
        double dCos2;
        double dInterSin;
        double dInterCos;
        double dDa;
        int iLoop = 0;
        do
        {
            // dDa is cos2σm = cos(2σ1 + σ), and dDen keeps the previous σ for the convergence
            // test. dTemp becomes 4cos²2σm - 3 before the new σ = s/(bA) + Δσ is computed.
            dInterSin = Math.Sin(dTemp);
            dInterCos = Math.Cos(dTemp);
            dDa = Math.Cos(dS + dTemp);
            dCos2 = dDa.Sqr() * 2 - 1;
            dDen = dTemp;
            dCoeff = dCos2 * dInterCos;
            dTemp = dCos2 + dCos2 - 1;
            dTemp = (((dInterSin.Sqr() * 4 - 3) * dTemp * dDa * dPsq / 6 + dCoeff) * dPsq / 4 - dDa) * dInterSin * dPsq + dT;
            iLoop++;
        } while (iLoop < 100 && Math.Abs(dTemp - dDen) > 5E-14);

        // Computes the reduced latitude = atan2(sinU1 cosσ + cosU1 sinσ cosα1, sqrt(sin²α + (cosU1
        // cosσ cosα1 - sinU1 sinσ)²)).
        dS = dW * dInterCos * dCos - dU * dInterSin;
        dDen = Math.Sqrt(dEffSin.Sqr() + dS.Sqr());
        dPsq = dU * dInterCos + dW * dInterSin * dCos;
        double dLatitude = Math.Atan2(dPsq, dDen);
        dDen = dW * dInterCos - dU * dInterSin * dCos;
        // Computes λ = atan2(sinσ sinα1, cosU1 cosσ - sinU1 sinσ cosα1), the longitude change on
        // the auxiliary sphere.
        dCoeff = Math.Atan2(dInterSin * dSin, dDen);
        dDen = ((-3 * dInverse + 4) * dFlat + 4) * dInverse * dFlat / 16;
        dPsq = ((dCos2 * dInterCos * dDen + dDa) * dInterSin * dDen + dTemp) * dEffSin;
        // Subtracts (1 - C) f sinα (σ + C sinσ(cos2σm + C cosσ(2cos²2σm - 1))) from λ to get the
        // ellipsoidal longitude change.
        double dLongitude = dAlpha + dCoeff - (1.0 - dDen) * dPsq * dFlat;
        double dCosLat = Math.Cos(dLatitude);
        // Builds a unit vector from the reduced latitude, matching how the inputs were read as
        // parametric components.
        x1 = dCosLat * Math.Cos(dLongitude);
        y1 = dCosLat * Math.Sin(dLongitude);
        z1 = Math.Sin(dLatitude);
        return GeoPoint.FromCartesianParametric(x1, y1, z1);
    }

    private bool ShortWayRound(double dLon1, double dLonMid, double dLon2)
    {
        double dStartLeg;
        double dEndLeg;
        dStartLeg = Math.Abs(dLon1 - dLonMid);
        if (dStartLeg > 180d)
        {
            //	Almost certainly wrong, so return value other side 360
            dStartLeg = 360.0 - dStartLeg;
        }

        dEndLeg = Math.Abs(dLon2 - dLonMid);
        if (dEndLeg > 180d)
        {
            dEndLeg = 360.0 - dEndLeg;
        }

        return (dStartLeg + dEndLeg) <= 180d;
    }

    private static double DistanceTo(double x, double y, double z, double nx, double ny, double nz, double alp)
    {
        // Forms s = alp·n + (1 - alp²)·p and solves |p + t·s|² = 1 for the larger root t; a
        // negative discriminant is clamped to 0. It returns the step length with z scaled by the
        // oblateness constant. For example, p = (0.99, 0, 0) with alp = 0 gives t ≈ 0.0101 and a
        // step of 0.01, reaching (1, 0, 0).
        double sx = alp * nx + (1.0 - alp) * (1.0 + alp) * x;
        double sy = alp * ny + (1.0 - alp) * (1.0 + alp) * y;
        double sz = alp * nz + (1.0 - alp) * (1.0 + alp) * z;
        double a = sx.Sqr() + sy.Sqr() + sz.Sqr();
        double b = 2 * (x * sx + y * sy + z * sz);
        double c = x.Sqr() + y.Sqr() + z.Sqr() - 1.0;
        double D = b.Sqr() - 4 * a * c;
        if (D < 0)
        {
            D = 0;
        }
        double ratio = (-b + Math.Sqrt(D)) / (2 * a);
        sx *= ratio;
        sy *= ratio;
        sz *= ratio * GeoPoint.EllipsoidOblatenessWGS84;
        return Math.Sqrt(sx.Sqr() + sy.Sqr() + sz.Sqr());
    }

    private static void Correct(ref double x, ref double y, ref double z, double nx, double ny, double nz, double alp)
    {
        // Repeats the DistanceTo step but adds it to the point in place, so it must receive the
        // same n and alp that the search evaluated.
        double sx = alp * nx + (1.0 - alp) * (1.0 + alp) * x;
        double sy = alp * ny + (1.0 - alp) * (1.0 + alp) * y;
        double sz = alp * nz + (1.0 - alp) * (1.0 + alp) * z;
        double a = sx.Sqr() + sy.Sqr() + sz.Sqr();
        double b = 2 * (x * sx + y * sy + z * sz);
        double c = x.Sqr() + y.Sqr() + z.Sqr() - 1.0;
        double D = b.Sqr() - 4 * a * c;
        if (D < 0)
        {
            D = 0;
        }
        double ratio = (-b + Math.Sqrt(D)) / (2 * a);
        sx *= ratio;
        sy *= ratio;
        sz *= ratio * GeoPoint.EllipsoidOblatenessWGS84;
        x += sx;
        y += sy;
        z += sz;
    }

    [Conditional("DEBUG")]
    private static void Assert(bool condition, [CallerMemberName] string? memberName = null, [CallerFilePath] string? file = null, [CallerLineNumber] int line = 0)
    {
    }
}
