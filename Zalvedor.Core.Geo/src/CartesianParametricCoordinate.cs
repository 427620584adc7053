/*
 * Stores a point as a Cartesian vector in parametric-latitude form and converts it to and from the
 * geodetic and geocentric forms. Every factory ends in the private constructor. That constructor
 * marks points at the centre as invalid and otherwise rescales the vector along its ray from the
 * centre, using the GeoPoint WGS84 constants. The geodetic and geocentric factories first replace
 * the input's elevation angle with a parametric one while keeping its horizontal direction. XYZ
 * applies the inverse angle maps and returns either a unit vector or one rescaled by the same
 * formula as the constructor.
 */
using System;
using System.Globalization;

namespace Zalvedor.Core.Geo
{
    public readonly struct CartesianParametricCoordinate : IVector3D<double>, IVector<double>, IFormattable, IEquatable<CartesianParametricCoordinate>
    {
        /// <summary>
        /// The vector in parametric form; NaN in X marks an invalid coordinate.
        /// </summary>
        private readonly Vector3D _xyz;

        public static CartesianParametricCoordinate FromParametric(double xPara, double yPara, double zPara)
            => new CartesianParametricCoordinate(xPara, yPara, zPara);

        public static CartesianParametricCoordinate FromGeodetic(double xGeod, double yGeod, double zGeod)
            => CartesianParametricFromCartesianGeodetic(xGeod, yGeod, zGeod);

        public static CartesianParametricCoordinate FromGeocentric(double xGeoc, double yGeoc, double zGeoc)
            => CartesianParametricFromCartesianGeocentric(xGeoc, yGeoc, zGeoc);

        /// <summary>
        /// Each Distance is turned into metres and then rescaled like any other input.
        /// </summary>
        public static CartesianParametricCoordinate FromWGS84Distances(Distance xPara, Distance yPara, Distance zPara)
            => new CartesianParametricCoordinate(xPara.ToMetres(), yPara.ToMetres(), zPara.ToMetres());

        private CartesianParametricCoordinate(double x, double y, double z)
        {
            double majA = GeoPoint.EllipsoidMajorWGS84;
            double minB = GeoPoint.EllipsoidMinorWGS84;
            double f = GeoPoint.EllipsoidOblatenessWGS84;
            // k is the ellipsoid equation (x²+y²)/a² + z²/b², which equals 1 for a point on the
            // surface.
            double k = (x * x + y * y) / (majA * majA) + (z * z) / (minB * minB);
            // A k this small means the point is at or near the centre, where there is no
            // direction, so the result is Vector3D.Invalid.
            if (k < 1e-14)
            {
                _xyz = Vector3D.Invalid;
                return;
            }
            // Points already on the surface to within 1e-14 are kept exactly, which avoids a
            // rescale that would only add rounding.
            if (Math.Abs(k - 1.0) < 1e-14)
            {
                _xyz = new Vector3D(x, y, z);
                return;
            }
            // All three components share the one factor rho, so the direction from the centre is
            // kept and only the distance changes.
            double rho = minB / Math.Sqrt(MathX.Sqr(x * f) + MathX.Sqr(y * f) + MathX.Sqr(z));
            _xyz = new Vector3D(x * rho, y * rho, z * rho);
        }

        public bool IsValid => !double.IsNaN(_xyz.X);

        public override int GetHashCode() => _xyz.GetHashCode();

        // Values in different latitude forms
        public Vector3D XYZ(LatitudeType latitudeType, NormalisationType normalisation)
        {
            XYZ(out double x, out double y, out double z, latitudeType, normalisation);
            return new Vector3D(x, y, z);
        }

        public void XYZ(out double x, out double y, out double z, LatitudeType latitudeType, NormalisationType normalisation)
        {
            Vector3D xyz = _xyz;
            // Only the parametric case reads the stored vector directly, and any normalisation
            // other than Normalised returns it unscaled. An unknown latitude type throws
            // InvalidOperationException.
            switch (latitudeType)
            {
                case LatitudeType.Parametric:
                    if (normalisation == NormalisationType.Normalised)
                    {
                        var normalised = xyz.Normalised();
                        x = normalised.X;
                        y = normalised.Y;
                        z = normalised.Z;
                    }
                    else
                    {
                        x = xyz.X;
                        y = xyz.Y;
                        z = xyz.Z;
                    }
                    break;
                case LatitudeType.Geocentric:
                    CartesianGeocentricFromCartesianParametric(this, out x, out y, out z, normalisation);
                    break;
                case LatitudeType.Geodetic:
                    CartesianGeodeticFromCartesianParametric(this, out x, out y, out z, normalisation);
                    break;
                default:
                    throw new InvalidOperationException("Type of latitude not recognised");
            }
        }

        // Equality
        public bool Equals(CartesianParametricCoordinate other)
        {
            // Two invalid coordinates are equal, and an invalid one is never equal to a valid one,
            // as in Angle and Bearing. Valid coordinates defer to Vector3D equality.
            if (!IsValid || !other.IsValid)
                return !IsValid && !other.IsValid;
            return _xyz.Equals(other._xyz);
        }

        public override bool Equals(object? other) => other is CartesianParametricCoordinate && Equals((CartesianParametricCoordinate)other!);

        public static bool operator ==(CartesianParametricCoordinate left, CartesianParametricCoordinate right) => left.Equals(right);
        public static bool operator !=(CartesianParametricCoordinate left, CartesianParametricCoordinate right) => !left.Equals(right);

        public bool Identical(CartesianParametricCoordinate other) => Equals(other);

        /// <summary>
        /// Returns true when the straight-line gap is at least the tolerance in metres. Points 3 m
        /// apart in X and 4 m apart in Y are 5 m apart, so a 5 m tolerance counts them as distinct.
        /// Unlike Angle and Bearing, a gap equal to the tolerance counts as distinct here. Validity
        /// is handled as in Angle.Distinct.
        /// </summary>
        public bool Distinct(CartesianParametricCoordinate other, Distance tolerance)
        {
            if (!tolerance.IsValid) return !Equals(other);
            if (!IsValid && !other.IsValid) return false;
            if (!IsValid || !other.IsValid) return true;
            Vector3D xyz = _xyz;
            Vector3D other_xyz = other._xyz;
            double dX = xyz.X - other_xyz.X;
            double dY = xyz.Y - other_xyz.Y;
            double dZ = xyz.Z - other_xyz.Z;
            return Math.Sqrt(MathX.Sqr(dX) + MathX.Sqr(dY) + MathX.Sqr(dZ)) >= tolerance.ToMetres();
        }

        // Computation methods
        private static CartesianParametricCoordinate CartesianParametricFromCartesianGeodetic(double xGeodMetres, double yGeodMetres, double zGeodMetres)
        {
            // rho is the horizontal distance. Below 1e-7 the point is treated as lying on the
            // polar axis and goes to the constructor unchanged.
            double rho = Math.Sqrt(xGeodMetres * xGeodMetres + yGeodMetres * yGeodMetres);
            if (rho < 1e-7)
            {
                return new CartesianParametricCoordinate(xGeodMetres, yGeodMetres, zGeodMetres);
            }
            // Only the elevation angle changes. z scaled by the oblateness constant, taken against
            // rho, gives the parametric angle, and the horizontal direction x/rho, y/rho is kept.
            // For input (3, 4, 0), rho is 5 and theta is 0, so the unit vector (0.6, 0.8, 0) goes
            // to the constructor to be rescaled.
            double theta = Math.Atan2(zGeodMetres * GeoPoint.EllipsoidOblatenessWGS84, rho);
            double cosTheta = Math.Cos(theta);
            double r = cosTheta / rho;
            double x = r * xGeodMetres;
            double y = r * yGeodMetres;
            double z = Math.Sin(theta);
            return new CartesianParametricCoordinate(x, y, z);
        }

        private static CartesianParametricCoordinate CartesianParametricFromCartesianGeocentric(double xGeocMetres, double yGeocMetres, double zGeocMetres)
        {
            double rho = Math.Sqrt(xGeocMetres * xGeocMetres + yGeocMetres * yGeocMetres);
            if (rho < 1e-7)
            {
                return new CartesianParametricCoordinate(xGeocMetres, yGeocMetres, zGeocMetres);
            }
            // Follows the same steps as the geodetic factory, but the oblateness constant scales
            // rho instead of z, so the angle map runs the other way.
            double theta = Math.Atan2(zGeocMetres, rho * GeoPoint.EllipsoidOblatenessWGS84);
            double cosTheta = Math.Cos(theta);
            double r = cosTheta / rho;
            double x = r * xGeocMetres;
            double y = r * yGeocMetres;
            double z = Math.Sin(theta);
            return new CartesianParametricCoordinate(x, y, z);
        }

        private static void CartesianGeocentricFromCartesianParametric(CartesianParametricCoordinate xyzParametric,
            out double xGeoc, out double yGeoc, out double zGeoc, NormalisationType n)
        {
            // Works on the unit-length direction, so the stored scale does not matter. An invalid
            // coordinate gives NaN in all three outputs before the normalisation type is checked.
            if (!xyzParametric.IsValid)
            {
                xGeoc = double.NaN;
                yGeoc = double.NaN;
                zGeoc = double.NaN;
                return;
            }

            Vector3D xyzNorm = xyzParametric.Normalised();
            double xN = xyzNorm.X;
            double yN = xyzNorm.Y;
            double zN = xyzNorm.Z;

            double rho = Math.Sqrt(MathX.Sqr(xN) + MathX.Sqr(yN));
            // Near the polar axis the angle map is skipped: Normalised returns the unit vector and
            // WGS84 returns the stored components. Any other normalisation value falls through to
            // the general path and is rejected by the final switch.
            if (rho < 1e-7)
            {
                switch (n)
                {
                    case NormalisationType.Normalised:
                        xGeoc = xyzNorm.X;
                        yGeoc = xyzNorm.Y;
                        zGeoc = xyzNorm.Z;
                        return;
                    case NormalisationType.WGS84:
                        xGeoc = xyzParametric.X;
                        yGeoc = xyzParametric.Y;
                        zGeoc = xyzParametric.Z;
                        return;
                }
            }

            // This is the inverse of the map in CartesianParametricFromCartesianGeocentric. Here
            // tan theta becomes zN·f/rho, where that factory divided by f, so a round trip returns
            // the starting direction.
            double theta = Math.Atan2(zN * GeoPoint.EllipsoidOblatenessWGS84, rho);
            double cosTheta = Math.Cos(theta);
            double r = cosTheta / rho;

            // These three values always form a unit vector, since cos²θ(xN²+yN²)/rho² + sin²θ = 1,
            // and that is what Normalised returns.
            xGeoc = r * xN;
            yGeoc = r * yN;
            zGeoc = Math.Sin(theta);

            switch (n)
            {
                case NormalisationType.Normalised:
                    return;
                case NormalisationType.WGS84:
                {
                    // WGS84 rescales with the same factor formula as the constructor, along the
                    // direction just computed.
                    double rhoSqr = MathX.Sqr(xGeoc * GeoPoint.EllipsoidOblatenessWGS84)
                                    + MathX.Sqr(yGeoc * GeoPoint.EllipsoidOblatenessWGS84)
                                    + MathX.Sqr(zGeoc);
                    double k = GeoPoint.EllipsoidMinorWGS84 / Math.Sqrt(rhoSqr);
                    xGeoc *= k;
                    yGeoc *= k;
                    zGeoc *= k;
                    return;
                }
                default:
                    throw new InvalidOperationException("Normalisation type not recognised");
            }
        }

        private static void CartesianGeodeticFromCartesianParametric(CartesianParametricCoordinate xyzParametric,
            out double xGeod, out double yGeod, out double zGeod, NormalisationType n)
        {
            // Mirrors the geocentric converter step for step, including the NaN outputs and the
            // polar-axis shortcut; only the angle map differs.
            if (!xyzParametric.IsValid)
            {
                xGeod = double.NaN;
                yGeod = double.NaN;
                zGeod = double.NaN;
                return;
            }

            Vector3D xyzNorm = xyzParametric.Normalised();
            double xN = xyzNorm.X;
            double yN = xyzNorm.Y;
            double zN = xyzNorm.Z;

            double rho = Math.Sqrt(MathX.Sqr(xN) + MathX.Sqr(yN));
            if (rho < 1e-7)
            {
                switch (n)
                {
                    case NormalisationType.Normalised:
                        xGeod = xyzNorm.X;
                        yGeod = xyzNorm.Y;
                        zGeod = xyzNorm.Z;
                        return;
                    case NormalisationType.WGS84:
                        xGeod = xyzParametric.X;
                        yGeod = xyzParametric.Y;
                        zGeod = xyzParametric.Z;
                        return;
                }
            }

            // This is the inverse of the map in CartesianParametricFromCartesianGeodetic, which
            // multiplied z by f. Dividing by f here returns the original geodetic direction on a
            // round trip.
            double theta = Math.Atan2(zN, rho * GeoPoint.EllipsoidOblatenessWGS84);
            double cosTheta = Math.Cos(theta);
            double r = cosTheta / rho;

            xGeod = r * xN;
            yGeod = r * yN;
            zGeod = Math.Sin(theta);

            switch (n)
            {
                case NormalisationType.Normalised:
                    return;
                case NormalisationType.WGS84:
                {
                    double rhoSqr = MathX.Sqr(xGeod * GeoPoint.EllipsoidOblatenessWGS84)
                                    + MathX.Sqr(yGeod * GeoPoint.EllipsoidOblatenessWGS84)
                                    + MathX.Sqr(zGeod);
                    double k = GeoPoint.EllipsoidMinorWGS84 / Math.Sqrt(rhoSqr);
                    xGeod *= k;
                    yGeod *= k;
                    zGeod *= k;
                    return;
                }
                default:
                    throw new InvalidOperationException("Normalisation type not recognised");
            }
        }

        // String conversions
        public string ToString(string format) => ToString(format, CultureInfo.CurrentCulture);

        public string ToString(string? format, IFormatProvider provider)
        {
            // Matching ignores case and surrounding spaces. A null format stays null and falls
            // through to the plain ToString.
            format = format?.Trim().ToUpperInvariant();
            if (format == "VERTICAL")
            {
                // Prints each component in metres on its own line with one decimal.
                return string.Format(provider, "{0:F1}m \n {1:F1}m \n {2:F1}m", X, Y, Z);
            }
            return ToString();
        }

        public override string ToString() => _xyz.ToString();

        // Implement IVector3D<double> by delegating to _xyz
        public double X => _xyz.X;
        public double Y => _xyz.Y;
        public double Z => _xyz.Z;
        public double Length => _xyz.Length;

        /// <summary>
        /// Returns the unit direction and leaves the stored vector unchanged.
        /// </summary>
        public Vector3D Normalised() => _xyz.Normalised();

        public double[] Components => _xyz.Components;

        /// <summary>
        /// Selects the output scale in XYZ: Normalised gives unit vectors, and WGS84 rescales with
        /// the ellipsoid constants.
        /// </summary>
        public enum NormalisationType
        {
            Normalised = 0,
            WGS84 = 1,
        }
    }
}
