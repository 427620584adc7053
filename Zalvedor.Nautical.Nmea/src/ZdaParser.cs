using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Responsible for parsing ZDA messages.
    /// </summary>
    public sealed class ZdaParser : SentenceParser<ZdaMessage>
    {
        /// <summary>
        /// Header pattern.
        /// </summary>
        protected override string IdentifierPattern => "ZDA";

        /// <inheritdoc />
        public override ZdaMessage? Parse(ref SentenceReader messageParts)
        {
            // Time, day, month, year and the two local zone fields; the local zone is not read.
            if (messageParts.Length < 7)
                return null;

            if (!TryConvertToTimeSpan(messageParts[1], out var timeSpan))
                return null;

            if (messageParts[2].ParseInt() is not int day ||
                messageParts[3].ParseInt() is not int month ||
                messageParts[4].ParseInt() is not int year)
                return null;

            // An impossible date throws, which the caller catches and treats as no match.
            var dateTime = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero) + timeSpan;
            return new ZdaMessage(messageParts[0].ToString(), dateTime);
        }
    }
}
