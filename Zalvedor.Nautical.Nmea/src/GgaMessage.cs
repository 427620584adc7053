/*
 * Carries a GGA fix's time, position, HDOP and satellite count as read-only values set once by the
 * constructor. Time is nullable to fit the shared interface, but this constructor always supplies
 * a value. Quality ignores the data and is always Unspecified.
 */
namespace Zalvedor.Nautical.Nmea;

public sealed class GgaMessage : NmeaMessage, IPositionMessage, ISatelliteMessage, IHdopMessage, ITimeOnlyMessage {
   public double Latitude {
      get;
   }

   public double Longitude {
      get;
   }

   public double HDOP {
      get;
   }

   public System.Nullable<System.TimeOnly> Time {
      get;
   }

   public int NumberOfSatellitesUsed {
      get;
   }

   public PositionQuality Quality {
      get {
         return PositionQuality.Unspecified;
      }
   }

   public GgaMessage(
      string identifier, System.TimeOnly time, double latitude, double longitude, double hdop
      , int numberOfSatellites) : base(identifier) {
      Latitude = latitude;
      Longitude = longitude;
      HDOP = hdop;
      Time = time;
      NumberOfSatellitesUsed = numberOfSatellites;
   }

   public override string ToString() {
      return $"{nameof(Identifier)}: {Identifier}, {nameof(Time)}: {Time}, {nameof(Latitude)}: {Latitude}, {nameof(Longitude)}: {Longitude}, {nameof(HDOP)}: {HDOP}, {nameof(NumberOfSatellitesUsed)}: {NumberOfSatellitesUsed}";
   }
}
