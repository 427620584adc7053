/*
 * Holds a GLL position, an optional fix time and a single status character, with Quality derived
 * from the status on each read.
 */
namespace Zalvedor.Nautical.Nmea;

public sealed class GllMessage : NmeaMessage, IPositionMessage, ITimeOnlyMessage {
   public double Latitude {
      get;
   }

   public double Longitude {
      get;
   }

   public char Status {
      get;
   }

   public System.Nullable<System.TimeOnly> Time {
      get;
   }

   /// <summary>
   /// 'A' maps to Valid and 'V' to Warning. Any other character, including the '\0' the parser
   /// leaves when there is no status, maps to Unspecified.
   /// </summary>
   public PositionQuality Quality {
      get {
         PositionQuality result;
         switch (Status) {
            case 'A':
               result = PositionQuality.Valid;
               break;
            case 'V':
               result = PositionQuality.Warning;
               break;
            default:
               result = PositionQuality.Unspecified;
               break;
         }
         return result;
      }
   }

   public GllMessage(
      string identifier, double latitude, double longitude, System.Nullable<System.TimeOnly> fixTime
      , char status) : base(identifier) {
      Time = fixTime;
      Latitude = latitude;
      Longitude = longitude;
      Status = status;
   }

   /// <summary>
   /// Time and Status are left out of the text.
   /// </summary>
   public override string ToString() {
      return $"{nameof(Latitude)}: {Latitude}, {nameof(Longitude)}: {Longitude}, {nameof(Identifier)}: {Identifier}";
   }
}
