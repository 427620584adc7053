/*
 * Turns a split GGA sentence into a GgaMessage, or null when the sentence is short or a required
 * field fails to convert.
 */
namespace Zalvedor.Nautical.Nmea;

public sealed class GgaParser : SentenceParser<GgaMessage> {
   protected override System.String IdentifierPattern {
      get {
         return "GGA";
      }
   }

   /// <summary>
   /// Needs at least 15 fields but reads only indexes 0–5, 7 and 8: identifier, time, latitude and
   /// longitude with their hemispheres, satellite count and HDOP. The first conversion that fails
   /// returns null, so an unparseable satellite or HDOP field rejects the whole sentence.
   /// </summary>
   public override GgaMessage? Parse(ref SentenceReader messageParts) {
      if (messageParts.Length < 15) {
         return default(GgaMessage);
      }
      if (!SentenceParser<GgaMessage>.TryConvertToTimeSpan(messageParts[1], out System.TimeSpan fixTime)
      ) {
         return default(GgaMessage);
      }
      if (!SentenceParser<GgaMessage>.TryConvertToLatitude(
            messageParts[2], messageParts[3], out double latitude)) {
         return default(GgaMessage);
      }
      if (!SentenceParser<GgaMessage>.TryConvertToLongitude(
            messageParts[4], messageParts[5], out double longitude)) {
         return default(GgaMessage);
      }
      int numberOfSatellites;
      NmeaField messageField = messageParts[7];
      int? satellites = messageField.ParseInt();
      if (satellites.HasValue) {
         numberOfSatellites = satellites.GetValueOrDefault();
      }
      else {
         return default(GgaMessage);
      }
      double hdop;
      messageField = messageParts[8];
      double? hdopValue = messageField.ParseDouble();
      if (hdopValue.HasValue) {
         hdop = hdopValue.GetValueOrDefault();
      }
      else {
         return default(GgaMessage);
      }
      System.TimeOnly time = System.TimeOnly.FromTimeSpan(fixTime);
      messageField = messageParts[0];
      return new GgaMessage(
         messageField.ToString(), time, latitude, longitude, hdop
         , numberOfSatellites);
   }
}
