namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Unknown message type
    /// </summary>
    public sealed class UnknownMessage : NmeaMessage
    {
        /// <summary>
        /// Initializes an instance of <see cref="UnknownMessage"/>.
        /// </summary>
        public UnknownMessage(string identifier, string message) : base(identifier) => Message = message;

        /// <summary>
        /// Raw message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            // The raw content lets callers work with sentences that no specific parser understood.
            return $"Unknown identifier: {Identifier}, raw content: {Message}";
        }
    }
}
