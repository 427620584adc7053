/*
 * Keeps the raw sensor heading, deviation and variation from an HDG sentence, and derives the
 * magnetic and true headings from them on demand.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea;

public sealed class HdgMessage : NmeaMessage, IHeadingMessage {
   public Angle? SensorHeading {
      get;
   }

   public Angle? Deviation {
      get;
   }

   public Angle? Variation {
      get;
   }

   public HdgMessage(string identifier, Angle? sensorHeading, Angle? deviation, Angle? variation) : base(
      identifier) {
      SensorHeading = sensorHeading;
      Deviation = deviation;
      Variation = variation;
   }

   /// <summary>
   /// Sensor heading plus deviation, or null if either is missing.
   /// </summary>
   public Angle? HeadingAngleFromMagneticNorth {
      get {
         Angle? result = default(Angle?);
         if (SensorHeading is Angle && Deviation is Angle) {
            result = SensorHeading + Deviation;
         }
         return result;
      }
   }

   /// <summary>
   /// Built on the magnetic value, so it is null whenever the sensor heading, deviation or
   /// variation is missing.
   /// </summary>
   public Angle? HeadingAngleFromTrueNorth {
      get {
         Angle? result = default(Angle?);
         if (HeadingAngleFromMagneticNorth is Angle && Variation is Angle) {
            result = HeadingAngleFromMagneticNorth + Variation;
         }
         return result;
      }
   }

   public override string ToString() {
      return $"{nameof(Identifier)}: {Identifier}, {nameof(HeadingAngleFromMagneticNorth)}: {HeadingAngleFromMagneticNorth}, {nameof(HeadingAngleFromTrueNorth)}: {HeadingAngleFromTrueNorth}";
   }
}
