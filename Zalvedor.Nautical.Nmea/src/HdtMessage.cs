/*
 * Holds one true heading. The magnetic heading required by the interface always returns null.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea;

public sealed class HdtMessage : NmeaMessage, IHeadingMessage {
   public Angle? HeadingAngleFromTrueNorth {
      get;
   }

   public Angle? HeadingAngleFromMagneticNorth {
      get {
         return default(Angle?);
      }
   }

   public HdtMessage(string identifier, Angle? headingAngleFromTrueNorth) : base(identifier) {
      HeadingAngleFromTrueNorth = headingAngleFromTrueNorth;
   }

   public override string ToString() {
      return $"{nameof(Identifier)}: {Identifier}, {nameof(HeadingAngleFromTrueNorth)}: {HeadingAngleFromTrueNorth}";
   }
}
