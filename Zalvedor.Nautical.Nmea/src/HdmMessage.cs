/*
 * Holds one magnetic heading. The true-north heading required by the interface always returns
 * null, since no variation is stored to derive it.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea;

public sealed class HdmMessage : NmeaMessage, IHeadingMessage {
   public Angle? HeadingAngleFromMagneticNorth {
      get;
   }

   public Angle? HeadingAngleFromTrueNorth {
      get {
         return default(Angle?);
      }
   }

   public HdmMessage(string identifier, Angle? headingAngleFromMagneticNorth) : base(identifier) {
      HeadingAngleFromMagneticNorth = headingAngleFromMagneticNorth;
   }

   public override string ToString() {
      return $"{nameof(Identifier)}: {Identifier}, {nameof(HeadingAngleFromMagneticNorth)}: {HeadingAngleFromMagneticNorth}";
   }
}
