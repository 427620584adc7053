/*
 * Writes latitude and longitude as plain signed decimal degrees joined by the separator, with no
 * degree suffix or hemisphere letter.
 */
namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Formats as -34.5074, 142.2557
    /// </summary>
    public sealed class SignedDegreePositionFormatter : PositionFormatter
    {
        public SignedDegreePositionFormatter() : this(5, null, false)
        { }

        public SignedDegreePositionFormatter(int precision, PositionFormatInfo formatInfo = null, bool addLeadingZeroes = false) : base(formatInfo, precision, addLeadingZeroes)
        {
        }

        protected override void FormatInternal(double lat, double lon, ref PositionBuilder pb)
        {
            // No Abs here: the minus sign is the only hemisphere marker, so precision 4 gives
            // "-34.5074, 142.2557".
            pb.TwoDigits(lat);
            pb.Append(FormatInfo.LatLonSeparator);
            pb.ThreeDigits(lon);
        }
    }
}
