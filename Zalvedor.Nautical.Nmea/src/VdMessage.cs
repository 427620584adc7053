namespace Zalvedor.Nautical.Nmea;

/// <summary>
/// VDM or VDO sentence with the AIS message it completes. For a multi-sentence message this is
/// the last fragment.
/// </summary>
public sealed class VdMessage : NmeaMessage {
   public AisMessage AisMessage {
      get;
   }

   public VdMessage(string identifier, AisMessage aisMessage) : base(identifier) {
      AisMessage = aisMessage;
   }

   public override string ToString() {
      return $"{nameof(Identifier)}: {Identifier}, {nameof(AisMessage)}: {AisMessage}";
   }
}
