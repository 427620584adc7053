using System;

namespace Zalvedor.Core.Geo;

/// <summary>
/// Holds constant values and algorithms used in Navigation Technologies.
/// </summary>
/// <remarks>(NavTools 4.11 AppendixH, NavigationTechnologies class)</remarks>
public static class GeoMath {
	/// <summary>
	/// The semi-major (equatorial) axis distance from the centre of the earth to its edge.  Measured in metres.
	/// "A" in the MIL references.
	/// </summary>
	public const double s_EllipsoidMajor = 6378137;

	/// <summary>
	/// The other, non-equatorial, semi-minor axis distance from the centre the earth to its edge.  Supposedly measured in metres.
	/// </summary>
	public const double s_EllipsoidMinor = 6356752.3142;

	/// <summary>
	/// Ratio of the semi-minor axis to the semi-major axis.
	/// </summary>
	public const double s_EllipsoidOblate = 0.996647189328169;

	/// <summary>
	/// Earth's major ellipsoid axis
	/// </summary>
	public const double s_WGS84_Major = 6.378137E+6;

	/// <summary>
	/// Earth's minor ellipsoid axis
	/// </summary>
	public const double s_WGS84_Minor = 6.3567523142E+6;

	/// <summary>
	/// Derived from e^2 = 2 * B - B^2
	/// </summary>
	public const double s_dEllipsoidExcSqr = 0.006694380004260835;

	/// <summary>
	/// Earth's Meridional Arc Rectifying Gaussian Coefficients
	/// </summary>
	public const double s_dMAR_A0 = 0.9983242984492565;
	/// <summary>
	/// The methods below read the ellipsoid values through GeoPoint's properties, not these
	/// constants, so editing these constants does not change their results.
	/// </summary>
	public const double s_dMAR_A2 = 0.0025146070658313307;
	public const double s_dMAR_A4 = 2.6390466054977716E-06;
	public const double s_dMAR_A6 = 3.4180461082234063E-09;

	/// <summary>
	/// tan(geodetic) = tan(parametric) / (b/a). Example: 45° parametric gives about 45.096°
	/// geodetic.
	/// </summary>
	public static double LatitudeGeodeticDegFromLatitudeParametricDeg(double latParametricDeg) =>
		MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(latParametricDeg)) / GeoPoint.EllipsoidOblatenessWGS84));

	public static double LatitudeGeodeticDegFromLatitudeGeocentricDeg(double latGeocentricDeg) {
		// divide by the square of the oblateness
		return MathX.Deg(
			Math.Atan(Math.Tan(MathX.Rad(latGeocentricDeg)) / 0.9933056199957391));
	}

	public static double LatitudeParametricDegFromLatitudeGeodeticDeg(double latGeodeticDeg) =>
		MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(latGeodeticDeg)) * GeoPoint.EllipsoidOblatenessWGS84));

	/// <summary>
	/// The result is odd in its input, so the sign is stripped, the iteration runs on a
	/// non-negative value, and the sign is restored at the end.
	/// </summary>
	public static double LatitudeGeodeticDegFromLatitudeMeridionalDeg(
		double latMeridional) {
		// ref (via MIL-STD-2401A): http: // mathworld.wolfram.com/GudermannianFunction.html, also known as the inverse Mercator function
		// redone with Newton's method

		// given a meridional angle, find geodetic angle such that it satisfies
		//    lat_meridional = ln(tan(M_PI_4 + lat_geodetic / 2)) - e * ln((1+e*sin(lat_geodetic))/(1-e*sin(lat_geodetic))) / 2

		bool bIsNegative = (latMeridional < 0.0);
		// The input is the Mercator meridional part in degrees. The first estimate is the
		// spherical inverse, 2·atan(e^ψ) − π/2.
		double latMeridionalRadians = MathX.Rad(bIsNegative ? -latMeridional : latMeridional);

		// First estimate of latitude from latitude meridional
		double latGeodeticRadians =
			(Math.Atan(Math.Exp(latMeridionalRadians)) - MathX.QUARTERPI) * 2.0;

		// Check for very close or very distant
		double eAccuracy;
		{
			var latAbs = Math.Abs(latGeodeticRadians);
			// The tolerance is chosen from the spherical first estimate, not the converged
			// latitude, and loosens toward the pole.
			switch (latAbs) {
				// between 0 and 20 degrees, at least
				case < 0.34906:
					eAccuracy = 1.0E-15;
					break;
				// between 20 and 89 degrees, at least
				case < 1.5533:
					eAccuracy = 1.0E-13;
					break;
				// between 89 and 89.99 or so degrees, at least
				case < 1.5706218:
					eAccuracy = 1.0E-11;
					break;
				default:
					eAccuracy = 0.000000001;
					break;
			}
		}

		// Should only take 2-4 iterations, but do 10 just to be certain
		for (int iteration = 0; iteration < 10; iteration++) {
			double sinLatGeod = Math.Sin(latGeodeticRadians);
			// (e/2)·ln((1+e·sinφ)/(1−e·sinφ)) expands as e²·sinφ·(1 + t/3 + t²/5 + …), with t =
			// e²·sin²φ. This truncation must stay identical to the one in
			// LatitudeMeridionalDegFromLatitudeGeodeticDeg, or the two stop being inverses.
			double term1 = GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinLatGeod * sinLatGeod;
			double latMerid = Math.Log(Math.Tan(MathX.QUARTERPI + (latGeodeticRadians / 2.0)))
			                  - (GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinLatGeod *
			                     (1 + (term1 * (1.0 / 3.0 + (term1 / 5.0)))));

			double latMerToFindResid = latMeridionalRadians - latMerid;
			// After ten steps the loop ends regardless, and the last estimate is returned.
			if (Math.Abs(latMerToFindResid) < eAccuracy)
				break;

			// compute the derivative of latMerid (one Newton-Raphson equation) and apply to present estimate of latGeodetic
			double denom = (Math.Cos(latGeodeticRadians)
			                * (1 - GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinLatGeod *
			                   sinLatGeod)) / Math.Pow(GeoPoint.EllipsoidOblatenessWGS84, 2);
			// denom is the reciprocal of dψ/dφ = (1−e²)/(cosφ·(1−e²·sin²φ)). It uses (b/a)² =
			// 1−e²: 0.996647…² ≈ 0.993306 ≈ 1 − 0.006694. The product is therefore one Newton
			// step.
			double residual = latMerToFindResid * denom;

			latGeodeticRadians += residual;
		}

		return MathX.Deg(bIsNegative ? -latGeodeticRadians : latGeodeticRadians);
	}

	/// <summary>
	/// This returns ψ converted from radians to degrees. Example: 0° maps to 0.
	/// </summary>
	public static double LatitudeMeridionalDegFromLatitudeGeodeticDeg(double latGeodeticDeg) {
		bool bIsNegative = latGeodeticDeg < 0.0;
		double latGeodeticRadians = MathX.Rad(bIsNegative ? -latGeodeticDeg : latGeodeticDeg);
		double sinLatGeod = Math.Sin(latGeodeticRadians);
		double term1 = GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinLatGeod * sinLatGeod;
		double latMeridional = Math.Log(Math.Tan(MathX.QUARTERPI + (latGeodeticRadians / 2.0)))
		                       - (GeoPoint.EllipsoidFirstEccentricitySquaredWGS84 * sinLatGeod *
		                          (1 + (term1 * (1.0 / 3.0 + (term1 / 5.0)))));
		return MathX.Deg(bIsNegative ? -latMeridional : latMeridional);
	}

	public static double LatitudeParametricDegFromLatitudeGeocentricDeg(double latGeocentricDeg) =>
		MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(latGeocentricDeg)) / GeoPoint.EllipsoidOblatenessWGS84));

	/// <summary>
	/// tan(geocentric) = (b/a)²·tan(geodetic).
	/// </summary>
	public static double LatitudeGeocentricDegFromLatitudeGeodeticDeg(double latGeodeticDeg) {
		return MathX.Deg(Math.Atan(
			Math.Tan(MathX.Rad(latGeodeticDeg)) * GeoPoint.EllipsoidOblatenessWGS84 *
			GeoPoint.EllipsoidOblatenessWGS84));
	}

	public static double LatitudeGeocentricDegFromLatitudeParametricDeg(double latParametricDeg) =>
		MathX.Deg(Math.Atan(Math.Tan(MathX.Rad(latParametricDeg)) * GeoPoint.EllipsoidOblatenessWGS84));
}
