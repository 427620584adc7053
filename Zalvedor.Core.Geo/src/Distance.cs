using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Zalvedor.Core.Geo {
	/// <summary>
	/// Encapsulates a floating-point distance.  This struct is immutable.
	/// This implementation uses System.Double precision floating-point values to represent distance, NOT any current DirectX type.
	/// </summary>
	public readonly struct Distance : IComparable<Distance>, IEquatable<Distance>, IFormattable {
		/// <summary>
		/// Unit of measurement of distance: Kilometres, Nautical Miles, Statute Miles, Data Miles, Cables, Metres, Yards, Feet, Inches,
		/// Fathoms, Millimetres, and Centimetres.
		/// </summary>
		public enum Units {
			/// <summary>
			/// Each member's integer value indexes s_suffixes, s_convert_to_metres and
			/// s_convert_from_metres. Inserting or reordering a member means making the same change
			/// in all three arrays.
			/// </summary>
			Kilometres,
			NauticalMiles,
			StatuteMiles,
			DataMiles,
			Cables,
			Metres,
			Yards,
			Feet,
			Inches,
			Fathoms,
			Millimetres,
			Centimetres
		}

		/// <summary>
		/// Suffix matching in ToString(format, provider) is case-sensitive, so "M" (nautical miles)
		/// and "m" (metres) stay distinct. The entries are joined into a regex alternation without
		/// escaping, so none may contain regex metacharacters.
		/// </summary>
		private static readonly string[] s_suffixes
			= new[] {"km", "M", "mi", "dm", "ca", "m", "yd", "ft", "\"", "f", "mm", "cm"};

		/// <summary>
		/// Always held in metres, and NaN marks Invalid; default(Distance) is a valid zero. The
		/// static fields below initialise in textual order, so s_convert_to_metres must stay above
		/// s_convert_from_metres and above Metre..Inch, which read it through the public
		/// constructor.
		/// </summary>
		private readonly double _val;
		// input units to metres
		private static readonly double[] s_convert_to_metres =
			new[] {
				1000,
				_NmToMetres,
				_SmToMetres,
				_DmToMetres,
				_CbToMetres,
				1,
				_YdToMetres,
				_FtToMetres,
				_InToMetres,
				_FmToMetres,
				0.001,
				0.01
			};
		// metres to output units
		private static readonly double[] s_convert_from_metres =
			new[] {
				0.001,
				1.0 / s_convert_to_metres[(int)Units.NauticalMiles],
				1.0 / s_convert_to_metres[(int)Units.StatuteMiles],
				1.0 / s_convert_to_metres[(int)Units.DataMiles],
				1.0 / s_convert_to_metres[(int)Units.Cables],
				1,
				1.0 / s_convert_to_metres[(int)Units.Yards],
				1.0 / s_convert_to_metres[(int)Units.Feet],
				1.0 / s_convert_to_metres[(int)Units.Inches],
				1.0 / s_convert_to_metres[(int)Units.Fathoms],
				1000,
				100
			};

		/// <summary>
		/// One metre distance.
		/// </summary>
		public static readonly Distance Metre = new(1.0, Units.Metres);
		/// <summary>
		/// One kilometre distance.
		/// </summary>
		public static readonly Distance Kilometre = new(1.0, Units.Kilometres);
		/// <summary>
		/// One nautical mile distance.
		/// </summary>
		public static readonly Distance NauticalMile = new(1.0, Units.NauticalMiles);
		/// <summary>
		/// One millimetre distance.
		/// </summary>
		public static readonly Distance Millimetre = new(1.0, Units.Millimetres);
		/// <summary>
		/// One inch distance.
		/// </summary>
		public static readonly Distance Inch = new(1.0, Units.Inches);
		/// <summary>
		/// Zero distance.
		/// </summary>
		public static readonly Distance Zero = new(0.0);
		/// <summary>
		/// Represents an invalid distance.
		/// </summary>
		public static readonly Distance Invalid = new(double.NaN);

		#region Constants

		private const double _CbToMetres = 185.20000000000002;
		private const double _DmToMetres = 1828.8;
		private const double _FmToMetres = 1.8288;
		private const double _FtToMetres = 0.30479999999999996;
		private const double _InToMetres = 0.0254;
		private const double _NmToMetres = 1852;
		private const double _SmToMetres = 1609.344;
		private const double _YdToMetres = 0.9144;

		#endregion

		/// <summary>
		/// Takes metres as given with no conversion. The operators rely on this so they can work
		/// directly on _val.
		/// </summary>
		private Distance(double val) {
			_val = val;
		}

		/// <summary>
		/// Create a new Distance, converting the supplied units to Metres.
		/// </summary>
		/// <param name="val">Value of the Distance in the provided Units.</param>
		/// <param name="u">Units of the provided value.</param>
		public Distance(double val, Units u) {
			// A Units value outside the enum indexes past the array and throws. Example: new
			// Distance(2, NauticalMiles) stores 3704 metres.
			_val = val * s_convert_to_metres[(int)u];
		}

		/// <summary>
		/// Create a new Distance from value in metres.
		/// </summary>
		/// <param name="val">Value of the Distance in metres.</param>
		public static Distance FromMetres(double val) {
			return new Distance(val);
		}

		/// <summary>
		/// Create a new Distance from value in nautical miles.
		/// </summary>
		/// <param name="val">Value of the Distance in nautical miles.</param>
		public static Distance FromNauticalMiles(double val) {
			return new Distance(val, Units.NauticalMiles);
		}

		/// <summary>
		/// Return a valid Distance, which is either this one, or supplied default if this Distance is invalid.
		/// </summary>
		public Distance GetValueOrDefault() => GetValueOrDefault(Zero);

		/// <summary>
		/// Return a valid Distance, which is either this one, or supplied default if this Distance is invalid.
		/// </summary>
		public Distance GetValueOrDefault(Distance @default) => IsValid ? this : @default;

		/// <summary>
		/// Retrieves the Distance Value, converted into the supplied units.
		/// </summary>
		/// <param name="u">Units to convert value into.</param>
		/// <returns>Distance as double value in the supplied Units.</returns>
		public double Value(Units u) => _val * s_convert_from_metres[(int)u];

		/// <summary>
		/// Gets the Distance value in Metres.
		/// </summary>
		/// <returns></returns>
		public double ToMetres() => _val;

		/// <summary>
		/// Signals if the Distance contained is a valid, non-NaN, value.  Returns true if valid.  Returns false if invalid.
		/// </summary>
		public bool IsValid => !double.IsNaN(_val);

		/// <summary>Add two distances together to get their sum.</summary>
		/// <param name="left">The augend.</param>
		/// <param name="right">The addend.</param>
		/// <returns>The sum of the two distances.</returns>
		public static Distance operator +(Distance left, Distance right) => new(left._val + right._val);

		/// <summary>Divide a distance by a scalar to get a smaller one.</summary>
		/// <param name="left">The dividend.</param>
		/// <param name="right">The divisor.</param>
		/// <returns>The quotient of the two distances.</returns>
		public static Distance operator /(Distance left, double right) => new(left._val / right);

		/// <summary>Divide a scalar by a distance to get a value.</summary>
		/// <param name="left">The dividend.</param>
		/// <param name="right">The divisor.</param>
		/// <returns>The quotient of the two distances.</returns>
		public static Distance operator /(double left, Distance right) => new(left / right._val);

		/// <summary>Divide a distance by a distance to get a value.</summary>
		/// <param name="left">The dividend.</param>
		/// <param name="right">The divisor.</param>
		/// <returns>The quotient of the two distances.</returns>
		// ReSharper disable once SuggestBaseTypeForParameter
		public static double operator /(Distance left, Distance right) => left._val / right._val;

		/// <summary>Scale a distance by some scalar to get a larger one.</summary>
		/// <param name="left">The multiplicand.</param>
		/// <param name="right">The multiplier.</param>
		/// <returns>The product of the two distances.</returns>
		public static Distance operator *(Distance left, double right) => new(left._val * right);

		/// <summary>Multiply a scalar by a distance to get a larger one.</summary>
		/// <param name="left">The multiplicand.</param>
		/// <param name="right">The multiplier.</param>
		/// <returns>The product of the two distances.</returns>
		public static Distance operator *(double left, Distance right) => new(left * right._val);

		/// <summary>Determine the difference, the remainder, from subtracting one distance from another.</summary>
		/// <param name="left">The minuend.</param>
		/// <param name="right">The subtrahend.</param>
		/// <returns>The difference between the two distances.</returns>
		public static Distance operator -(Distance left, Distance right) => new(left._val - right._val);

		/// <summary>Reverses the direction of a given distance.</summary>
		/// <param name="d">The distance to negate.</param>
		/// <returns>A distance facing the opposite direction.</returns>
		public static Distance operator -(Distance d) => new(-d._val);

		/// <summary>
		/// Gets the absolute value of the distance.
		/// </summary>
		/// <returns>The absolute value of the distance.</returns>
		public Distance Abs() => new(Math.Abs(_val));

		/// <summary>
		/// Overridden method returns a hash code of the state of this Distance.
		/// </summary>
		public override int GetHashCode() => _val.GetHashCode();

		/// <summary>
		/// Implements the IEquatable interface for comparison of distances.
		/// </summary>
		public bool Equals(Distance other) {
			// Two invalid distances count as equal, unlike double NaN, so Invalid == Invalid is
			// true.
			if (!IsValid || !other.IsValid)
				return !IsValid && !other.IsValid;

			// Exact comparison with no tolerance; Distinct is the tolerant test.
			return _val == other._val;
		}

		/// <summary>
		/// Determines whether the specified Object is equal to the Distance.
		/// Supports the IEquatable{Distance} interface, for efficient comparison of distances.
		/// </summary>
		public override bool Equals(object? other) => other is Distance d && Equals(d);

		/// <summary>Determine if two distances point the same way and have the same magnitude.</summary>
		/// <param name="left">One distance to compare.</param>
		/// <param name="right">Another distance to compare.</param>
		/// <returns>True if the distances are equal; false if they are not equal.</returns>
		public static bool operator ==(Distance left, Distance right) => left.Equals(right);

		/// <summary>Determine if two distances don't point the same way or don't have the same magnitude</summary>
		/// <param name="left">One distance to compare</param>
		/// <param name="right">Another distance to compare</param>
		/// <returns>True if the distances are not equal; false if they are equal</returns>
		public static bool operator !=(Distance left, Distance right) => !left.Equals(right);


		/// <summary>
		/// Determines if an object is exactly identical to another.
		/// </summary>
		public bool Identical(Distance other) => Equals(other);

		/// <summary>Determines whether one distance is less than, equal to, or greater than another distance.</summary>
		/// <param name="other">Another distance to compare to this one.</param>
		/// <returns>-1, 0, or 1 to signify less than, equal to, greater than, respectively.</returns>
		public int CompareTo(Distance other) {
			// Invalid orders below every valid distance, including negative ones, so Invalid <
			// Zero is true.
			if (!IsValid && !other.IsValid) //if both are invalid, then consider them equal, for comparison sake
				return 0;
			if (!IsValid)           //if only this one is invalid...
				return -1;              //...this is less than
			if (!other.IsValid)     //if only 'other' is invalid...
				return 1;               //...other is greater

			return _val.CompareTo(other._val);
		}

		/// <summary>
		/// Determines whether this Distance is distinctly not the same as the supplied one
		/// </summary>
		/// <param name="other">Distance to compare.</param>
		/// <param name="tolerance">Tolerance of difference considered importantly different.</param>
		/// <returns>True if the distances are different by more than the supplied tolerance, false otherwise.</returns>
		public bool Distinct(Distance other, Distance tolerance) {
			// Without a usable tolerance the exact Equals test decides.
			if (!tolerance.IsValid)   //if no or invalid tolerance given...
				return !Equals(other);  //...compare them with hard test
			if (!IsValid && !other.IsValid)//if both this and other are both invalid,
				return false;               //...then we'll consider them to be indistinct
			if (!IsValid || !other.IsValid)//if only one is invalid,
				return true;                //...then they are most certainly very different

			var dblDiff = Math.Abs(_val - other._val);
			// The test is strict, so a difference exactly equal to the tolerance is not distinct.
			// Example: 10 m against 10.5 m with a 0.5 m tolerance gives false.
			return tolerance.CompareTo(new(dblDiff)) == -1;   //if tolerance's value is less than the differnce between us,
															  //...then we point differently enough
		}

		/// <summary>
		/// Overloaded operator to compare magnitude of two distances.
		/// </summary>
		public static bool operator >(Distance left, Distance right) => left.CompareTo(right) == 1;

		/// <summary>
		/// Overloaded operator comparing the magnitude of two distances.
		/// </summary>
		public static bool operator >=(Distance left, Distance right) => left.CompareTo(right) != -1;

		/// <summary>
		/// Overloaded operator comparing the magnitude of two distances.
		/// </summary>
		public static bool operator <(Distance left, Distance right) => left.CompareTo(right) == -1;

		/// <summary>
		/// Overloaded operator comparing the magnitude of two distances.
		/// </summary>
		public static bool operator <=(Distance left, Distance right) => left.CompareTo(right) != 1;

		/// <summary>
		/// Returns the minimum of the supplied set of distances.
		/// </summary>
		public static Distance Min(params Distance[] distances) {
			// An empty array throws a plain Exception, and a null array throws on Length.
			if (distances.Length == 0)
				throw new("Can't find minimum of empty set");
			Distance min = distances.First();
			// Because invalid orders lowest, Min returns Invalid if any entry is invalid.
			foreach (var d in distances.Skip(1))
				if (d < min) min = d;
			return min;
		}

		/// <summary>
		/// Returns the maximum of the supplied set of distances.
		/// </summary>
		public static Distance Max(params Distance[] distances) {
			if (distances.Length == 0)
				throw new("Can't find maximum of empty set");
			Distance max = distances.First();
			// Any valid entry is greater than an invalid one, so Max returns Invalid only when
			// every entry is invalid.
			foreach (var d in distances.Skip(1))
				if (d > max) max = d;
			return max;
		}

		/// <summary>Returns a formatted textual word description of the distance.</summary>
		/// <returns>A formatted textual description of the distance.</returns>
		/// <remarks>(NavTools 4.11 AppendixH, Distance ToString())</remarks>
		public override string ToString() {
			// Units are chosen by magnitude, but the signed value is printed. Example: -2000 m
			// exceeds 1852 m, giving "-1.08 M" with two-digit "F". Exactly 1852 m prints in metres
			// because the test is strict. Invalid fails both tests and ends as "INVALID".
			Distance a = Abs();
			if (a > NauticalMile)
				return ToString(Units.NauticalMiles, "F");
			if (a > Metre)
				return ToString(Units.Metres, "F");
			return ToString(Units.Centimetres, "F");
		}

		/// <summary>
		/// Formats the distance with the given format string, using the current culture.
		/// </summary>
		/// <param name="format">Format string indicating units to display, optionally followed by a number format.</param>
		/// <returns>A Distance object represented as a string.</returns>
		public string ToString(string format) => ToString(format, CultureInfo.CurrentCulture);

		/// <summary>
		/// Method provides string formatted ToString capabilities to distance objects, to be compatible with the
		/// IFormattable interface.
		/// </summary>
		/// <param name="format">
		/// Format string indicating units to display, given by their suffix: km, M, mi, dm, ca, m, yd, ft, ", f, mm, cm.
		/// The suffix may be followed by a colon and a number format, e.g. "m:F2".
		/// Unrecognised formats display in nautical miles; an empty format picks units to suit the magnitude.
		/// </param>
		/// <param name="provider">Regional settings info describing what a symbols look like.</param>
		/// <returns>A Distance object represented as a string, forced into units given by the format string.</returns>
		public string ToString(string format, IFormatProvider provider) {
			if (!IsValid)
				return "INVALID";

			// An empty or whitespace format picks units from the magnitude, as ToString() does:
			// above one nautical mile, above one metre, otherwise centimetres.
			if (format == null || string.IsNullOrWhiteSpace(format)) {
				if (Abs() > NauticalMile)
					format = "M";
				else if (Abs() > Metre)
					format = "m";
				else
					format = "cm";
			}

			string pat;
			{
				// build match pattern
				string units = String.Join("|", s_suffixes);
				// Example: "m:F2" gives Unit "m" and NumberFormat "F2". The number format must be
				// one letter optionally followed by digits, so "m:0.00" fails the whole match. The
				// anchors also stop "m" from matching the start of "mm".
				pat = $@"^(?<Unit>{units})(:(?<NumberFormat>[A-Za-z][0-9]*))?$";
			}

			var m = Regex.Match(format, pat);
			string uFmt = "";
			string numFmt = "F";
			if (m.Success) {
				if (m.Groups["Unit"].Success)
					uFmt = m.Groups["Unit"].Value;
				if (m.Groups["NumberFormat"].Success)
					numFmt = m.Groups["NumberFormat"].Value;
			}

			// find array index of input unit string
			int unitIndex = Array.FindIndex(s_suffixes, s => s.Equals(uFmt));
			// Any format that does not match, including "KM", prints in nautical miles with "F".
			Units unit = Units.NauticalMiles;
			if (unitIndex != -1)
				unit = (Distance.Units)unitIndex;

			return ToString(unit, numFmt, provider);
		}

		/// <summary>
		/// Show the distance with a given number format and with a suffix showing the unit conversion.
		/// </summary>
		/// <param name="u">Units to convert distance value and suffix into.</param>
		/// <param name="numberFormat">Number format string (C#), that tells how to format number (see C# docs).</param>
		/// <param name="provider">Regional (culture) settings for how to format the output.</param>
		/// <returns>Distance as a string in the format provided, with Suffix of the provided units.</returns>
		public string ToString(Units u, string numberFormat = "F", IFormatProvider? provider = null) {
			if (!IsValid)
				return "INVALID";
			// A null numberFormat becomes "", which double formatting treats as general format.
			provider ??= CultureInfo.CurrentCulture;
			var dist = Value(u);
			// Output is the number, one space, then the suffix. Example: 2500 m with Kilometres
			// and invariant culture gives "2.50 km".
			return dist.ToString(numberFormat ?? "", provider) + " " + Suffix(u);
		}

		/// <summary>
		/// Given the unit enum, returns a user-friendly string of the unit type.
		/// </summary>
		/// <param name="u">Units to get suffix string for.</param>
		/// <returns>Suffix string for Units provided.</returns>
		public static string Suffix(Units u) => s_suffixes[(int)u];

		/// <summary>
		/// Divides a prescribed distance by an elapsed time, resulting in a speed.
		/// </summary>
		/// <param name="dist">A distance to be divided into a speed.</param>
		/// <param name="elapsed">An elapsed time used as a divisor.</param>
		/// <returns>The speed that corresponds to the division of the given distance by the given elapsed time.</returns>
		public static Speed operator /(Distance dist, TimeSpan elapsed) => Speed.FromMetresPerSec(dist.ToMetres() / elapsed.TotalSeconds);

		/// <summary>
		/// Divides a prescribed distance by a speed, resulting in an elapsed time.
		/// </summary>
		/// <param name="dist">A distance to be divided into a speed.</param>
		/// <param name="speed">An speed used as a divisor.</param>
		/// <returns>The elapsed time that corresponds to the division of the given distance by the given speed.</returns>
		public static TimeSpan operator /(Distance dist, Speed speed) => TimeSpan.FromSeconds(dist.ToMetres() / speed.MetresPerSec);
	}
}
