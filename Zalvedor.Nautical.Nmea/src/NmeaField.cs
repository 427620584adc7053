using System;
using System.Globalization;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Represents a single NMEA field as a ref struct span of characters.
    /// </summary>
    public readonly ref struct NmeaField
    {
        /// <summary>
        /// Holds only a slice of the parsed sentence, so a field cannot outlive the buffer the
        /// sentence was read from.
        /// </summary>
        private readonly ReadOnlySpan<char> _span;

        internal NmeaField(ReadOnlySpan<char> span)
        {
            _span = span;
        }

        /// <summary>
        /// Length of the field.
        /// </summary>
        public int Length => _span.Length;

        /// <summary>
        /// Returns the field as a materialized span.
        /// </summary>
        public ReadOnlySpan<char> AsSpan() => _span;

        /// <summary>
        /// Get a char at an index.
        /// </summary>
        public char this[int index] => _span[index];

        /// <summary>
        /// Get an implicit conversion as a span of chars.
        /// </summary>
        public static implicit operator System.ReadOnlySpan<char>(NmeaField a) => a.AsSpan();

        /// <summary>
        /// Compare with a span of characters.
        /// </summary>
        public static bool operator ==(NmeaField a, ReadOnlySpan<char> b) => a.AsSpan().SequenceEqual(b);

        /// <summary>
        /// Negated comparison of another span of characters.
        /// </summary>
        public static bool operator !=(NmeaField a, ReadOnlySpan<char> b) => !(a == b);

        /// <summary>
        /// Compare with another field.
        /// </summary>
        public static bool operator ==(NmeaField left, NmeaField right) => left.AsSpan().SequenceEqual(right.AsSpan());

        /// <summary>
        /// Negated comparison of another field.
        /// </summary>
        public static bool operator !=(NmeaField left, NmeaField right) => !(left == right);

        /// <summary>
        /// Gets the String representation.
        /// </summary>
        public override string ToString() => _span.ToString();

        /// <summary>
        /// Tries to parse to a Geo.Angle.
        /// </summary>
        public Zalvedor.Core.Geo.Angle? ParseAngle()
        {
            // A missing or non-numeric field gives null, not an angle of zero, so callers can tell
            // "absent" from "0".
            if (ParseDouble() is not { } value)
                return null;
            return Zalvedor.Core.Geo.Angle.FromDegrees(value);
        }

        /// <summary>
        /// Tries to parse a double.
        /// </summary>
        public double? ParseDouble()
            => double.TryParse(_span, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

        /// <summary>
        /// Tries to parse an int.
        /// </summary>
        public int? ParseInt()
            => int.TryParse(_span, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;

        /// <summary>
        /// Don't use
        /// </summary>
        public override bool Equals(object? obj) => false;

        /// <summary>
        /// Don't call this
        /// </summary>
        public override int GetHashCode() => throw new NotSupportedException();
    }
}
