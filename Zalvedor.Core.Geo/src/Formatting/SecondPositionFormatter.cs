/*
 * Formats a position as whole degrees, whole minutes and decimal seconds, with hemisphere letters.
 * Each coordinate is rounded in seconds first, then split, and written through the
 * PositionBuilder.
 */
namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Formats as 34°44'10.8" N, 142°56'29.9" W
    /// </summary>
    public sealed class SecondPositionFormatter : PositionFormatter
    {
        public SecondPositionFormatter() : this(0, null, false)
        { }

        public SecondPositionFormatter(int precision, PositionFormatInfo formatInfo = null, bool addLeadingZeroes = false) : base(formatInfo, precision, addLeadingZeroes)
        {
        }

        protected override void FormatInternal(double lat, double lon, ref PositionBuilder pb)
        {
            ExtractFractionalSeconds(lat, out int d1, out int m1, out double s1);
            ExtractFractionalSeconds(lon, out int d2, out int m2, out double s2);

            pb.TwoDigits(d1);
            pb.Append(FormatInfo.DegreeSuffix);
            pb.TwoDigits(m1);
            pb.Append(FormatInfo.MinuteSuffix);
            pb.TwoDigits(s1);
            pb.Append(FormatInfo.SecondSuffix);
            pb.LatCardinal(lat);
            pb.Append(FormatInfo.LatLonSeparator);
            pb.ThreeDigits(d2);
            pb.Append(FormatInfo.DegreeSuffix);
            pb.TwoDigits(m2);
            pb.Append(FormatInfo.MinuteSuffix);
            pb.TwoDigits(s2);
            pb.Append(FormatInfo.SecondSuffix);
            pb.LonCardinal(lon);
        }

        /// <summary>
        /// Rounding the total seconds before splitting pushes any carry upward. For 34.7363333 at
        /// precision 1: 125050.8 seconds, 2084 whole minutes, 34 degrees, 10.8 seconds left over,
        /// and 2084 mod 60 gives 44 minutes.
        /// </summary>
        private void ExtractFractionalSeconds(double degs, out int d, out int m, out double s)
        {
            // convert degree measure to seconds (fractional seconds)
            s = AbsRound(degs * 60.0 * 60.0, Precision);

            // separate degrees and minutes
            m = (int)s / 60;
            d = (m / 60);
            s -= (m * 60.0);
            // Minutes are reduced last because the seconds step above needs the full minute count.
            m %= 60;
        }
    }
}
