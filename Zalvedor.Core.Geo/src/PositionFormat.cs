/*
 * Holds shared formatter instances for latitude/longitude pairs and extension methods that format
 * any ILatLon, either through an IPositionFormat object or through a format string. Each property
 * is built once when the class is first used and then reused by every caller.
 */
using System;
using System.Globalization;
using Zalvedor.Core.Geo.Formatting;

namespace Zalvedor.Core.Geo
{
    public static class PositionFormat
    {
        public static IPositionFormat Invariant { get; } = new InvariantPositionFormat();

        public static DegreePositionFormatter Degrees { get; } = new DegreePositionFormatter(7);

        public static SignedDegreePositionFormatter SignedDegrees { get; } = new SignedDegreePositionFormatter(7);

        public static MinutePositionFormatter Minutes { get; } = new MinutePositionFormatter(0);

        public static MinutePositionFormatter MilliMinutes { get; } = new MinutePositionFormatter(3);

        public static SecondPositionFormatter Seconds { get; } = new SecondPositionFormatter(0);

        public static SecondPositionFormatter CentiSeconds { get; } = new SecondPositionFormatter(2);

        /// <summary>
        /// Settable and shared across the process, so a change here affects every caller that reads
        /// Default afterwards; it starts as its own whole-second formatter, not the same instance
        /// as Seconds.
        /// </summary>
        public static IPositionFormat Default { get; set; } = new SecondPositionFormatter(0);

        public static string Format<TLatLon>(this IPositionFormat format, TLatLon latlon, IFormatProvider? formatProvider = null) where TLatLon : ILatLon
        {
            // A null provider becomes the current culture here, so IPositionFormat implementations
            // are always given a provider.
            return format.Format(latlon.Latitude, latlon.Longitude, formatProvider ?? CultureInfo.CurrentCulture);
        }

        public static string ToString<TLatLon>(this TLatLon latlon, string format, IFormatProvider? formatProvider = null) where TLatLon : ILatLon
        {
            // The provider is passed on as given, null included; the helper decides how to handle
            // it.
            return PositionFormatString.ToStringHelper(latlon, format, formatProvider);
        }

        public static string ToString<TLatLon>(this TLatLon latlon, IPositionFormat format, IFormatProvider? formatProvider = null)
            where TLatLon : ILatLon
        {
            // Goes through the Format extension above, so a null provider again falls back to the
            // current culture.
            return format.Format(latlon, formatProvider);
        }
    }
}
