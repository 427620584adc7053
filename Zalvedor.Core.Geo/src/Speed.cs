using System;
using System.Globalization;
using System.Text.RegularExpressions;

// ReSharper disable InconsistentNaming

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Struct that encapsulates a speed and allows trivial conversion between units.
    /// </summary>
    public readonly struct Speed : IComparable<Speed>, IEquatable<Speed>, IFormattable
    {

        /// <summary>
        /// Time period (s or hrs) for speed maths.
        /// </summary>
        public enum TimePeriod
        {
            Second,
            Hour
        }

        /// <summary>
        /// A valid zero value.
        /// </summary>
        public static readonly Speed Zero = new Speed(0);

        /// <summary>
        /// An invalid value.
        /// </summary>
        public static readonly Speed Invalid = new Speed(double.NaN);

        // ReSharper disable StringLiteralTypo
        private static readonly string[] s_suffixes = { "km/h", "kn", "mph", "m/s", "ft/s", "cm/s" };
        // ReSharper restore StringLiteralTypo

        /// <summary>
        /// The supported units for this speed.
        /// </summary>
        public enum Units
        {
            /// <summary>
            /// The order must match s_suffixes, because Suffix and the format parser index that
            /// array by this enum's integer value.
            /// </summary>
            KilometresPerHour,
            Knots,
            MilesPerHour,
            MetresPerSec,
            FeetPerSec,
            CentimetresPerSec
        }

        /// <summary>
        /// Speed held in metres per second times the duration in seconds gives metres. For example,
        /// 2 m/s for a 10 s span is 20 m.
        /// </summary>
        public static Distance operator *(Speed a, TimeSpan b)
        {
            return a.MetresPerSec * b.TotalSeconds * Distance.Metre;
        }

        /// <summary>
        /// Same as the Speed-first overload, so the operands can come in either order.
        /// </summary>
        public static Distance operator *(TimeSpan b, Speed a)
        {
            return a.MetresPerSec * b.TotalSeconds * Distance.Metre;
        }

        /// <summary>
        /// Seconds per hour.
        /// </summary>
        const double _sPerHr = 3600;
        /// <summary>
        /// Always metres per second, whatever unit was used to build it. NaN marks an invalid
        /// speed.
        /// </summary>
        private readonly double _val;

        /// <summary>
        /// Constructor -- private to force use of conversion factories
        /// </summary>
        /// <param name="val">Value (assumed to be in metres per second)</param>
        private Speed(double val)
        {
            _val = val;
        }

        /// <summary>
        /// Constructor -- public version.
        /// </summary>
        /// <param name="val">Value</param>
        /// <param name="u">Units for conversion to internal metres per second representation</param>
        public Speed(double val, Units u)
        {
            // An undefined Units value makes the conversion throw ArgumentOutOfRangeException.
            _val = ConvertToMetresPerSec(val, u);
        }

        /// <summary>
        /// Factory from value.
        /// </summary>
        /// <param name="val">Value (in metres per second)</param>
        /// <returns>Speed (value in metres per second)</returns>
        public static Speed FromMetresPerSec(double val)
        {
            return new Speed(val);
        }

        /// <summary>
        /// Factory from value.
        /// </summary>
        /// <param name="val">Value (in units)</param>
        /// <returns>Speed (value in metres per second)</returns>
        public static Speed FromKnots(double val)
        {
            return new Speed(val, Units.Knots);
        }

        /// <summary>
        /// Value in desired units.
        /// </summary>
        /// <param name="u">Desired units</param>
        /// <returns>Value</returns>
        public double Value(Units u)
        {
            return ConvertFromMetresPerSec(_val, u);
        }

        /// <summary>
        /// Value in metres per second.
        /// </summary>
        public double MetresPerSec => Value(Units.MetresPerSec);

        /// <summary>
        /// Is this a valid value (non-NaN).
        /// </summary>
        public bool IsValid => !double.IsNaN(_val);

        /// <summary>
        /// Addition operator -- value after right is applied to left.
        /// </summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right</param>
        /// <returns>left+right</returns>
        public static Speed operator +(Speed left, Speed right)
        {
            return new Speed(left._val + right._val);
        }

        /// <summary>
        /// Subtraction operator -- value after right is subtracted from left.
        /// </summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right</param>
        /// <returns>left-right</returns>
        public static Speed operator -(Speed left, Speed right)
        {
            return new Speed(left._val - right._val);
        }

        /// <summary>
        /// Division operator -- left speed is scaled by right value.
        /// </summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right scalar value</param>
        /// <returns>left/right</returns>
        public static Speed operator /(Speed left, double right)
        {
            return new Speed(left._val / right);
        }

        /// <summary>
        /// Multiplication operator -- left speed is scaled by right value.
        /// </summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right scalar value</param>
        /// <returns>left*right</returns>
        public static Speed operator *(Speed left, double right)
        {
            return new Speed(left._val * right);
        }

        /// <summary>
        /// Multiplication operator -- left speed is scaled by right value.
        /// </summary>
        /// <param name="left">Left scalar</param>
        /// <param name="right">Right speed</param>
        /// <returns>left*right</returns>
        public static Speed operator *(double left, Speed right)
        {
            return new Speed(left * right._val);
        }

        #region Equality support

        public override int GetHashCode()
        {
            return _val.GetHashCode();
        }

        /// <summary>
        /// Two invalid speeds count as equal, unlike double where NaN never equals NaN. A valid
        /// speed never equals an invalid one.
        /// </summary>
        public bool Equals(Speed other)
        {
            return IsValid && other.IsValid ? _val == other._val :
                !IsValid && !other.IsValid;
        }

        public override bool Equals(object other)
        {
            return other is Speed && Equals((Speed)other);
        }

        public bool Identical(Speed other)
        {
            return Equals(other);
        }

        public static bool operator ==(Speed left, Speed right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Speed left, Speed right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Comparison support


        /// <summary>
        /// An invalid speed sorts below every valid speed and equal to another invalid one, so the
        /// ordering stays total with NaN present.
        /// </summary>
        public int CompareTo(Speed other)
        {
            if (!IsValid && !other.IsValid)
            {
                return 0;
            }

            if (!IsValid)
            {
                return -1;
            }

            if (!other.IsValid)
            {
                return 1;
            }

            return _val.CompareTo(other._val);
        }

        /// <summary>
        ///   Magnitude of speed. 
        /// Ignores direction but useful if you want to permute paths in both directions.
        /// </summary>
        /// <returns>Absolute speed</returns>
        public Speed Absolute()
        {
            // Math.Abs keeps NaN, so an invalid speed stays invalid.
            return new Speed(Math.Abs(_val));
        }

        /// <summary>
        ///   Is the difference between this and another speed greater than a tolerance. 
        /// </summary>
        /// <param name="other">Other speed</param>
        /// <param name="tolerance">Tolerance (accepts invalid for exact match)</param>
        /// <returns>True if larger than tolerance</returns>
        public bool Distinct(Speed other, Speed tolerance)
        {
            // An invalid tolerance asks for an exact comparison through Equals.
            if (!tolerance.IsValid)
            {
                return !Equals(other);
            }

            // Two invalid speeds are never distinct. One invalid and one valid always are.
            if (!IsValid && !other.IsValid)
            {
                return false;
            }

            if (!IsValid || !other.IsValid)
            {
                return true;
            }

            double diff = Math.Abs(_val - other._val);

            // The difference must be strictly greater than the tolerance. For example, 1.0 and 1.5
            // m/s with a 0.5 m/s tolerance are not distinct.
            return tolerance.CompareTo(new Speed(diff)) == -1;
        }

        /// <summary>
        /// These operators go through CompareTo, so Invalid is less than any valid speed. Raw
        /// double comparisons with NaN would all be false.
        /// </summary>
        public static bool operator >(Speed left, Speed right)
        {
            return left.CompareTo(right) == 1;
        }

        public static bool operator >=(Speed left, Speed right)
        {
            return left.CompareTo(right) != -1;
        }

        public static bool operator <(Speed left, Speed right)
        {
            return left.CompareTo(right) == -1;
        }

        public static bool operator <=(Speed left, Speed right)
        {
            return left.CompareTo(right) != 1;
        }

        #endregion

        #region Formatting support

        /// <summary>
        ///   Format speed in knots with the default fixed-point number format and the current culture.
        /// </summary>
        /// <returns>String value</returns>
        public override string ToString()
        {
            // Uses knots and the "F" format, whose decimal count comes from the culture. For
            // example, 5 kn shows as "5.00 kn" where two digits are the default.
            return ToString(Units.Knots);
        }

        /// <summary>
        ///   Displays this value with the given format and the current culture.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <returns>String value</returns>
        public string ToString(string format)
        {
            return ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///   Displays this speed with the given format. Format strings are one of:
        ///   ""    -- defaults to knots (kn) with the default fixed-point number format
        ///   "{unitSuffix}" -- uses the named unit, with suffix, with the default fixed-point number format
        ///   "{unitSuffix}:{numberFormat}" -- uses the named unit, with suffix, with the given number format (e.g. F2)
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="provider">Format provider</param>
        /// <returns>String view of speed</returns>
        public string ToString(string format, IFormatProvider provider)
        {
            // An invalid speed prints this literal whatever format is asked for.
            if (!IsValid)
            {
                return "INVALID";
            }

            if (format == null || string.IsNullOrWhiteSpace(format))
            {
                format = "kn";
            }

            const RegexOptions options = RegexOptions.None;

            string unitPattern = string.Join("|", s_suffixes);

            // Unit names match case-sensitively, and the number format must be one letter plus
            // optional digits. "kn:F2" matches. "kn:0.00" fails the whole match and falls back to
            // knots with "F".
            Regex regex = new Regex("^(?<Unit>" + unitPattern + ")(:(?<NumberFormat>[A-Za-z][0-9]*))?$", options);

            Match match = regex.Match(format);

            string uFmt = "";
            string numberFormat = "F";
            if (match.Success)
            {
                if (match.Groups["Unit"].Success)
                {
                    uFmt = match.Groups["Unit"].Value;
                }
                if (match.Groups["NumberFormat"].Success)
                {
                    numberFormat = match.Groups["NumberFormat"].Value;
                }
            }

            // With no match uFmt stays empty, the index is -1, and knots is used.
            int idx = Array.FindIndex(s_suffixes, s => s.Equals(uFmt));

            Units u = Units.Knots;

            if (idx != -1)
            {
                // This cast is valid only while the suffix order matches the Units order.
                u = (Units)idx;
            }

            return ToString(u, numberFormat, provider);
        }

        /// <summary>
        /// A null provider means the current culture, and a null numberFormat is passed as "", the
        /// general format.
        /// </summary>
        public string ToString(Units u, string numberFormat = "F", IFormatProvider provider = null)
        {
            if (!IsValid)
            {
                return "INVALID";
            }

            if (provider == null)
            {
                provider = CultureInfo.CurrentCulture;
            }

            string suffix = Suffix(u);
            double val = Value(u);
            return val.ToString(numberFormat ?? "", provider) + " " + suffix;
        }

        public static string Suffix(Units u)
        {
            // A Units value outside the array throws IndexOutOfRangeException.
            return s_suffixes[(int)u];
        }

        #endregion

        #region Conversion factory methods

        private static double ConvertToMetresPerSec(double val, Units fromUnits)
        {
            switch (fromUnits)
            {
                // For per-hour units, convert the distance to metres, then divide by seconds per
                // hour. For example, 36 km/h is 36000 m / 3600 = 10 m/s.
                case Units.KilometresPerHour:
                    {
                        Distance d1 = new Distance(val, Distance.Units.Kilometres);
                        return d1.ToMetres() / _sPerHr;
                    }
                case Units.Knots:
                    {
                        Distance d1 = new Distance(val, Distance.Units.NauticalMiles);
                        return d1.ToMetres() / _sPerHr;
                    }
                case Units.MilesPerHour:
                    {
                        Distance d1 = new Distance(val, Distance.Units.StatuteMiles);
                        return d1.ToMetres() / _sPerHr;
                    }
                case Units.MetresPerSec:
                    return val;
                // Per-second units need only the distance conversion, with no time scaling.
                case Units.FeetPerSec:
                    {
                        Distance d1 = new Distance(val, Distance.Units.Feet);
                        return d1.ToMetres();
                    }
                case Units.CentimetresPerSec:
                    {
                        Distance d1 = new Distance(val, Distance.Units.Centimetres);
                        return d1.ToMetres();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        private static double ConvertFromMetresPerSec(double val, Units toUnits)
        {
            Distance d1;
            switch (toUnits)
            {
                // The inverse of the above. For example, 10 m/s is 0.01 km × 3600 = 36 km/h.
                case Units.KilometresPerHour:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.Kilometres) * _sPerHr;
                    }
                case Units.Knots:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.NauticalMiles) * _sPerHr;
                    }
                case Units.MilesPerHour:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.StatuteMiles) * _sPerHr;
                    }
                case Units.MetresPerSec:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.Metres);
                    }
                case Units.FeetPerSec:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.Feet);
                    }
                case Units.CentimetresPerSec:
                    {
                        d1 = Distance.FromMetres(val);
                        return d1.Value(Distance.Units.Centimetres);
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
