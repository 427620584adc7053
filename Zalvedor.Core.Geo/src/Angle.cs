/*
 * Represents an angle as one double held in degrees, with NaN marking an invalid angle. Values in
 * other units are converted on the way in and out through AngleUnitConversion, which multiplies by
 * a per-unit factor taken from a table. Arithmetic works directly on the stored degrees and never
 * wraps the result. An Angle converts explicitly to Bearing, whose constructor passes the value
 * through MathX.NormaliseZeroToN. Equality, ordering, tolerance checks and the text formats all
 * treat NaN as a value of its own.
 */
using System;
using System.Globalization;

namespace Zalvedor.Core.Geo
{
    public readonly struct Angle : IComparable<Angle>, IEquatable<Angle>, IFormattable
    {
        /// <summary>
        /// Always in degrees, whatever unit the caller used; NaN means invalid.
        /// </summary>
        private readonly double _val;

        /// <summary>
        /// Takes degrees with no conversion. It is internal, so outside callers must name a unit or
        /// use FromDegrees.
        /// </summary>
        internal Angle(double valInDegs) => _val = valInDegs;
        /// <summary>
        /// Converts to degrees first, e.g. (π, Rads) becomes π × 360/(2π) = 180 before it is
        /// stored.
        /// </summary>
        public Angle(double val, AngleUnits u) : this(ConvertAngleToDegsFromUnit(u, val)) { }

        public static Angle FromDegrees(double val) => new Angle(val);
        public static Angle FromRadians(double val) => new Angle(val, AngleUnits.Rads);

        public double Value(AngleUnits u) => ConvertAngleToUnitFromDegs(u, _val);

        public bool IsValid => !double.IsNaN(_val);

        public override int GetHashCode()
        {
            // Adds a fixed 17 × 23 = 391 to the hash of the stored degrees. Degrees returns _val
            // unchanged, so equal values give equal hashes.
            int myOffset = 17 * 23;
            return unchecked(myOffset + Degrees.GetHashCode());
        }

        // Bearing conversion
        public static explicit operator Bearing(Angle a) => new Bearing(a.Degrees, AngleUnits.Degs);

        /// <summary>
        /// The conversion goes through Bearing's degree constructor, so the value passes through
        /// Bearing's normalisation and is not kept as given.
        /// </summary>
        public Bearing Bearing() => (Bearing)this;

        // Arithmetic
        public static Angle operator +(Angle left, Angle right) => new Angle(left._val + right._val);
        /// <summary>
        /// None of these operators wrap the result, so 200° + 200° is 400°. Dividing by zero gives
        /// ±infinity, which IsValid still accepts, or NaN for a zero angle, which makes the result
        /// invalid.
        /// </summary>
        public static Angle operator /(Angle left, double right) => new Angle(left._val / right);
        public static Angle operator *(Angle left, double right) => new Angle(left._val * right);
        public static Angle operator *(double left, Angle right) => new Angle(left * right._val);
        public static Angle operator -(Angle left, Angle right) => new Angle(left._val - right._val);
        public static Angle operator -(Angle d) => new Angle(-d._val);

        // Trig methods
        public double Cos() => Math.Cos(Radians);
        /// <summary>
        /// Each trig function works on Radians, which is the degree value multiplied by 2π/360.
        /// </summary>
        public double Sin() => Math.Sin(Radians);
        public double Tan() => Math.Tan(Radians);

        /// <summary>
        /// NaN is returned unchanged, so the Abs of Invalid stays Invalid. The AD, AM and AS
        /// formats use it to print the magnitude before they add E or W.
        /// </summary>
        public Angle Abs() => !IsValid ? this : new Angle(Math.Abs(_val));

        // Conversion
        public static double ConvertAngleToUnitFromDegs(AngleUnits u, double d)
            => AngleUnitConversion.FromDegs(d, u);
        /// <summary>
        /// Both helpers map units through the factor table in AngleUnitConversion, and Bearing uses
        /// them too, so the two types share one conversion.
        /// </summary>
        public static double ConvertAngleToDegsFromUnit(AngleUnits u, double d)
            => AngleUnitConversion.ToDegs(d, u);

        // Equality
        public bool Equals(Angle other) => _val == other._val || (double.IsNaN(_val) && double.IsNaN(other._val));

        /// <summary>
        /// Any boxed value that is not an Angle, including null, compares unequal. As in the typed
        /// Equals, two NaN angles are equal, so Invalid == Invalid is true.
        /// </summary>
        public override bool Equals(object? other) => other is Angle && Equals((Angle)other!);

        public bool Identical(Angle other) => Equals(other);

        public static bool operator ==(Angle left, Angle right) => left.Equals(right);
        public static bool operator !=(Angle left, Angle right) => !left.Equals(right);

        // Comparison
        public int CompareTo(Angle other) => _val.CompareTo(other._val);

        /// <summary>
        /// Reports whether two angles differ by more than the tolerance. An invalid tolerance falls
        /// back to exact inequality. Two invalid angles are never distinct, and one invalid angle
        /// always is. The gap is the raw difference with no wrap, so 359° and 1° are 358° apart.
        /// For 10° against 10.4° with a tolerance of 0.5°, the gap of 0.4° is below the tolerance
        /// and the result is false. A gap equal to the tolerance also counts as not distinct.
        /// </summary>
        public bool Distinct(Angle other, Angle tolerance)
        {
            if (!tolerance.IsValid) return !Equals(other);
            if (!IsValid && !other.IsValid) return false;
            if (!IsValid || !other.IsValid) return true;
            double diff = Math.Abs(_val - other._val);
            Angle diffAngle = new Angle(diff);
            return tolerance.CompareTo(diffAngle) == -1;
        }

        /// <summary>
        /// These operators test CompareTo for exactly 1 or -1. Because double.CompareTo places NaN
        /// below every number, Invalid sorts before all valid angles.
        /// </summary>
        public static bool operator >(Angle left, Angle right) => left.CompareTo(right) == 1;
        public static bool operator >=(Angle left, Angle right) => left.CompareTo(right) != -1;
        public static bool operator <(Angle left, Angle right) => left.CompareTo(right) == -1;
        public static bool operator <=(Angle left, Angle right) => left.CompareTo(right) != 1;

        // ToString implementations
        public override string ToString() => ToString("D", CultureInfo.CurrentCulture);

        /// <summary>
        /// An invalid angle gives INVALID before any format is looked at. The parameterless
        /// ToString reaches the same check through the overload below.
        /// </summary>
        public string ToString(string format)
        {
            if (!IsValid) return "INVALID";
            return ToString(format, CultureInfo.CurrentCulture);
        }

        public string ToString(string? format, IFormatProvider provider)
        {
            if (!IsValid) return "INVALID";
            // A null or empty format behaves like D. The switch matches a trimmed, upper-cased
            // copy, so " d " selects D, but the default branch receives the format as it was
            // passed.
            if (string.IsNullOrEmpty(format)) format = "D";

            switch (format.Trim().ToUpper())
            {
                case "D":
                    // Pads to three whole-degree digits and shows at most one decimal, e.g. 5.5
                    // prints as 005.5° and 12 as 012°.
                    return string.Format(provider, "{0:000.#}°", _val);
                case "M":
                {
                    // The angle is rounded to whole minutes first, so 59.5' carries into the
                    // degrees. Abs keeps the minutes positive for negative angles, and the degree
                    // part is truncated toward zero. For example, 12.5° gives 750 % 60 = 30, shown
                    // as "012° 30'".
                    double m = Math.Round(_val * 60.0, MidpointRounding.AwayFromZero);
                    double d = Math.Abs(m % 60.0);
                    var i = (int)(m / 60.0);
                    return string.Format(provider, "{0:000.#}° {1:F0}'", i, d);
                }
                case "S":
                {
                    // The angle is rounded to whole seconds first, so 59.5" carries into the
                    // minutes. For example, 12.5125° gives 45045", that is 750 minutes and 45
                    // seconds, shown as "012° 30' 45\"".
                    double t = Math.Round(_val * 3600.0, MidpointRounding.AwayFromZero);
                    double s = Math.Abs(t % 60.0);
                    double d = Math.Abs((int)(t / 60.0) % 60);
                    var i = (int)(t / 3600.0);
                    return string.Format(provider, "{0:000.#}° {1:F0}' {2:F0}\"", i, d, s);
                }
                case "AD":
                    // The sign becomes a hemisphere letter. The magnitude is formatted with the
                    // nested format, negative values get W and all others, zero included, get E.
                    // For example, -12.5 with AM gives "012° 30' W".
                    return string.Format(provider, "{0:D} {1}", Abs(), _val < 0 ? "W" : "E");
                case "AM":
                    return string.Format(provider, "{0:M} {1}", Abs(), _val < 0 ? "W" : "E");
                case "AS":
                    return string.Format(provider, "{0:S} {1}", Abs(), _val < 0 ? "W" : "E");
                case "BD":
                    // Converts to a Bearing first, so the value goes through Bearing's
                    // normalisation before Bearing's own D, M or S formatting is applied.
                    return Bearing().ToString("D", provider);
                case "BM":
                    return Bearing().ToString("M", provider);
                case "BS":
                    return Bearing().ToString("S", provider);
                default:
                    // Any other text is used as a composite format with the degree value as
                    // argument 0, e.g. "{0:F2} deg". Text with no placeholder comes back as
                    // written.
                    return string.Format(provider, format, _val);
            }
        }

        public double Degrees => Value(AngleUnits.Degs);
        public double Radians => Value(AngleUnits.Rads);

        // Statics
        public static readonly Angle Degree = new Angle(1.0, AngleUnits.Degs);
        /// <summary>
        /// Static field initialisers run in textual order. Degree must therefore stay above Minute,
        /// and Minute above Second, or they would be computed from a zero default.
        /// </summary>
        public static readonly Angle Minute = Degree / 60.0;
        public static readonly Angle Second = Minute / 60.0;
        public static readonly Angle Radian = new Angle(1.0, AngleUnits.Rads);

        public static readonly Angle Zero = new Angle(0.0);
        public static readonly Angle Invalid = new Angle(double.NaN);
    }

    /// <summary>
    /// Converts between degrees and other units by multiplying with a factor that is looked up by
    /// the unit's integer value.
    /// </summary>
    internal static class AngleUnitConversion
    {
        // Conversion factors to degrees from each unit
        private static readonly double[] ConversionFactorsToDegs =
        {
            1.0, // Degs
            1.0/60.0, // Mins
            1.0/(60.0 * 60.0), // Secs
            360.0 / (2.0 * Math.PI), // Rads
            360.0 / 6400.0 // Mils
        };

        /// <summary>
        /// The table is indexed by the enum's integer value, so each entry must stay at the
        /// position of the unit named beside it.
        /// </summary>
        private static double ConversionFactorToDegs(AngleUnits source)
        {
            return ConversionFactorsToDegs[(int)source];
        }

        private static double ConversionFactorFromDegs(AngleUnits destination)
        {
            // Uses the reciprocal of the to-degrees factor. For Mils this is 1 / (360/6400) =
            // 6400/360, so 90° becomes 1600 mils.
            return 1.0 / ConversionFactorToDegs(destination);
        }

        public static double FromDegs(double degrees, AngleUnits destination)
        {
            // Degrees are returned as given, without a multiplication by 1.0.
            if (destination == AngleUnits.Degs) return degrees;
            return degrees * ConversionFactorFromDegs(destination);
        }

        public static double ToDegs(double value, AngleUnits source)
        {
            if (source == AngleUnits.Degs) return value;
            return value * ConversionFactorToDegs(source);
        }
    }
}
