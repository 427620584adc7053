namespace Zalvedor.Nautical.Nmea;

/// <summary>
/// Parses VDM (other vessels) and VDO (own ship) sentences: count, number, sequence id, channel,
/// payload, fill bits. Fragments are joined per sequence id and channel; until the last one is in,
/// and for AIS message types other than 5, the result is null.
/// </summary>
public sealed class VdParser : SentenceParser<VdMessage> {
   private readonly System.Collections.Generic.Dictionary<(string SequenceId, string Channel), (int Number, string Payload)> _fragments = new();

   public override bool CanUnderstand(System.ReadOnlySpan<char> identifier) {
      return identifier.Length == 5 && (identifier.EndsWith("VDM") || identifier.EndsWith("VDO"));
   }

   public override VdMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 7) {
         return default(VdMessage);
      }
      if (messageParts[1].ParseInt() is not { } count || messageParts[2].ParseInt() is not { } number) {
         return default(VdMessage);
      }
      string payload = messageParts[5].ToString();
      if (count > 1) {
         (string, string) key = (messageParts[3].ToString(), messageParts[4].ToString());
         // The parser may be shared between threads, so the pending fragments are locked. A
         // fragment that does not follow the one before it drops the partial message.
         lock (_fragments) {
            if (number == 1) {
               _fragments[key] = (number, payload);
               return default(VdMessage);
            }
            if (!_fragments.Remove(key, out var previous) || previous.Number != number - 1) {
               return default(VdMessage);
            }
            payload = previous.Payload + payload;
            if (number < count) {
               _fragments[key] = (number, payload);
               return default(VdMessage);
            }
         }
      }
      // Each payload character carries six bits: '0'..'W' are 0..39 and '`'..'w' are 40..63.
      BitPlayer bitPlayer = new BitPlayer(new byte[(payload.Length * 6 + 7) / 8]);
      foreach (char c in payload) {
         int value = c - 48;
         if (value > 40) {
            value -= 8;
         }
         for (int shift = 5; shift >= 0; shift--) {
            bitPlayer.WriteBit((byte) (value >> shift));
         }
      }
      bitPlayer.Position = 0;
      if (bitPlayer.Read<byte>(6) != 5) {
         return default(VdMessage);
      }
      bitPlayer.Position = 0;
      bool isOwnShip = messageParts[0].AsSpan().EndsWith("VDO");
      AisStaticAndVoyageRelatedData data = AisStaticAndVoyageRelatedData.Read(isOwnShip, ref bitPlayer);
      bitPlayer.AssertBitsRead(424);
      return new VdMessage(messageParts[0].ToString(), data);
   }
}
