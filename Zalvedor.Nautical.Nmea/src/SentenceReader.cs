using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// A ref message part struct.
    /// </summary>
    public ref struct SentenceReader
    {
        private ReadOnlySpan<char> _span;
        private ReadOnlySpan<Range> _ranges;

        internal SentenceReader(
            ReadOnlySpan<char> span,
            ReadOnlySpan<Range> ranges)
        {
            _span = span;
            _ranges = ranges;
        }

        /// <summary>
        /// Get a message part at a given index.
        /// </summary>
        public NmeaField this[int i] => new(_span[_ranges[i]]);

        /// <summary>
        /// Number of message parts.
        /// </summary>
        public int Length => _ranges.Length;
    }
}
