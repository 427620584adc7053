using System;

namespace Zalvedor.Core.Geo.Formatting
{
    internal static class PositionFormatString
    {
        /// <summary>
        /// Each table is indexed by precision: D and DD hold 0 to 8, DM holds 0 to 6 and DMS holds
        /// 0 to 4. A higher digit in a format string is a format error.
        /// </summary>
        static PositionFormatString()
        {
            _d = CreateFormatters(9, i => new DegreePositionFormatter(i));
            _dd = CreateFormatters(9, i => new SignedDegreePositionFormatter(i));
            _dm = CreateFormatters(7, i => new MinutePositionFormatter(i));
            _dms = CreateFormatters(5, i => new SecondPositionFormatter(i));
        }

        internal class PositionFormatters
        {
            public PositionFormatter[] Formatters { get; set; }
            public PositionFormatter Default { get; set; }
        }

        /// <summary>
        /// f(i) builds the precision-i formatter. Default comes from the parameterless constructor,
        /// so a format without a digit gets that type's own precision: D 6, DD 5, DM 4, DMS 0.
        /// </summary>
        private static PositionFormatters CreateFormatters<T>(int n, Func<int, T> f) where T : PositionFormatter, new()
        {
            var collection = new PositionFormatter[n];

            for (int i = 0; i < n; i++)
            {
                collection[i] = f(i);
            }

            return new PositionFormatters() { Formatters = collection, Default = new T() };
        }

        // Format strings have a fairly forgiving syntax. The primary tokens of D/M/S designate the
        // type of output, optionally followed by a single digit which designates precision.

        // Examples: "DMS" = degrees, minutes, seconds
        //           "D5" = decimal degrees with 5 decimal digits
        //           "DMS4" = degrees, minutes, seconds with 4 decimal digits
        //           "DM2" = degrees, minutes with 2 decimal digits

        private static IPositionFormat GetFormatter(string dmsFormat)
        {
            // A null or empty format gives the invariant 7-decimal form, not a degree format.
            if (string.IsNullOrEmpty(dmsFormat))
            {
                return PositionFormat.Invariant;
            }

            int precision = -1;

            // Only an uppercase D may lead, so "d5" throws.
            if (dmsFormat[0] != 'D')
            {
                throw new FormatException("Invalid format string");
            }

            PositionFormatters formatters = _d;

            // Later letters override earlier ones, and the last digit wins. Other characters are
            // skipped. So "DSM" picks minutes, "DMD" picks signed degrees, and "D12" means
            // precision 2.
            for (int i = 1; i < dmsFormat.Length; i++)
            {
                var c = dmsFormat[i];

                if (c == 'M')
                {
                    formatters = _dm;
                    continue;
                }
                else if (c == 'S')
                {
                    formatters = _dms;
                    continue;
                }
                else if (c == 'D')
                {
                    formatters = _dd;
                    continue;
                }
                else if (c >= '0' && c <= '9')
                {
                    precision = c - '0';
                    continue;
                }
            }

            if (precision == -1)
            {
                return formatters?.Default;
            }

            if (precision >= formatters.Formatters.Length)
            {
                throw new FormatException("Invalid format string");
            }

            return formatters?.Formatters[precision];
        }

        internal static string ToStringHelper<TLatLon>(TLatLon ll, string formatString, IFormatProvider formatProvider = null) where TLatLon : ILatLon
        {
            var formatter = GetFormatter(formatString);

            // The invariant formatter ignores the provider. Every other formatter uses the current
            // culture when none is given.
            if (formatProvider == null)
            {
                formatProvider = System.Globalization.CultureInfo.CurrentCulture;
            }

            return PositionFormat.Format(formatter, ll, formatProvider);
        }

        // PERF: These formatters are used by SPoint/GeoPoint to avoid creation every time a ToString
        // is used, using these formatters needs thread-safe Parse (which the regex's are) and ToString (I hope it is.)
        private static PositionFormatters _d;
        private static PositionFormatters _dd;
        private static PositionFormatters _dm;
        private static PositionFormatters _dms;
    }
}
