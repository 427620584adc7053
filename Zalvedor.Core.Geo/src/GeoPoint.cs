using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PositionFormat = Zalvedor.Core.Geo.PositionFormat;
using PositionFormatString = Zalvedor.Core.Geo.Formatting.PositionFormatString;
using GeoPointConverter = Zalvedor.Core.Geo.Formatting.GeoPointConverter;

namespace Zalvedor.Core.Geo;

/// <summary>
/// Encapsulates a geo-cartographic position: latitude and longitude specified as an {@link Angle} in degrees.
/// This class is immutable.
/// 
/// The latitude/longitude model used in this installation is the WGS-84 ellipsoid, within +-5 meters RMS.
/// </summary>
/// <remarks>(NavTools 4.11 AppendixH, GeoPoint class) Threading concerns: external synchronization may be required for multithreaded use
/// (though hopefully none is needed)</remarks>
[TypeConverter(typeof(GeoPointConverter))]
public readonly struct GeoPoint :
	IFormattable,
	IEquatable<GeoPoint>,
	ILatLon {
	/// <summary>
	/// GeoMath's latitude conversions read this copy through the static properties below.
	/// </summary>
	private const double s_EllipsoidMajor = 6378137;
	private const double s_EllipsoidMinor = 6356752.3142;
	private const double s_EllipsoidOblate = 0.996647189328169;
	private const double s_WGS84_Major = 6.378137E+6;
	private const double s_WGS84_Minor = 6.3567523142E+6;
	private const double s_dEllipsoidExcSqr = 0.006694380004260835;

	/// <summary>
	/// Earth's Meridional Arc Rectifying Gaussian Coefficients
	/// </summary>
	private const double s_dMAR_A0 = 0.9983242984492565;
	private const double s_dMAR_A2 = 0.0025146070658313307;
	private const double s_dMAR_A4 = 2.6390466054977716E-06;
	private const double s_dMAR_A6 = 3.4180461082234063E-09;

	/// <summary>
	/// The ctor keeps lat in [-90, 90] and lon in [-180, 180], or sets both to NaN.
	/// default(GeoPoint) is the valid point (0, 0).
	/// </summary>
	private readonly double _latGeodeticDeg;
	private readonly double _lonDeg;

	/// <summary>
	/// Out-of-range input yields Invalid rather than throwing.
	/// </summary>
	public static GeoPoint FromGeodetic(Angle latGeodetic, Angle lon) => new(latGeodetic.Degrees, lon.Degrees);

	public static GeoPoint FromGeodetic(double latGeodetic, double lon, AngleUnits u = AngleUnits.Degs) =>
		new(Angle.ConvertAngleToDegsFromUnit(u, latGeodetic), Angle.ConvertAngleToDegsFromUnit(u, lon));

	public static GeoPoint FromGeocentric(Angle latGeocentric, Angle lon) =>
		new(GeoMath.LatitudeGeodeticDegFromLatitudeGeocentricDeg(latGeocentric.Degrees),
			lon.Degrees);

	public static GeoPoint FromGeocentric(double latGeocentric, double lon, AngleUnits u) =>
		new(
			GeoMath.LatitudeGeodeticDegFromLatitudeGeocentricDeg(Angle.ConvertAngleToDegsFromUnit(u, latGeocentric)),
			Angle.ConvertAngleToDegsFromUnit(u, lon));

	public static GeoPoint FromParametric(Angle latParametric, Angle lon) =>
		new(GeoMath.LatitudeGeodeticDegFromLatitudeParametricDeg(latParametric.Degrees),
			lon.Degrees);

	public static GeoPoint FromParametric(double latParametric, double lon, AngleUnits u) =>
		new(GeoMath.LatitudeGeodeticDegFromLatitudeParametricDeg(Angle.ConvertAngleToDegsFromUnit(u, latParametric)),
			Angle.ConvertAngleToDegsFromUnit(u, lon));

	public static GeoPoint FromMeridional(Angle latMeridional, Angle lon) =>
		new(GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(latMeridional.Degrees),
			lon.Degrees);

	public static GeoPoint FromMeridional(double latMeridional, double lon, AngleUnits u) =>
		new(GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(Angle.ConvertAngleToDegsFromUnit(u, latMeridional)),
			Angle.ConvertAngleToDegsFromUnit(u, lon));

	/// <summary>
	/// Only ratios of the components are used, so any positive scaling of the vector gives the same
	/// point.
	/// </summary>
	public static GeoPoint FromCartesianParametric(Vector3D xyz) => LatLonGeodeticFromCartesian(xyz);

	public static GeoPoint FromCartesianParametric(double x, double y, double z) =>
		FromCartesianParametric(new(x, y, z));

	public static GeoPoint Invalid => new(double.NaN, double.NaN);

	private GeoPoint(double latGeodetic, double lon) {
		// NaN fails these patterns and makes the point invalid. Longitudes in (180, 360] wrap,
		// e.g. 270 becomes -90. Anything below -180 is invalid. -180 and 180 are both kept as
		// given.
		if (latGeodetic is >= -90 and <= 90 && lon is >= -180 and <= 360) {
			//if the input longitude is on the range [-180, 180], retain it as it is
			//if the input longitude is on the range (180, 360], retain the same geographical position by adjusting the longitude
			if (lon > 180)
				lon = lon - 360;

			_latGeodeticDeg = latGeodetic;
			_lonDeg = lon;
		} else {
			//if the inputs are invalid, our result will also be invalid
			//here we must set both to NaN, so that IsValid, above, will evaluate properly
			_latGeodeticDeg = _lonDeg = double.NaN;
		}
	}

	/// <summary>
	/// Checking only the latitude is enough because the ctor sets both fields to NaN together.
	/// </summary>
	public bool IsValid => !double.IsNaN(_latGeodeticDeg);

	public static implicit operator GeoPoint(SPoint sp) => sp.ToGeoPoint();

	public override int GetHashCode() {
		unchecked {
			int hash = 17;
			hash = hash * 23 + LatGeodetic.Degrees.GetHashCode();
			hash = hash * 23 + Lon.Degrees.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// GeoMath reads these four properties, so they define the ellipsoid for all the latitude
	/// conversions.
	/// </summary>
	public static double EllipsoidFirstEccentricitySquaredWGS84 => s_dEllipsoidExcSqr;
	public static double EllipsoidMajorWGS84 => s_WGS84_Major;
	public static double EllipsoidMinorWGS84 => s_WGS84_Minor;
	public static double EllipsoidOblatenessWGS84 => s_EllipsoidOblate;

	/// <summary>
	/// North geodetic latitude angle
	/// </summary>
	public Angle LatGeodetic => this.IsValid ? new(_latGeodeticDeg) : Angle.Invalid;

	/// <summary>
	/// North meridional latitude angle
	/// </summary>
	public Angle LatMeridional => this.IsValid
		? new(GeoMath.LatitudeMeridionalDegFromLatitudeGeodeticDeg(_latGeodeticDeg))
		: Angle.Invalid;

	/// <summary>
	/// North geocentric latitude angle
	/// </summary>
	public Angle LatGeocentric => this.IsValid
		? new(GeoMath.LatitudeGeocentricDegFromLatitudeGeodeticDeg(_latGeodeticDeg))
		: Angle.Invalid;

	/// <summary>
	/// North parametric latitude angle.
	/// </summary>
	public Angle LatParametric => this.IsValid
		? new(GeoMath.LatitudeParametricDegFromLatitudeGeodeticDeg(_latGeodeticDeg))
		: Angle.Invalid;

	/// <summary>
	/// East longitude angle.  Length of east-west parallel of latitude measured from Greenwich Meridian.
	/// </summary>
	public Angle Lon => this.IsValid ? new(_lonDeg) : Angle.Invalid;

	public CartesianParametricCoordinate CartesianParametric() => this.CartesianFromLatLonGeodetic();

	/// <summary>
	/// N-S distance between two parallels of latitude.  Distance between the Equator and the given parallel along the surface of the earth.
	/// </summary>
	public Distance MeridionalArcLength() {
		// The sign is stripped for the series and restored on the result. Example: at 90° the sine
		// terms vanish, leaving 6378137 × 0.9983243 × π/2 ≈ 10,001,966 m. An invalid point carries
		// NaN through to an invalid Distance.
		double latGeodeticRadians = this.LatGeodetic.Radians;
		bool bIsNegative = (latGeodeticRadians < 0.0);
		if (latGeodeticRadians < 0.0)
			latGeodeticRadians = -latGeodeticRadians;

		var sin2Lat = Math.Sin(2.0 * latGeodeticRadians);
		var sin4Lat = Math.Sin(4.0 * latGeodeticRadians);
		var sin6Lat = Math.Sin(6.0 * latGeodeticRadians);
		var dist = s_WGS84_Major * ((s_dMAR_A0 * latGeodeticRadians)
		                            - (s_dMAR_A2 * sin2Lat)
		                            + (s_dMAR_A4 * sin4Lat)
		                            - (s_dMAR_A6 * sin6Lat));

		return new(bIsNegative ? -dist : dist, Distance.Units.Metres);
	}

	public static double InverseMeridionalArcLength(AngleUnits eUnits, Distance dArcLength) {
		double dMeridionalArcLenMetres = dArcLength.ToMetres();
		bool bIsNegative = (dMeridionalArcLenMetres < 0.0);
		if (bIsNegative)
			dMeridionalArcLenMetres = -dMeridionalArcLenMetres;

		// The first guess inverts only the linear A0 term.
		var currentGuess = dMeridionalArcLenMetres / (EllipsoidMajorWGS84 * s_dMAR_A0);
		var eAccuracy = 0.000000005;

		// Should only take three or four iterations, so let's do no more than 10 just to make sure we don't hang the program
		for (int iteration = 0; iteration < 10; iteration++) {
			var sin2Lat = Math.Sin(2.0 * currentGuess);
			var sin4Lat = Math.Sin(4.0 * currentGuess);
			var sin6Lat = Math.Sin(6.0 * currentGuess);
			var currentGuessArcLen = EllipsoidMajorWGS84 * ((s_dMAR_A0 * currentGuess)
			                                                - (s_dMAR_A2 * sin2Lat)
			                                                + (s_dMAR_A4 * sin4Lat)
			                                                - (s_dMAR_A6 * sin6Lat));

			double delta = dMeridionalArcLenMetres - currentGuessArcLen;
			// On convergence the result is clamped so an overshoot cannot pass the pole.
			if (Math.Abs(delta) < eAccuracy) {
				if (currentGuess > MathX.HALFPI)
					currentGuess = MathX.HALFPI;
				// Radians are returned as computed; every other unit goes through degrees first.
				return (AngleUnits.Rads == eUnits) ? (bIsNegative ? -currentGuess : currentGuess) :
					Angle.ConvertAngleToUnitFromDegs(eUnits,
					                                           MathX.Deg(bIsNegative ? -currentGuess : currentGuess));
			}

			// compute the derivative of latMerid (one Newton-Raphson equation) and exstrapolate to next estimate
			var sinGuessLat = Math.Sin(currentGuess);
			// The step is the reciprocal of dM/dφ = a(1−e²)/(1−e²·sin²φ)^1.5. Minor axis times b/a
			// is b²/a, which equals a(1−e²).
			var denomTerm1 = (1.0 - s_dEllipsoidExcSqr * sinGuessLat * sinGuessLat);
			var denomTerm2 = (EllipsoidMinorWGS84 * EllipsoidOblatenessWGS84);
			var derivLat = ((denomTerm1 * Math.Sqrt(denomTerm1)) / denomTerm2);

			currentGuess += delta * derivLat;
		}

		// return value, converting back into geographic and/or degrees if necessary
		return (AngleUnits.Rads == eUnits) ? (bIsNegative ? -currentGuess : currentGuess) :
			Angle.ConvertAngleToUnitFromDegs(eUnits,
			                                           MathX.Deg(bIsNegative ? -currentGuess : currentGuess));
	}

	/// <summary>
	/// Meridional arc length per meridional part... length of east-west parallel of latitude, for conversion to/from 
	/// meridional parts.
	/// </summary>
	public Distance MeridionalArcLengthPerMeridionalPart(
		AngleUnits eMeridionalPartUnit) {
		// MIL-STD-2401A, IBCH, eq 50 and 51: http://www.posc.org/Epicentral/2DCRSfoundation/7790_2DCRSfoundation_v7_5.pdf
		// Specifically, I took radius of curvature in Prime Vertical (page 2-17, http://www.posc.org/Epicentral/2DCRSfoundation/7790_2DCRSfoundation_v7_5.pdf)
		// and multiplied it by cosine latitude to get the circumference of the local parallel of latitude.
		double cosLat = this.LatGeodetic.Cos();
		// This is the radius of the parallel, N·cosφ. Example: 6378137 m at the equator, and about
		// 3,197,100 m at 60°.
		double sinLat = this.LatGeodetic.Sin();
		var dist =
			EllipsoidMajorWGS84 * cosLat
			                    / Math.Sqrt(1.0 - s_dEllipsoidExcSqr * sinLat * sinLat);

		Distance d = new(dist, Distance.Units.Metres);

		// convert to meridional parts
		if (eMeridionalPartUnit != AngleUnits.Rads) {
			return Angle.ConvertAngleToDegsFromUnit(eMeridionalPartUnit,
				MathX.Rad(d.ToMetres())) * Distance.Metre;
		}
		else {
			return d;
		}
	}

	public override string ToString() => PositionFormat.Format(PositionFormat.Invariant, this);

	/// <summary>
	/// Failure throws InvalidOperationException carrying the input text.
	/// </summary>
	public static GeoPoint Parse(string inputString, CharacterSubstitutionTable? table) {
		if (!TryParse(inputString, out var gp, table))
			throw new InvalidOperationException("Invalid lat long string: " + inputString);
		return gp;
	}

	public static bool TryParse(string inputString, out GeoPoint gp, CharacterSubstitutionTable? table) {
		// One cursor is shared by every helper below, and each helper advances it past whatever it
		// consumed.
		int iterator = 0;

		// A null table means every character class is accepted.
		if (table == null)
			table = new(CharacterSubstitutionTable.CharacterTableType.AcceptsAnything);

		// latitude
		var latitude = GetCoordinate(true, inputString, ref iterator, table);
		if (!latitude.IsValid) {
			gp = Invalid;
			return false;
		}

		// 'latlon' separator
		GetSymbol(CharacterSubstitutionTable.TokenType.TokLatLonSep, inputString, ref iterator, table);

		// longitude
		var longitude = GetCoordinate(false, inputString, ref iterator, table);
		if (!longitude.IsValid) {
			//if we didn't get both, then we can't construct this
			gp = Invalid;
			return false;
		}

		// Longitude text is limited to ±180 here, although the ctor accepts up to 360, so "270E"
		// fails to parse.
		if (latitude.Abs().Value(AngleUnits.Degs) > 90.0 ||
		    longitude.Abs().Value(AngleUnits.Degs) > 180.0) {
			// lat lon out of range
			gp = Invalid;
			return false;
		}

		gp = new GeoPoint(latitude.Value(AngleUnits.Degs), longitude.Value(AngleUnits.Degs));
		return true;
	}

	private static Angle GetCoordinate(bool isLat, string inputString, ref int iterator,
		CharacterSubstitutionTable table) {
		// Results are ignored, so the leading spaces and the lat/lon marker are all optional.
		GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);

		if (isLat) {
			GetSymbol(CharacterSubstitutionTable.TokenType.TokLatPrefix, inputString, ref iterator,
				table);
		}
		else {
			GetSymbol(CharacterSubstitutionTable.TokenType.TokLonPrefix, inputString, ref iterator,
				table);
		}

		GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);

		var angle = GetAngle(inputString, ref iterator, table);
		if (!angle.IsValid) {
			// no angle could be read
			return Angle.Invalid;
		}

		// The hemisphere letter is optional, and S or W negates. A leading minus plus S or W
		// negates twice, so "-10S" reads as +10.
		var nsew = table.GetNSEW(inputString, ref iterator);
		if (nsew != null) {
			if (isLat) {
				if (nsew != CharacterSubstitutionTable.TokenType.TokN &&
				    nsew != CharacterSubstitutionTable.TokenType.TokS) {
					// north(south) must follow lat, not east/west
					return Angle.Invalid;
				}
			}
			else {
				if (nsew != CharacterSubstitutionTable.TokenType.TokE &&
				    nsew != CharacterSubstitutionTable.TokenType.TokW) {
					// east(west) must follow lon, not north/south
					return Angle.Invalid;
				}
			}

			// convert direction to number
			if (nsew == CharacterSubstitutionTable.TokenType.TokS || nsew == CharacterSubstitutionTable.TokenType.TokW)
				angle *= -1;
		}

		return angle;
	}

	/// <summary>
	/// A sign, then required degrees, optional minutes, and seconds only when the minutes have no
	/// decimal part.
	/// </summary>
	private static Angle GetAngle(string inputString, ref int iterator, CharacterSubstitutionTable table) {
		// get a '-'
		var negFlag = GetSymbol(CharacterSubstitutionTable.TokenType.TokMinus, inputString, ref iterator,
			table);

		// deg.min.seconds
		var hadDecimal = false;
		var ret = GetGeoNumber(CharacterSubstitutionTable.TokenType.TokDegree, inputString, ref iterator,
			table, out var dDeg, out hadDecimal);
		if (!ret) {
			// there MUST be a degree measurement
			return Angle.Invalid;
		}

		Angle angle = new(dDeg, AngleUnits.Degs);

		if (GetGeoNumber(CharacterSubstitutionTable.TokenType.TokMinute, inputString, ref iterator, table,
			    out var dMins, out hadDecimal)) {
			{
				// add to angle
				angle += new Angle(dMins, AngleUnits.Mins);

				// Example: "10 30.5" stops after minutes and gives 10 + 30.5/60 ≈ 10.5083°.
				if (!hadDecimal) {
					// if we didn't have a decimal representation of minutes, may have decimal seconds
					if (GetGeoNumber(CharacterSubstitutionTable.TokenType.TokSecond, inputString,
						    ref iterator, table, out var dSecs, out hadDecimal)) {
						angle += new Angle(dSecs, AngleUnits.Secs);
					}
				}
			}
		}

		return negFlag ? angle * -1 : angle;
	}

	/// <summary>
	/// (NavTools 4.6 codebase, Impl class, GetGeoNumber())
	/// </summary>
	private static bool GetGeoNumber(CharacterSubstitutionTable.TokenType identifier, string inputString,
		ref int iterator, CharacterSubstitutionTable table, out double value, out bool hadDecimal) {
		// Takes only the digits at the cursor. No digits, or more than int can hold, makes
		// int.TryParse fail and returns false without moving the cursor.
		string sNumChars = new(inputString[iterator..].ToCharArray().TakeWhile(char.IsDigit).ToArray());

		hadDecimal = false;

		if (int.TryParse(sNumChars, out int integerPart)) {
			// no decimal, so it's just an integer presence
			iterator += sNumChars.Length;

			// eat junk around identifier
			GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);
			GetSymbol(CharacterSubstitutionTable.TokenType.TokAngleComponentSep, inputString, ref iterator, table);
			GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);

			// eat identifier
			GetSymbol(identifier, inputString, ref iterator, table);
			GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);


			// if decimal separator, get more data
			if (GetSymbol(CharacterSubstitutionTable.TokenType.TokDecimal, inputString, ref iterator, table)) {
				// got a decimal separator, so it has decimals

				string fractionDigits = new(inputString[iterator..].ToCharArray()
					.TakeWhile(char.IsDigit).ToArray());
				// If no digits follow the separator, TryParse of "" fails and the integer part is
				// returned, with the separator already consumed. Example: "12." reads as 12.
				if (double.TryParse(fractionDigits, NumberStyles.Any, CultureInfo.InvariantCulture,
					    out double _)) {
					// The number is rebuilt with '.' and parsed invariantly, whatever character
					// the table accepted as the decimal token.
					value = double.Parse(sNumChars + '.' + fractionDigits,
						System.Globalization.NumberStyles.Any,
						System.Globalization.CultureInfo.InvariantCulture);
					hadDecimal = true;

					iterator += fractionDigits.Length;

					// eat junk around identifier
					GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);
					GetSymbol(CharacterSubstitutionTable.TokenType.TokAngleComponentSep, inputString, ref iterator,
						table);
					GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);

					// eat identifier
					GetSymbol(identifier, inputString, ref iterator, table);
					GetSymbol(CharacterSubstitutionTable.TokenType.TokSpace, inputString, ref iterator, table);

					return true;
				}
			}

			value = integerPart;
			return true;
		}
		else {
			value = 0;
			return false;
		}
	}

	private static bool GetSymbol(CharacterSubstitutionTable.TokenType token, string inputString, ref int iterator,
		CharacterSubstitutionTable table) => table.GetToken(token, inputString, ref iterator);

	/// <summary>
	/// Implements the IEquatable interfaces for comparison of positions.
	/// </summary>
	public bool Equals(GeoPoint other) {
		// Two invalid points are equal, and an invalid point never equals a valid one.
		if (!IsValid || !other.IsValid)
			return !IsValid && !other.IsValid;

		// Exact comparison, so longitudes 180 and -180 are different points here.
		if (_latGeodeticDeg == other._latGeodeticDeg && _lonDeg == other._lonDeg)
			return true;

		return false;
	}

	/// <summary>
	/// Determines whether the specified Object is equal to the position. 
	/// </summary>
	public override bool Equals(object? other) => (other is GeoPoint gp) && Equals(gp);

	/// <summary>
	/// Determines whether a Position is exactly identical to another Point.
	/// </summary>
	/// <param name="left">First Point to compare.</param>
	/// <param name="right">Second Point to compare.</param>
	/// <returns>True or False depending on whether the positions are the same.</returns>
	public static bool operator ==(GeoPoint left, GeoPoint right) => left.Equals(right);

	/// <summary>
	/// Determines whether a Position is not exactly identical to another Point.
	/// </summary>
	/// <param name="left">First Point to compare.</param>
	/// <param name="right">Second Point to compare.</param>
	/// <returns>True or False depending on whether the positions are different.</returns>
	public static bool operator !=(GeoPoint left, GeoPoint right) => !left.Equals(right);

	/// <summary>
	/// Determines if an object is exactly identical to another.
	/// </summary>
	public bool Identical(GeoPoint other) => Equals(other);

	/// <summary>
	/// One invalid point is distinct from a valid one; two invalid points are not distinct.
	/// </summary>
	public bool Distinct(GeoPoint other, Distance tolerance) {
		if (!IsValid || !other.IsValid)
			return !(IsValid == other.IsValid);

		if (!tolerance.IsValid) {
			// no tolerance given, just use Equals()
			return !Equals(other);
		}

		if (tolerance == Distance.Zero) {
			// honor the user, let's just use Equals() for 'tolerance' of zero
			return !Equals(other);
		}

		// ignore tolerances larger than this difference between positions
		// below conversion: value first in nmi, then convert to degs
		var eEpsilon = Math.Abs(tolerance.Value(Distance.Units.NauticalMiles) / 60.0);
		//nm-per-deg lat

		var dLat = Math.Abs(LatGeodetic.Degrees - other.LatGeodetic.Degrees);
		// eEpsilon is in degrees of latitude at one nautical mile per arcminute. Example: a 1852 m
		// tolerance gives 1/60 ≈ 0.0167°.
		var dLon = Math.Abs(Lon.Degrees - other.Lon.Degrees);

		// Takes the short way round the globe, e.g. 179 and -179 differ by 2°, not 358°.
		if (dLon > 180.0)
			dLon = 360.0 - dLon;

		// Holds the larger of the two latitudes. Its cosine shrinks dLon to an east-west span.
		var largerLat = (LatGeodetic.Degrees < other.LatGeodetic.Degrees) ? other.LatGeodetic.Degrees : LatGeodetic.Degrees;
		// The cheap tests run first. A latitude gap alone over tolerance is distinct. If the
		// unscaled sum is within tolerance, the cos-scaled sum is too, because cos ≤ 1, so the
		// points are not distinct. Only the remaining cases need the cosine.
		if (dLat - eEpsilon > 0.0)
			return true;
		else if (((MathX.Sqr(dLat) + MathX.Sqr(dLon)) <= MathX.Sqr(eEpsilon)))
			return false;
		else {
			var cosLat = Math.Cos(MathX.Rad(largerLat));
			return MathX.Sqr(dLat) + MathX.Sqr(cosLat) * MathX.Sqr(dLon) > MathX.Sqr(eEpsilon);
		}
	}

	/// <summary>
	/// Returns a geo-position given a cartesian coordinate in WGS-84 space.
	/// </summary>
	/// <returns>Lat/Lon position object .</returns>
	private static GeoPoint LatLonGeodeticFromCartesian<T>(T point)
		where T : IVector3D<double> {

		// MIL-STD-2401A, IBCH, eqn. 26, 29: http://www.posc.org/Epicentral/2DCRSfoundation/7790_2DCRSfoundation_v7_5.pdf
		var p = Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
		// For the parametric form, tan(geodetic) = (z/p)/(b/a). Input in ECEF metres would give a
		// different latitude.
		var latRad = Math.Atan2(point.Z, p * s_EllipsoidOblate);
		var lonRad = Math.Atan2(point.Y, point.X);
		// convert back into geographic
		return FromGeodetic(latRad, lonRad, AngleUnits.Rads);
	}

	private CartesianParametricCoordinate CartesianFromLatLonGeodetic() {
		if (!this.IsValid)
			return CartesianParametricCoordinate.FromParametric(double.NaN, double.NaN, double.NaN);

		// MIL-STD-2401A, IBCH, eq 25: http://www.posc.org/Epicentral/2DCRSfoundation/7790_2DCRSfoundation_v7_5.pdf
		double lat = Math.Atan(this.LatGeodetic.Tan() * EllipsoidOblatenessWGS84);
		// The result is a unit vector, not metres. Example: (0°, 0°) maps to (1, 0, 0).
		var cosLat = Math.Cos(lat);
		var x = cosLat * this.Lon.Cos();
		var y = cosLat * this.Lon.Sin();
		var z = Math.Sin(lat);

		return CartesianParametricCoordinate.FromParametric(x, y, z);
	}

	string IFormattable.ToString(string? format, IFormatProvider? formatProvider) =>
		PositionFormatString.ToStringHelper(this, format, formatProvider);

	/// <summary>
	/// Raw fields are returned, so an invalid point yields NaN for both values.
	/// </summary>
	double ILatLon.Latitude => _latGeodeticDeg;
	double ILatLon.Longitude => _lonDeg;
}
