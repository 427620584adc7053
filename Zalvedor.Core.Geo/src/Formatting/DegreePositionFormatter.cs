namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Formats as 34.74180°N, 142.94484°W
    /// </summary>
    public sealed class DegreePositionFormatter : PositionFormatter
    {
        public DegreePositionFormatter() : this(6, null, false)
        { }

        public DegreePositionFormatter(int precision, PositionFormatInfo formatInfo = null, bool addLeadingZeroes = false) : base(formatInfo, precision, addLeadingZeroes)
        {
        }

        protected override void FormatInternal(double lat, double lon, ref PositionBuilder pb)
        {
            // The absolute value is used so the method will work with Deg decimal format such as -0*03
            // Otherwise, TwoDigits will format it as -03N instead of 03S
            pb.TwoDigits(System.Math.Abs(lat));
            pb.Append(FormatInfo.DegreeSuffix);
            // The hemisphere comes from the signed value. Zero and -0.0 show as N or E because the
            // test is >= 0. Example: -34.7418, -142.9448 at precision 4 gives "34.7418° S,
            // 142.9448° W".
            pb.LatCardinal(lat);
            pb.Append(FormatInfo.LatLonSeparator);
            pb.ThreeDigits(System.Math.Abs(lon));
            pb.Append(FormatInfo.DegreeSuffix);
            pb.LonCardinal(lon);
        }
    }
}
