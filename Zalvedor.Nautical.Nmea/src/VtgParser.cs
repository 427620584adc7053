using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Responsible for parsing VTG messages.
    /// </summary>
    public sealed class VtgParser : SentenceParser<VtgMessage>
    {
        /// <summary>
        /// Header pattern.
        /// </summary>
        protected override string IdentifierPattern => "VTG";

        /// <inheritdoc />
        public override VtgMessage? Parse(ref SentenceReader messageParts)
        {
            // The mode indicator after the km/h field is optional and not read.
            if (messageParts.Length < 9)
                return null;

            // The speed is read in knots (field 5; field 7 repeats it in km/h) and must be present.
            if (messageParts[5].ParseDouble() is not double speedInKnots)
                return null;

            return new VtgMessage(messageParts[0].ToString(), messageParts[1].ParseAngle(), messageParts[3].ParseAngle(), Speed.FromKnots(speedInKnots));
        }
    }
}
