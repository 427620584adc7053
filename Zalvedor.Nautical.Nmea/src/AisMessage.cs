namespace Zalvedor.Nautical.Nmea;

/// <summary>
/// Common header of a decoded AIS message. IsOwnShip is true when it came in a VDO sentence.
/// </summary>
public abstract record AisMessage(bool IsOwnShip, byte MessageType, byte RepeatIndicator, uint Mmsi);
