namespace Zalvedor.Nautical.Nmea;

/// <summary>
/// Type of electronic position fixing device (ITU-R M.1371). Codes 9 to 14 are unused.
/// </summary>
public enum AisFixType : byte {
   Undefined = 0,
   Gps = 1,
   Glonass = 2,
   CombinedGpsGlonass = 3,
   LoranC = 4,
   Chayka = 5,
   IntegratedNavigationSystem = 6,
   Surveyed = 7,
   Galileo = 8,
   InternalGnss = 15,
}
