using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a UTC time of day without a date.
    /// </summary>
    public interface ITimeOnlyMessage
    {
        /// <summary>
        /// UTC time of day, null when not given.
        /// </summary>
        TimeOnly? Time { get; }
    }
}
