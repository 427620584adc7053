using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parsed ZDA message: UTC time and date.
    /// </summary>
    public sealed class ZdaMessage : NmeaMessage, IDateTimeMessage
    {
        /// <summary>
        /// UTC date time.
        /// </summary>
        public DateTimeOffset DateTime { get; }

        /// <summary>
        /// Initializes an instance of <see cref="ZdaMessage"/>.
        /// </summary>
        public ZdaMessage(string identifier, DateTimeOffset dateTime) : base(identifier)
        {
            DateTime = dateTime;
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(DateTime)}: {DateTime}";
        }
    }
}
