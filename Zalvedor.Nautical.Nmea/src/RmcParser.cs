namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Responsible for parsing RMC messages.
    /// </summary>
    public sealed class RmcParser : SentenceParser<RmcMessage>
    {
        /// <summary>
        /// Header pattern.
        /// </summary>
        protected override string IdentifierPattern => "RMC";

        /// <inheritdoc />
        public override RmcMessage? Parse(ref SentenceReader messageParts)
        {
            // Fields 10 and 11, the magnetic variation and its E/W, are read below, so twelve
            // fields are needed.
            if (messageParts.Length < 12)
                return null;

            if (!TryConvertToTimeSpan(messageParts[1], out var timeSpan))
                return null;

            // Date is field 9 and time field 1; both must parse or the message is dropped.
            if (!TryConvertToDateTime(messageParts[9], timeSpan, out var dateTime))
                return null;

            if (!TryConvertToLatitude(messageParts[3], messageParts[4], out var latitude))
                return null;

            if (!TryConvertToLongitude(messageParts[5], messageParts[6], out var longitude))
                return null;

            if (messageParts[7].ParseDouble() is not double speedInKnots)
                return null;

            var course = messageParts[8].ParseAngle();
            var magVariation = messageParts[10].ParseAngle();
            // Westerly variation is negative, as the message holds it eastwards.
            if (messageParts[11] == "W")
                magVariation = -magVariation;

            // An empty status field throws, which the caller catches and treats as no match.
            return new RmcMessage(messageParts[0].ToString(), dateTime, latitude, longitude, messageParts[2][0], speedInKnots, course, magVariation);
        }
    }
}
