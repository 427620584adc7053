namespace Zalvedor.Nautical.Nmea;

/// <summary>
/// Identity, type and dimensions of a vessel as reported over AIS. Dimensions are in metres from
/// the position reference point.
/// </summary>
public interface IAisVesselInfo {
   uint Mmsi {
      get;
   }

   uint Imo {
      get;
   }

   string Callsign {
      get;
   }

   string VesselName {
      get;
   }

   AisVesselType VesselType {
      get;
   }

   ushort ToBow {
      get;
   }

   ushort ToStern {
      get;
   }

   ushort ToPort {
      get;
   }

   ushort ToStarboard {
      get;
   }
}
