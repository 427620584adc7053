namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Base class for position formatting. Subclasses implement the format using FormatInternal
    /// </summary>
    public abstract class PositionFormatter : IPositionFormat
    {
        private PositionFormatInfo _formatInfo;

        public int Precision { get; }
        public bool ZeroPad { get; }

        protected PositionFormatter(PositionFormatInfo formatInfo, int precision, bool addLeadingZeroes)
        {
            Precision = precision;
            ZeroPad = addLeadingZeroes;
            _formatInfo = formatInfo;
        }

        protected abstract void FormatInternal(double lat, double lon, ref PositionBuilder pb);

        /// <summary>
        /// A null format info is resolved on each call, so formatters built without one follow
        /// later changes to PositionFormatInfo.Default.
        /// </summary>
        public PositionFormatInfo FormatInfo { get { return _formatInfo ?? PositionFormatInfo.Default; } private set { _formatInfo = value; } }

        public string Format(double lat, double lon, System.IFormatProvider formatProvider)
        {
            // All per-call state lives in a fresh builder. The formatter itself holds only
            // precision, padding and format info.
            var pb = new PositionBuilder(formatProvider, FormatInfo, Precision, ZeroPad);
            FormatInternal(lat, lon, ref pb);
            return pb.ToString();
        }

        // These work around rounding differences in various versions of the Framework. For instance, see
        // http://connect.microsoft.com/VisualStudio/feedback/details/527457/math-round-results-are-different-between-clr-2-0-and-clr-3-5
        // which changed the behavior of Math.Round() on (-0.5) from 0 to -1.

        // Expose methods for derived classes so they can correctly round and guard against pesky sign bits for
        // situations that are new to -0.

        protected static double Round(double val, int places) => System.Math.Round(val, places, System.MidpointRounding.AwayFromZero);

        /// <summary>
        /// The sign is dropped before rounding, so callers add the hemisphere themselves. Midpoints
        /// round away from zero: 0.125 at 2 places gives 0.13, where banker's rounding would give
        /// 0.12.
        /// </summary>
        protected static double AbsRound(double val, int places) => Round(System.Math.Abs(val), places);
    }
}
