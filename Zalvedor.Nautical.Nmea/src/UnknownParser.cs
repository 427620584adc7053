using System;
using System.Text;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Catch-all parser that turns any sentence into an <see cref="UnknownMessage"/>.
    /// </summary>
    public sealed class UnknownParser : SentenceParser<UnknownMessage>
    {
        /// <summary>
        /// Understands every identifier.
        /// </summary>
        public override bool CanUnderstand(ReadOnlySpan<char> identifier) => true;

        /// <inheritdoc />
        public override UnknownMessage? Parse(ref SentenceReader messageParts)
        {
            // Fields are split at single commas, so joining them again gives the raw content.
            var content = new StringBuilder();
            for (int i = 0; i < messageParts.Length; i++)
            {
                if (i > 0)
                    content.Append(',');
                content.Append(messageParts[i].AsSpan());
            }
            return new UnknownMessage(messageParts[0].ToString(), content.ToString());
        }
    }
}
