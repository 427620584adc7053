/*
 * Holds one decoded AIS static and voyage message. Read pulls each field from a BitPlayer in a
 * fixed bit order and passes them to the public constructor, and the read-only properties expose
 * them unchanged. Eta is recomputed from the stored month, day, hour and minute against the
 * current clock on every access. Equality, hashing and printing cover the base message plus every
 * field declared here, while Eta is printed but never compared or hashed. The private copy
 * constructor copies the record field by field when it is cloned.
 */
using System.Text;

namespace Zalvedor.Nautical.Nmea;

public sealed record AisStaticAndVoyageRelatedData : AisMessage, IAisVesselInfo {
   private readonly byte _aisVersion;
   private readonly uint _imo;
   private readonly string _callsign;
   private readonly string _vesselName;
   private readonly AisVesselType _vesselType;
   /// <summary>
   /// The four dimensions are raw counts as read, 9 bits for bow and stern (0–511) and 6 bits for
   /// port and starboard (0–63), with no unit conversion here.
   /// </summary>
   private readonly ushort _toBow;
   private readonly ushort _toStern;
   private readonly ushort _toPort;
   private readonly ushort _toStarboard;
   /// <summary>
   /// The constructor casts a raw byte into this enum, so a value with no named member is kept as a
   /// plain number.
   /// </summary>
   private readonly AisFixType _epfd;
   /// <summary>
   /// Month holds 0–15, day and hour 0–31, and minute 0–63. A zero month or day makes Eta null.
   /// </summary>
   private readonly byte _month;
   private readonly byte _day;
   private readonly byte _hour;
   private readonly byte _minute;
   private readonly byte _draught;
   private readonly string _destination;
   /// <summary>
   /// Read fills this from a single bit, so it is 0 or 1 on that path, though the constructor
   /// accepts any byte.
   /// </summary>
   private readonly byte _dte;

   /// <summary>
   /// Returning this exact type makes this record unequal to any other record type that shares the
   /// AisMessage base.
   /// </summary>
   protected override System.Type EqualityContract {
      get {
         return typeof(AisStaticAndVoyageRelatedData);
      }
   }

   /// <summary>
   /// Stores the arguments without checks. epfd arrives as a raw byte and is cast here, whereas
   /// vesselType must already be the enum. Strings are kept by reference.
   /// </summary>
   public AisStaticAndVoyageRelatedData(
      bool isOwnShip, byte messageType, byte repeatIndicator, uint mmsi, byte aisVersion
      , uint imo, string callsign, string vesselName, AisVesselType vesselType, ushort toBow
      , ushort toStern, ushort toPort, ushort toStarboard, byte epfd, byte month, byte day, byte hour, byte minute
      , byte draught, string destination, byte dte) : base(isOwnShip, messageType, repeatIndicator, mmsi) {
      _aisVersion = aisVersion;
      _imo = imo;
      _callsign = callsign;
      _vesselName = vesselName;
      _vesselType = vesselType;
      _toBow = toBow;
      _toStern = toStern;
      _toPort = toPort;
      _toStarboard = toStarboard;
      _epfd = (AisFixType) epfd;
      _month = month;
      _day = day;
      _hour = hour;
      _minute = minute;
      _draught = draught;
      _destination = destination;
      _dte = dte;
   }

   public byte AisVersion {
      get {
         return _aisVersion;
      }
   }

   public uint Imo {
      get {
         return _imo;
      }
   }

   public string Callsign {
      get {
         return _callsign;
      }
   }

   public string VesselName {
      get {
         return _vesselName;
      }
   }

   public AisVesselType VesselType {
      get {
         return _vesselType;
      }
   }

   public ushort ToBow {
      get {
         return _toBow;
      }
   }

   public ushort ToStern {
      get {
         return _toStern;
      }
   }

   public ushort ToPort {
      get {
         return _toPort;
      }
   }

   public ushort ToStarboard {
      get {
         return _toStarboard;
      }
   }

   public AisFixType Epfd {
      get {
         return _epfd;
      }
   }

   public byte Month {
      get {
         return _month;
      }
   }

   public byte Day {
      get {
         return _day;
      }
   }

   public byte Hour {
      get {
         return _hour;
      }
   }

   public byte Minute {
      get {
         return _minute;
      }
   }

   public byte Draught {
      get {
         return _draught;
      }
   }

   public string Destination {
      get {
         return _destination;
      }
   }

   public byte Dte {
      get {
         return _dte;
      }
   }

   /// <summary>
   /// Returns null when Month or Day is 0. Otherwise it builds a UTC time in the current year, or
   /// in the next year when Month is earlier than the current month: in November, Month 3 moves
   /// ahead a year and Month 11 does not. A value the DateTimeOffset constructor rejects, such as
   /// Month 13, Hour 24, Minute 60 or day 31 in a 30-day month, is caught and gives null.
   /// </summary>
   public System.Nullable<System.DateTimeOffset> Eta {
      get {
         System.DateTimeOffset now;
         int year;
         System.Nullable<System.DateTimeOffset> eta;
         if (Month == 0 || Day == 0) {
            eta = default(System.Nullable<System.DateTimeOffset>);
            return eta;
         }
         // The clock is read once, so the month test and the year come from the same instant.
         now = System.DateTimeOffset.UtcNow;
         year = Month < now.Month ? now.Year + 1 : now.Year;
         try {
            eta = new System.Nullable<System.DateTimeOffset>(
               new System.DateTimeOffset(
                  year, Month, Day, Hour, Minute
                  , 0, System.TimeSpan.Zero));
         } catch (System.Exception) {
            eta = default(System.Nullable<System.DateTimeOffset>);
         }
         return eta;
      }
   }

   /// <summary>
   /// Every read advances the shared bit position, so reordering or resizing any one read shifts
   /// every field after it. The widths add to 424 bits from where the reader stood on entry. The
   /// callsign is 7 six-bit characters (42 bits), and the name and destination are 20 each (120
   /// bits).
   /// </summary>
   internal static AisStaticAndVoyageRelatedData Read(bool isOwnShip, ref BitPlayer bitReader) {
      byte messageType = bitReader.Read<byte>(6);
      byte repeatIndicator = bitReader.Read<byte>(2);
      uint mmsi = bitReader.Read<uint>(30);
      byte aisVersion = bitReader.Read<byte>(2);
      uint imo = bitReader.Read<uint>(30);
      string callsign = bitReader.Read6BitChars(7);
      string vesselName = bitReader.Read6BitChars(20);
      // The vessel type is cast to its enum here, while the fix type is passed raw and cast in the
      // constructor.
      AisVesselType vesselType = (AisVesselType) bitReader.Read<byte>(8);
      ushort toBow = bitReader.Read<ushort>(9);
      ushort toStern = bitReader.Read<ushort>(9);
      ushort toPort = bitReader.Read<ushort>(6);
      ushort toStarboard = bitReader.Read<ushort>(6);
      byte fixType = bitReader.Read<byte>(4);
      byte month = bitReader.Read<byte>(4);
      byte day = bitReader.Read<byte>(5);
      byte hour = bitReader.Read<byte>(5);
      byte minute = bitReader.Read<byte>(6);
      byte draught = bitReader.Read<byte>(8);
      string destination = bitReader.Read6BitChars(20);
      byte dataTerminalReady = bitReader.Read<byte>(1);
      // Consumes the last bit without keeping it, so the position lands exactly on the 424-bit end
      // that AssertBitsRead would compare against.
      bitReader.Read<byte>(1);
      return new AisStaticAndVoyageRelatedData(
         isOwnShip, messageType, repeatIndicator, mmsi, aisVersion, imo, callsign
         , vesselName, vesselType, toBow, toStern, toPort, toStarboard, fixType, month, day, hour, minute
         , draught, destination, dataTerminalReady);
   }

   /// <summary>
   /// Since PrintMembers here always returns true, a space always comes before the closing brace.
   /// </summary>
   public override string ToString() {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append(nameof(AisStaticAndVoyageRelatedData));
      stringBuilder.Append(" { ");
      if (PrintMembers(stringBuilder)) {
         stringBuilder.Append(' ');
      }
      stringBuilder.Append('}');
      return stringBuilder.ToString();
   }

   /// <summary>
   /// Adds a comma only when the base reported writing something. Eta is computed at print time, so
   /// the same record can print differently on different days, and a null Eta prints nothing after
   /// "Eta = ".
   /// </summary>
   protected override bool PrintMembers(System.Text.StringBuilder builder) {
      if (base.PrintMembers(builder)) {
         builder.Append(", ");
      }
      builder.Append("AisVersion = ");
      builder.Append(AisVersion.ToString());
      builder.Append(", Imo = ");
      builder.Append(Imo.ToString());
      builder.Append(", Callsign = ");
      builder.Append(Callsign);
      builder.Append(", VesselName = ");
      builder.Append(VesselName);
      builder.Append(", VesselType = ");
      builder.Append(VesselType.ToString());
      builder.Append(", ToBow = ");
      builder.Append(ToBow.ToString());
      builder.Append(", ToStern = ");
      builder.Append(ToStern.ToString());
      builder.Append(", ToPort = ");
      builder.Append(ToPort.ToString());
      builder.Append(", ToStarboard = ");
      builder.Append(ToStarboard.ToString());
      builder.Append(", Epfd = ");
      builder.Append(Epfd.ToString());
      builder.Append(", Month = ");
      builder.Append(Month.ToString());
      builder.Append(", Day = ");
      builder.Append(Day.ToString());
      builder.Append(", Hour = ");
      builder.Append(Hour.ToString());
      builder.Append(", Minute = ");
      builder.Append(Minute.ToString());
      builder.Append(", Draught = ");
      builder.Append(Draught.ToString());
      builder.Append(", Destination = ");
      builder.Append(Destination);
      builder.Append(", Dte = ");
      builder.Append(Dte.ToString());
      builder.Append(", Eta = ");
      builder.Append(Eta.ToString());
      return true;
   }

   /// <summary>
   /// Folds the base hash and then each field in declaration order, multiplying the running total
   /// by -1521134295 before adding the next hash. Eta is left out, matching Equals.
   /// </summary>
   public override int GetHashCode() {
      return ((((((((((((((((base.GetHashCode() * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_aisVersion)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<uint>.Default.GetHashCode(_imo)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_callsign)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_vesselName)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<AisVesselType>.Default.GetHashCode(_vesselType)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<ushort>.Default.GetHashCode(_toBow)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<ushort>.Default.GetHashCode(_toStern)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<ushort>.Default.GetHashCode(_toPort)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<ushort>.Default.GetHashCode(_toStarboard)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<AisFixType>.Default.GetHashCode(_epfd)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_month)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_day)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_hour)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_minute)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_draught)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_destination)) * -1521134295 +
         System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(_dte);
   }

   /// <summary>
   /// Returns true at once for the same instance. Otherwise base equality must hold before other's
   /// fields are read, so a null other depends on base.Equals returning false. Strings compare by
   /// ordinal value.
   /// </summary>
   public bool Equals(AisStaticAndVoyageRelatedData? other) {
      return (object) this == other || (
         base.Equals(other) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_aisVersion, other._aisVersion) &&
         System.Collections.Generic.EqualityComparer<uint>.Default.Equals(_imo, other._imo) &&
         System.Collections.Generic.EqualityComparer<string>.Default.Equals(_callsign, other._callsign) &&
         System.Collections.Generic.EqualityComparer<string>.Default.Equals(_vesselName, other._vesselName) &&
         System.Collections.Generic.EqualityComparer<AisVesselType>.Default.Equals(_vesselType, other._vesselType) &&
         System.Collections.Generic.EqualityComparer<ushort>.Default.Equals(_toBow, other._toBow) &&
         System.Collections.Generic.EqualityComparer<ushort>.Default.Equals(_toStern, other._toStern) &&
         System.Collections.Generic.EqualityComparer<ushort>.Default.Equals(_toPort, other._toPort) &&
         System.Collections.Generic.EqualityComparer<ushort>.Default.Equals(_toStarboard, other._toStarboard) &&
         System.Collections.Generic.EqualityComparer<AisFixType>.Default.Equals(_epfd, other._epfd) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_month, other._month) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_day, other._day) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_hour, other._hour) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_minute, other._minute) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_draught, other._draught) &&
         System.Collections.Generic.EqualityComparer<string>.Default.Equals(_destination, other._destination) &&
         System.Collections.Generic.EqualityComparer<byte>.Default.Equals(_dte, other._dte)
      );
   }

   /// <summary>
   /// Runs after the base copies its own fields. Strings are shared, not duplicated.
   /// </summary>
   private AisStaticAndVoyageRelatedData(AisStaticAndVoyageRelatedData original) : base(original) {
      _aisVersion = original._aisVersion;
      _imo = original._imo;
      _callsign = original._callsign;
      _vesselName = original._vesselName;
      _vesselType = original._vesselType;
      _toBow = original._toBow;
      _toStern = original._toStern;
      _toPort = original._toPort;
      _toStarboard = original._toStarboard;
      _epfd = original._epfd;
      _month = original._month;
      _day = original._day;
      _hour = original._hour;
      _minute = original._minute;
      _draught = original._draught;
      _destination = original._destination;
      _dte = original._dte;
   }
}
