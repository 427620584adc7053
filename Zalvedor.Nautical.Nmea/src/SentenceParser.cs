using System;
using System.Globalization;
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Abstract implementation of <see cref="ISentenceParser"/>.
    /// </summary>
    /// <remarks>Basic implementation of <see cref="CanUnderstand"/> that requires only the identifier to match</remarks>
    public abstract class SentenceParser<TMessage> : ISentenceParser
        where TMessage : NmeaMessage
    {
        /// <summary>
        /// Parse a message.
        /// </summary>
        public abstract TMessage? Parse(ref SentenceReader fields);

        /// <summary>
        /// Exposes the typed Parse through the untyped interface without a second implementation.
        /// </summary>
        NmeaMessage? ISentenceParser.Parse(ref SentenceReader fields) => Parse(ref fields);

        /// <summary>
        /// Header pattern that must match exactly (or have the same ending for two character suffixes).
        /// Example: "GGA" for any two leading talker characters.
        /// </summary>
        protected virtual string IdentifierPattern => throw new InvalidOperationException("No identifier pattern specified. Override either IdentifierPattern or CanUnderstand.");

        /// <summary>
        /// Identifier pattern that must exactly match the identifier (or have the appropriate suffix).
        /// </summary>
        public virtual bool CanUnderstand(ReadOnlySpan<char> identifier)
        {
            if (identifier.IsEmpty || IdentifierPattern == null)
                return false;

            // Patterns of five or more characters must match the whole identifier, such as a
            // proprietary header.
            if (IdentifierPattern.Length >= 5)
                return identifier.SequenceEqual(IdentifierPattern);

            // Last two characters (suffix)
            return identifier.Length == 5 && identifier[0] != 'P' && identifier.EndsWith(IdentifierPattern);
        }

        /// <summary>
        /// Convert a time string into a span
        /// </summary>
        protected static bool TryConvertToTimeSpan(ReadOnlySpan<char> timeString, out TimeSpan timeSpan)
        {
            timeSpan = TimeSpan.Zero;
            if (timeString.IsEmpty || timeString.IsWhiteSpace() || (timeString.Length < "hhmmss".Length))
                return false;

            var hourSpan = timeString[..2];
            var minuteSpan = timeString[2..4];
            var secondSpan = timeString[4..6];
            if (!int.TryParse(hourSpan, out var hour) ||
                !int.TryParse(minuteSpan, out var minutes) ||
                !int.TryParse(secondSpan, out var seconds))
                return false;
            var milliseconds = 0;
            // Index 6 is skipped as the decimal point; for "123519.25" the fraction "25" gives 25
            // * 10^1 = 250 ms.
            if (timeString.Length > "hhmmsss".Length)
            {
                var fraction = timeString[7..];
                if (!int.TryParse(fraction, out var fractionValue))
                    return false;
                milliseconds = (int)(fractionValue * Math.Pow(10, 3 - fraction.Length));
            }

            timeSpan = new TimeSpan(0, hour, minutes, seconds, milliseconds);
            return true;
        }

        /// <summary>
        /// Converts a date string into a date time.
        /// </summary>
        protected static bool TryConvertToDateTime(ReadOnlySpan<char> dateString, TimeSpan timeSpan, out DateTimeOffset dateTime)
        {
            dateTime = DateTimeOffset.MinValue;
            if (dateString.IsEmpty || dateString.IsWhiteSpace() || (dateString.Length < "hhmmss".Length))
                return false;

            var daySpan = dateString[..2];
            var monthSpan = dateString[2..4];
            // The date is read as day, month and two-digit year, for example "230394" is 23 March,
            // year 94.
            var yearSpan = dateString[4..6];
            if (!int.TryParse(daySpan, out var day) ||
                !int.TryParse(monthSpan, out var month) ||
                !int.TryParse(yearSpan, out var year))
                return false;

            // Not correct (there's no date clash for this to matter)
            dateTime = new DateTimeOffset(2000 + year, month, day, 0, 0, 0, TimeSpan.Zero) + timeSpan;
            return true;

        }

        /// <summary>
        /// Converts a latitude string into a numeric double.
        /// </summary>
        protected static bool TryConvertToLatitude(ReadOnlySpan<char> latString, ReadOnlySpan<char> ns, out double latitude)
        {
            latitude = double.NaN;
            if (latString.IsEmpty || latString.IsWhiteSpace() || (latString.Length < "hhmm".Length) ||
                ns.IsEmpty || ns.IsWhiteSpace() || ns.Length != 1)
                return false;

            // The first two digits are degrees and the rest decimal minutes: "4807.038" gives 48 +
            // 7.038/60 ≈ 48.1173.
            var degreesString = latString[..2];
            var minutesString = latString[2..];

            if (!int.TryParse(degreesString, out var degrees))
                return false;
            if (!double.TryParse(minutesString,  NumberStyles.Any, CultureInfo.InvariantCulture, out var minutes))
                return false;
            int directionMultiplier;
            if (ns[0] == 'N') directionMultiplier = 1;
            else if (ns[0] == 'S') directionMultiplier = -1;
            else return false;

            // South is negative.
            latitude = (degrees + minutes / 60) * directionMultiplier;
            return true;
        }

        /// <summary>
        /// Converts a longitude string into a numeric double.
        /// </summary>
        protected static bool TryConvertToLongitude(ReadOnlySpan<char> lonString, ReadOnlySpan<char> ew, out double longitude)
        {
            longitude = double.NaN;
            if (lonString.IsEmpty || lonString.IsWhiteSpace() || (lonString.Length < "hhhmm".Length) ||
                ew.IsEmpty || ew.IsWhiteSpace() || ew.Length != 1)
                return false;

            // Can be three characters longest
            var degreesString = lonString[..3];
            // Longitude has three degree digits: "01131.000" gives 11 + 31/60 ≈ 11.5167, negative
            // for West.
            var minutesString = lonString[3..];

            if (!int.TryParse(degreesString, out var degrees))
                return false;
            if (!double.TryParse(minutesString, NumberStyles.Any, CultureInfo.InvariantCulture, out var minutes))
                return false;
            int directionMultiplier;
            if (ew[0] == 'E') directionMultiplier = 1;
            else if (ew[0] == 'W') directionMultiplier = -1;
            else return false;

            longitude = (degrees + minutes / 60) * directionMultiplier;
            return true;
        }
    }
}
