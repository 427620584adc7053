using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Responsible for parsing VHW messages.
    /// </summary>
    public sealed class VhwParser : SentenceParser<VhwMessage>
    {
        /// <summary>
        /// Header pattern.
        /// </summary>
        protected override string IdentifierPattern => "VHW";

        /// <inheritdoc />
        public override VhwMessage? Parse(ref SentenceReader messageParts)
        {
            if (messageParts.Length < 9)
                return null;

            // Every value is optional and stays null when empty. The speed is read in knots
            // (field 5); field 7 repeats it in km/h.
            Speed? speed = messageParts[5].ParseDouble() is double knots ? Speed.FromKnots(knots) : null;
            return new VhwMessage(messageParts[0].ToString(), messageParts[1].ParseAngle(), messageParts[3].ParseAngle(), speed);
        }
    }
}
