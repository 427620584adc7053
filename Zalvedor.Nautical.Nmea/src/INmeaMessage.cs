namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Any parsed NMEA message.
    /// </summary>
    public interface INmeaMessage
    {
        /// <summary>
        /// Header of the sentence, for example "GPGGA".
        /// </summary>
        string Identifier { get; }
    }
}
