using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a UTC date and time.
    /// </summary>
    public interface IDateTimeMessage
    {
        /// <summary>
        /// UTC date and time.
        /// </summary>
        DateTimeOffset DateTime { get; }
    }
}
