/*
 * Represents a compass direction held in degrees. Every constructed value, including each
 * arithmetic result, ends in the private constructor, which passes the value through
 * MathX.NormaliseZeroToN with 360. Unit conversion reuses Angle's helpers, and a Bearing converts
 * explicitly to and from Angle. Hemisphere tests, folding about north, reciprocals and
 * magnetic-to-compass corrections all work on the normalised degrees. Equality and ordering follow
 * Angle in treating NaN as a single invalid value.
 */
using System;
using System.Globalization;

namespace Zalvedor.Core.Geo
{
    public readonly struct Bearing : IComparable<Bearing>, IEquatable<Bearing>, IFormattable
    {
        /// <summary>
        /// Degrees after normalisation; NaN means invalid.
        /// </summary>
        private readonly double _val;

        /// <summary>
        /// Converts to degrees with Angle's helper, then chains to the normalising constructor.
        /// </summary>
        public Bearing(double val, AngleUnits u) : this(Angle.ConvertAngleToDegsFromUnit(u, val)) { }
        private Bearing(double val) => _val = MathX.NormaliseZeroToN(val, 360.0);

        public static Bearing FromDegrees(double val) => new Bearing(val);
        public static Bearing FromRadians(double val) => new Bearing(val, AngleUnits.Rads);
        /// <summary>
        /// Atan2 takes the east offset first and the north offset second, so angles run clockwise
        /// from north: (1, 0) gives 90° and (0, -1) gives 180°.
        /// </summary>
        public static Bearing FromEastAndNorth(double dX, double dY)
            => new Bearing(Math.Atan2(dX, dY), AngleUnits.Rads);

        /// <summary>
        /// Each access builds a new value rather than returning a stored one.
        /// </summary>
        public static Bearing N => new Bearing(0.0, AngleUnits.Degs);
        public static Bearing E => new Bearing(90.0, AngleUnits.Degs);
        public static Bearing S => new Bearing(180.0, AngleUnits.Degs);
        public static Bearing W => new Bearing(270.0, AngleUnits.Degs);

        // Conversion to Angle
        public static explicit operator Angle(Bearing brg) => new Angle(brg.ToDegrees(), AngleUnits.Degs);

        public Angle ToAngle() => (Angle)this;

        // Value in units
        public double Value(AngleUnits u) => Angle.ConvertAngleToUnitFromDegs(u, _val);

        public bool IsValid => !double.IsNaN(_val);
        public void AssertValid() { /* No-op */ }

        public override int GetHashCode() => _val.GetHashCode();

        /// <summary>
        /// The boundaries are exclusive. 0° and 180° are neither east nor west, and 90° and 270°
        /// are neither north nor south, although 90° is East.
        /// </summary>
        public bool East() => _val > 0 && _val < 180;
        public bool West() => _val > 180;
        public bool North() => _val < 90 || _val > 270;
        public bool South() => _val > 90 && _val < 270;

        // Unary minus - mirror of this bearing about north
        public static Bearing operator -(Bearing b) => new Bearing(MathX.NormaliseZeroToN(360 - b._val, 360));

        // Arithmetic
        public static Bearing operator +(Bearing left, Bearing right) => new Bearing(left._val + right._val);

        /// <summary>
        /// Sums, differences and scaled values are all wrapped by the normalising constructor.
        /// MagneticToCompass and CompassToMagnetic rely on this subtraction and on the addition
        /// above.
        /// </summary>
        public static Bearing operator -(Bearing left, Bearing right) => new Bearing(left._val - right._val);

        public static Bearing operator *(Bearing brg, double dFactor) => new Bearing(brg._val * dFactor);

        public static Bearing operator *(double dFactor, Bearing brg) => new Bearing(brg._val * dFactor);

        /// <summary>
        /// Here this is the correction between the two references. Subtracting it maps magnetic to
        /// compass, and adding it maps back. With a 5° correction, magnetic 100° gives compass 95°,
        /// and CompassToMagnetic returns 100°.
        /// </summary>
        public Bearing MagneticToCompass(Bearing brgMagnetic) => brgMagnetic - this;
        public Bearing CompassToMagnetic(Bearing brgCompass) => brgCompass + this;

        // Trig methods
        public double Sin() => Math.Sin(ToRadians());
        /// <summary>
        /// The trig functions use the radian value of the normalised degrees.
        /// </summary>
        public double Cos() => Math.Cos(ToRadians());
        public double Tan() => Math.Tan(ToRadians());

        /// <summary>
        /// Folds the bearing into its angular distance from north, from 0 to 180. 270° becomes 90°
        /// and 190° becomes 170°, while 180° stays 180°. CloserToNorth, Distinct and the AD, AM and
        /// AS formats build on it.
        /// </summary>
        public Bearing Abs()
        {
            double a = _val;
            return new Bearing(a > 180 ? 360 - a : a);
        }

        /// <summary>
        /// Adds half a turn before normalising, so 45° gives 225°.
        /// </summary>
        public Bearing Reciprocal() => new Bearing(_val + 180.0);

        // Equality
        public bool Equals(Bearing other) => _val == other._val || (!IsValid && !other.IsValid);

        /// <summary>
        /// Objects that are not Bearings, and null, compare unequal. As in the typed Equals, any
        /// two invalid bearings are equal.
        /// </summary>
        public override bool Equals(object? other) => other is Bearing && Equals((Bearing)other!);

        public static bool operator ==(Bearing left, Bearing right) => left.Equals(right);
        public static bool operator !=(Bearing left, Bearing right) => !left.Equals(right);

        public bool Identical(Bearing other) => Equals(other);

        // Comparison
        public int CompareTo(Bearing other) => _val.CompareTo(other._val);

        /// <summary>
        /// Compares distances from north through Abs, e.g. 350°, which is 10° off north, is closer
        /// than 30°. When either bearing is invalid, the test becomes greater-than instead.
        /// </summary>
        public bool CloserToNorth(Bearing other)
        {
            if (!other.IsValid || !IsValid) return Abs() > other.Abs();
            return Abs() < other.Abs();
        }

        /// <summary>
        /// Folds the difference with Abs so the shorter way round is used, e.g. 359° − 1° = 358°
        /// folds to 2°. The result is distinct when that gap exceeds the tolerance or when exactly
        /// one of the two bearings is invalid.
        /// </summary>
        public bool Distinct(Bearing other, Bearing tolerance)
        {
            Bearing diff = this - other;
            return tolerance < diff.Abs() || IsValid != other.IsValid;
        }

        /// <summary>
        /// As in Angle, these operators check CompareTo for exactly 1 or -1, and NaN orders below
        /// every valid bearing.
        /// </summary>
        public static bool operator >(Bearing left, Bearing right) => left.CompareTo(right) == 1;
        public static bool operator >=(Bearing left, Bearing right) => left.CompareTo(right) != -1;
        public static bool operator <(Bearing left, Bearing right) => left.CompareTo(right) == -1;
        public static bool operator <=(Bearing left, Bearing right) => left.CompareTo(right) != 1;

        /// <summary>
        /// Always shows one decimal, e.g. 090.0°. The D format below drops a zero decimal and
        /// prints 090°.
        /// </summary>
        public override string ToString()
        {
            if (!IsValid) return "INVALID";
            return string.Format(CultureInfo.CurrentCulture, "{0:000.0}°", _val);
        }

        public string ToString(string format)
        {
            if (!IsValid) return "INVALID";
            return ToString(format, CultureInfo.CurrentCulture);
        }

        public string ToString(string? format, IFormatProvider provider)
        {
            if (!IsValid) return "INVALID";
            // A null or empty format means D. Matching uses a trimmed, upper-cased copy, while the
            // default branch uses the text as given.
            if (string.IsNullOrEmpty(format)) format = "D";

            switch (format.Trim().ToUpper())
            {
                case "D":
                    return string.Format(provider, "{0:000.#}°", _val);
                case "M":
                {
                    // Rounds to whole minutes before splitting, so 59.5' carries into the degree.
                    // For example, 45.5° gives 2730 minutes, shown as 045° 30'.
                    double m = Math.Round(_val * 60.0, MidpointRounding.AwayFromZero);
                    double d = Math.Abs(m % 60.0);
                    int i = (int)(m / 60.0);
                    return string.Format(provider, "{0:000.#}° {1:F0}'", i, d);
                }
                case "S":
                {
                    // Rounds to whole seconds first. 45.5125° gives 163845", which is 2730 minutes
                    // and 45 seconds, shown as 045° 30' 45".
                    double t = Math.Round(_val * 3600.0, MidpointRounding.AwayFromZero);
                    double s = Math.Abs(t % 60.0);
                    double d = Math.Abs((int)(t / 60.0) % 60);
                    int i = (int)(t / 3600.0);
                    return string.Format(provider, "{0:000.#}° {1:F0}' {2:F0}\"", i, d, s);
                }
                case "AD":
                    // Prints the distance from north with W for bearings past 180° and E
                    // otherwise, so 270° gives 090° W, and 0° and 180° both get E.
                    return string.Format(provider, "{0:D} {1}", Abs(), West() ? "W" : "E");
                case "AM":
                    return string.Format(provider, "{0:M} {1}", Abs(), West() ? "W" : "E");
                case "AS":
                    return string.Format(provider, "{0:S} {1}", Abs(), West() ? "W" : "E");
                default:
                    return string.Format(provider, format, _val);
            }
        }

        public double ToDegrees() => Value(AngleUnits.Degs);
        public double ToRadians() => Value(AngleUnits.Rads);

        // Statics
        public static readonly Bearing Degree = new Bearing(1.0, AngleUnits.Degs);
        /// <summary>
        /// One radian, stored as about 57.2958°.
        /// </summary>
        public static readonly Bearing Radian = new Bearing(1.0, AngleUnits.Rads);
        /// <summary>
        /// The default struct holds 0.0 without going through the normalising constructor.
        /// </summary>
        public static readonly Bearing Zero = default;
        public static readonly Bearing Invalid = new Bearing(double.NaN);
    }
}
