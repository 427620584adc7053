/*
 * Builds an OsdMessage from field 1 (heading), 2 (status), 3 (course) and 5 (speed in knots).
 * Returns null unless there are at least ten fields, the status is 'A' and the speed parses.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Responsible for parsing OSD messages.
    /// </summary>
    public sealed class OsdParser : SentenceParser<OsdMessage>
    {
        /// <summary>
        /// Header pattern.
        /// </summary>
        protected override string IdentifierPattern => "OSD";

        /// <inheritdoc />
        public override OsdMessage? Parse(ref SentenceReader messageParts)
        {
            if (messageParts.Length < 10)
                return null;

            Angle? headingTrue = messageParts[1].ParseAngle();
            Angle? courseAngle = messageParts[3].ParseAngle();
            // An empty status field makes this index throw; NmeaParser catches the exception and
            // moves on to later parsers.
            var statusChar = messageParts[2][0];
            double? speedInKnots = messageParts[5].ParseDouble();

            if (statusChar != 'A')
                return null;

            if (speedInKnots is not {} s)
                return null;
            
            return new OsdMessage(messageParts[0].ToString(), headingTrue, Speed.FromKnots(s), courseAngle);
        }
    }
}
