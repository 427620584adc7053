using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Abstract message to be subclasses by actual nmea messages.
    /// </summary>
    public abstract class NmeaMessage : INmeaMessage
    {
        /// <summary>
        /// Initializes an instance of <see cref="NmeaMessage"/>.
        /// </summary>
        protected NmeaMessage(string identifier)
        {
            // The identifier is the header text after the introducer, for example "GPRMC", which
            // the talker helpers slice.
            Identifier = identifier;
        }

        /// <summary>
        /// Header of $GGA like this.
        /// </summary>
        public string Identifier { get; protected set; }
    }
}
