/*
 * Builds an HdtMessage from field 1 read as degrees and needs at least 3 fields. Unlike the HDM
 * parser, it returns null when the heading does not parse.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea;

public sealed class HdtParser : SentenceParser<HdtMessage> {
   protected override string IdentifierPattern {
      get {
         return "HDT";
      }
   }

   public override HdtMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 3) {
         return default(HdtMessage);
      }
      double heading;
      double? value = messageParts[1].ParseDouble();
      if (value.HasValue) {
         heading = value.GetValueOrDefault();
      }
      else {
         return default(HdtMessage);
      }
      return new HdtMessage(messageParts[0].ToString(), new Angle(heading, AngleUnits.Degs));
   }
}
