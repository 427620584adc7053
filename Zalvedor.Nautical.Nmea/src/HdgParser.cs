using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea;

public sealed class HdgParser : SentenceParser<HdgMessage> {
   protected override string IdentifierPattern {
      get {
         return "HDG";
      }
   }

   /// <summary>
   /// At least six fields are required. Missing angles stay null instead of rejecting the sentence.
   /// </summary>
   public override HdgMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 6) {
         return default(HdgMessage);
      }
      NmeaField messageField = messageParts[1];
      Angle? sensorHeading = messageField.ParseAngle();
      messageField = messageParts[2];
      Angle? deviation = messageField.ParseAngle();
      messageField = messageParts[3];
      // Easterly is added and westerly subtracted, so only an exact "W" flips the sign. Any other
      // direction text keeps the parsed value. Negating null stays null.
      if (messageField.ToString() == "W") {
         deviation = -deviation;
      }
      messageField = messageParts[4];
      Angle? variation = messageField.ParseAngle();
      messageField = messageParts[5];
      if (messageField.ToString() == "W") {
         variation = -variation;
      }
      messageField = messageParts[0];
      return new HdgMessage(messageField.ToString(), sensorHeading, deviation, variation);
   }
}
