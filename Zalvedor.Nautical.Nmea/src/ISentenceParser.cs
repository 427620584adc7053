using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parser for one or more kinds of NMEA sentence.
    /// </summary>
    public interface ISentenceParser
    {
        /// <summary>
        /// Whether this parser handles sentences with the given identifier, for example "GPGGA".
        /// </summary>
        bool CanUnderstand(ReadOnlySpan<char> identifier);

        /// <summary>
        /// Parse the fields of a sentence, field 0 being the identifier. Returns null when the
        /// sentence cannot be read.
        /// </summary>
        NmeaMessage? Parse(ref SentenceReader fields);
    }
}
