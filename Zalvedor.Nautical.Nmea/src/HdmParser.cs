/*
 * Builds an HdmMessage from any sentence of at least 3 fields. An unparseable heading still yields
 * a message, with a null heading.
 */
namespace Zalvedor.Nautical.Nmea;

public sealed class HdmParser : SentenceParser<HdmMessage> {
   protected override string IdentifierPattern {
      get {
         return "HDM";
      }
   }

   public override HdmMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 3) {
         return default(HdmMessage);
      }
      return new HdmMessage(messageParts[0].ToString(), messageParts[1].ParseAngle());
   }
}
