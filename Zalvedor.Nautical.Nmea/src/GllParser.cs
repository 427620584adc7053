/*
 * Builds a GllMessage from a split GLL sentence, and also accepts the short form without time or
 * status.
 */
namespace Zalvedor.Nautical.Nmea;

public sealed class GllParser : SentenceParser<GllMessage> {
   protected override System.String IdentifierPattern {
      get {
         return "GLL";
      }
   }

   /// <summary>
   /// Needs the identifier plus latitude and longitude with their hemispheres (5 fields). Any
   /// conversion failure returns null.
   /// </summary>
   public override GllMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 5) {
         return default(GllMessage);
      }
      if (!SentenceParser<GllMessage>.TryConvertToLatitude(
            messageParts[1], messageParts[2], out double latitude)) {
         return default(GllMessage);
      }
      if (!SentenceParser<GllMessage>.TryConvertToLongitude(
            messageParts[3], messageParts[4], out double longitude)) {
         return default(GllMessage);
      }
      System.Nullable<System.TimeOnly> fixTime = null;
      char status = '\0';
      // Time is optional, but once a sixth field exists it must convert or the sentence is
      // rejected. Status is then the first character of field 6, left '\0' when that field is
      // absent or empty.
      if (messageParts.Length > 5) {
         if (!SentenceParser<GllMessage>.TryConvertToTimeSpan(
               messageParts[5], out System.TimeSpan timeOfDay)) {
            return default(GllMessage);
         }
         fixTime = System.TimeOnly.FromTimeSpan(timeOfDay);
         if (messageParts.Length > 6) {
            if (messageParts[6].Length > 0) {
               status = messageParts[6][0];
            }
         }
      }
      return new GllMessage(messageParts[0].ToString(), latitude, longitude, fixTime, status);
   }
}
