/*
 * Formats a latitude/longitude pair as whole degrees plus decimal minutes, with N/S and E/W taken
 * from the signs of the original values. ExtractFractionalMinutes splits each coordinate into
 * unsigned degrees and minutes, and the parts are then written through the PositionBuilder using
 * the suffixes of FormatInfo.
 */
namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Formats as 34°44.1' N, 142°56.5' W
    /// </summary>
    public sealed class MinutePositionFormatter : PositionFormatter
    {
        public MinutePositionFormatter() : this(4, null, false)
        { }

        public MinutePositionFormatter(int precision, PositionFormatInfo formatInfo = null, bool addLeadingZeroes = false) : base(formatInfo, precision, addLeadingZeroes)
        {
        }

        protected override void FormatInternal(double lat, double lon, ref PositionBuilder pb)
        {
            ExtractFractionalMinutes(lat, out int d1, out double m1);
            ExtractFractionalMinutes(lon, out int d2, out double m2);

            pb.TwoDigits(d1);
            pb.Append(FormatInfo.DegreeSuffix);
            pb.TwoDigits(m1);
            pb.Append(FormatInfo.MinuteSuffix);
            pb.LatCardinal(lat);
            pb.Append(FormatInfo.LatLonSeparator);
            pb.ThreeDigits(d2);
            pb.Append(FormatInfo.DegreeSuffix);
            pb.TwoDigits(m2);
            pb.Append(FormatInfo.MinuteSuffix);
            pb.LonCardinal(lon);
        }

        /// <summary>
        /// Total minutes are rounded before the split, so a carry lands in the degrees: 34.99999 at
        /// precision 0 gives 2099.9994, which rounds to 2100, so the result is 35 degrees and 0
        /// minutes rather than 60 minutes.
        /// </summary>
        private void ExtractFractionalMinutes(double degs, out int d, out double m)
        {
            // convert degree measure to minutes (fractional minutes)
            m = AbsRound(degs * 60.0, Precision);

            // separate degrees and minutes
            d = (int)m / 60;
            m -= (d * 60.0);
        }
    }
}
