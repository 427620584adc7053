/*
 * Covers the geographic value types: angles, bearings, distances, speeds and velocities, with
 * their unit conversions, arithmetic, tolerance comparisons and format strings. Further tests
 * parse positions from text through character substitution tables and write them through position
 * formatters and type converters. Others check ellipsoid latitude conversions and meridional arcs,
 * and round trips through parametric Cartesian vectors. The integer SPoint and COMF forms,
 * longitude-wrapping CylRect boxes, vectors, MathX helpers and pixel geometry are covered too.
 * Text output is pinned to the invariant culture, by passing Inv or through InInvariantCulture.
 */
using System.ComponentModel;
using System.Globalization;
using Zalvedor.Core.Geo;
using Zalvedor.Core.Geo.Formatting;
using Zalvedor.Core.Geo.GeoPix;
using TableType = Zalvedor.Core.Geo.CharacterSubstitutionTable.CharacterTableType;
using CPC = Zalvedor.Core.Geo.CartesianParametricCoordinate;

namespace Zalvedor.Tests;

public class GeoBasicsTests
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Runs f with the thread's current culture set to invariant, and restores the old culture in
    /// finally even if f throws. This is needed for ToString() and interpolation, which take no
    /// culture argument.
    /// </summary>
    static T InInvariantCulture<T>(Func<T> f)
    {
        var old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = Inv;
        try { return f(); }
        finally { CultureInfo.CurrentCulture = old; }
    }

    /// <summary>
    /// Asserts that actual lies within tol of expected, inclusive at both ends.
    /// </summary>
    static void Near(double expected, double actual, double tol) => Assert.InRange(actual, expected - tol, expected + tol);

    // Job 13
    [Fact]
    public void AngleAndBearing_UnitsArithmeticAndNormalising()
    {
        Near(Math.PI / 2, new Angle(90, AngleUnits.Degs).Radians, 1e-12);
        // Minutes and seconds are sixtieths: 30' is 0.5° and 3600" is 1°.
        Near(0.5, new Angle(30, AngleUnits.Mins).Degrees, 1e-12);
        Near(1.0, new Angle(3600, AngleUnits.Secs).Degrees, 1e-12);
        Near(90.0, new Angle(1600, AngleUnits.Mils).Degrees, 1e-12); // 6400 mils a circle
        // Angle addition does not wrap, so 350° + 20° stays 370°, whereas the Bearing sum below
        // wraps to 10°.
        Assert.Equal(370.0, (Angle.FromDegrees(350) + Angle.FromDegrees(20)).Degrees);
        // Invalid sorts below every valid angle, even a negative one.
        Assert.True(Angle.Invalid < Angle.FromDegrees(-10));
        Near(10.0, (Bearing.FromDegrees(350) + Bearing.FromDegrees(20)).ToDegrees(), 1e-9);
        // Bearings normalise into 0–360: −90 becomes 270, Reciprocal adds 180, and negating 30
        // gives 330.
        Assert.Equal(270.0, Bearing.FromDegrees(-90).ToDegrees());
        Assert.Equal(190.0, Bearing.FromDegrees(10).Reciprocal().ToDegrees());
        Assert.Equal(330.0, (-Bearing.FromDegrees(30)).ToDegrees());
        // Abs treats 350° as −10° and returns 10°.
        Near(10.0, Bearing.FromDegrees(350).Abs().ToDegrees(), 1e-9);
        // FromEastAndNorth takes the east component first, so (1, 0) points east at 90° and (−1,
        // 0) points west at 270°.
        Near(90.0, Bearing.FromEastAndNorth(1, 0).ToDegrees(), 1e-9);
        Near(270.0, Bearing.FromEastAndNorth(-1, 0).ToDegrees(), 1e-9);
        var deviation = Bearing.FromDegrees(3);
        // With a deviation of 3°, compass 358° plus 3° wraps to magnetic 1°, and magnetic 1° minus
        // 3° gives compass 358°.
        Near(1.0, deviation.CompassToMagnetic(Bearing.FromDegrees(358)).ToDegrees(), 1e-9);
        Near(358.0, deviation.MagneticToCompass(Bearing.FromDegrees(1)).ToDegrees(), 1e-9);
        Assert.True(Bearing.FromDegrees(200).South() && Bearing.FromDegrees(200).West());
    }

    [Fact]
    public void Distinct_BearingsWrapAnglesDoNot()
    {
        // Bearing.Distinct uses the shorter way round. 359° and 1° are 2° apart, within a
        // tolerance of 3 but not within 1. An invalid value always counts as distinct.
        Assert.False(Bearing.FromDegrees(359).Distinct(Bearing.FromDegrees(1), Bearing.FromDegrees(3)));
        Assert.True(Bearing.FromDegrees(359).Distinct(Bearing.FromDegrees(1), Bearing.FromDegrees(1)));
        Assert.True(Bearing.FromDegrees(10).Distinct(Bearing.Invalid, Bearing.FromDegrees(3)));
        // Angles do not wrap, so 359° and 1° are 358° apart. A gap of exactly 0.5 against a
        // tolerance of 0.5 is not distinct, so the tolerance is inclusive.
        Assert.True(Angle.FromDegrees(359).Distinct(Angle.FromDegrees(1), Angle.FromDegrees(3)));
        Assert.False(Angle.FromDegrees(10).Distinct(Angle.FromDegrees(10.5), Angle.FromDegrees(0.5)));
    }

    /// <summary>
    /// Cases from the table: 12.9999 with M rounds up to 13° 0' rather than showing 60'. A writes
    /// the magnitude with an E/W suffix from the sign, so −10.5 gives 010° 30' W and bearing 270
    /// gives 090° W. B writes a 0–360 bearing, so −90 gives 270°. A composite format such as {0:F2}
    /// passes through, NaN prints INVALID, and a null format on bearing 90 gives 090°.
    /// </summary>
    [Theory]
    [InlineData(false, 12.0, "D", "012°")]
    [InlineData(false, 5.5, "d ", "005.5°")]
    [InlineData(false, 12.5, "M", "012° 30'")]
    [InlineData(false, 12.5125, "S", "012° 30' 45\"")]
    [InlineData(false, 12.9999, "M", "013° 0'")]
    [InlineData(true, 12.99999, "S", "013° 0' 0\"")]
    [InlineData(false, -10.5, "AM", "010° 30' W")]
    [InlineData(false, -90.0, "BD", "270°")]
    [InlineData(false, 1.5, "{0:F2}", "1.50")]
    [InlineData(false, double.NaN, "D", "INVALID")]
    [InlineData(true, 270.0, "AD", "090° W")]
    [InlineData(true, 90.0, null, "090°")]
    public void AngleAndBearing_Formats(bool bearing, double deg, string? format, string expected)
    {
        string s = bearing ? Bearing.FromDegrees(deg).ToString(format, Inv) : Angle.FromDegrees(deg).ToString(format, Inv);
        Assert.Equal(expected, s);
    }

    // Job 14
    [Fact]
    public void Distance_UnitsArithmeticAndComparison()
    {
        // Conversions go through metres: 2 NM is 3704 m, ten cables make a nautical mile, and 2000
        // yards make a data mile.
        Assert.Equal(3704.0, new Distance(2, Distance.Units.NauticalMiles).ToMetres());
        Near(1.0, new Distance(10, Distance.Units.Cables).Value(Distance.Units.NauticalMiles), 1e-12);
        Near(1.0, new Distance(2000, Distance.Units.Yards).Value(Distance.Units.DataMiles), 1e-12);
        Near(1.0, new Distance(5280, Distance.Units.Feet).Value(Distance.Units.StatuteMiles), 1e-12);
        Near(1.0, new Distance(6, Distance.Units.Feet).Value(Distance.Units.Fathoms), 1e-12);
        Near(1.0, new Distance(25.4, Distance.Units.Millimetres).Value(Distance.Units.Inches), 1e-12);
        Near(100.0, Distance.Metre.Value(Distance.Units.Centimetres), 1e-12);
        // 1852 m plus 148 m is 2000 m, and dividing one distance by another gives a plain ratio.
        Assert.Equal(Distance.FromMetres(2000), Distance.NauticalMile + Distance.FromMetres(148));
        Assert.Equal(2.0, Distance.Kilometre / Distance.FromMetres(500));
        Assert.Equal(Distance.FromMetres(-1852), -Distance.NauticalMile);
        // Invalid equals FromMetres(NaN) and sorts below negative distances. Min and Max follow
        // that order, so Min picks Invalid and Max passes over it.
        Assert.True(Distance.Invalid < Distance.FromMetres(-5));
        Assert.True(Distance.Invalid == Distance.FromMetres(double.NaN));
        Assert.False(Distance.Invalid.IsValid);
        Assert.Equal(Distance.Invalid, Distance.Min(Distance.Kilometre, Distance.Invalid));
        Assert.Equal(Distance.Kilometre, Distance.Max(Distance.Invalid, Distance.Kilometre, Distance.Metre));
        // The tolerance is inclusive: 0.5 m apart with a tolerance of 0.5 is not distinct, but
        // with 0.4 it is.
        Assert.False(Distance.FromMetres(10).Distinct(Distance.FromMetres(10.5), Distance.FromMetres(0.5)));
        Assert.True(Distance.FromMetres(10).Distinct(Distance.FromMetres(10.5), Distance.FromMetres(0.4)));
        // Min with no arguments throws.
        Assert.Throws<Exception>(() => Distance.Min());
        // Distance over time gives a speed, so one nautical mile per hour is one knot. Distance
        // over speed gives a time: 10 NM at 5 kn takes 2 hours.
        Near(1.0, (Distance.NauticalMile / TimeSpan.FromHours(1)).Value(Speed.Units.Knots), 1e-12);
        Near(2.0, (Distance.FromNauticalMiles(10) / Speed.FromKnots(5)).TotalHours, 1e-6);
    }

    [Theory]
    [InlineData(2500, "km", "2.50 km")]
    [InlineData(2500, "km:F1", "2.5 km")]
    [InlineData(2500, "mm:F0", "2500000 mm")]
    [InlineData(0.0254, "\"", "1.00 \"")]
    [InlineData(2500, "m:0.00", "1.35 M")] // unmatched formats fall back to nautical miles
    [InlineData(2500, "KM", "1.35 M")]
    [InlineData(2500, "", "1.35 M")]
    [InlineData(1852, " ", "1852.00 m")]
    [InlineData(0.5, "", "50.00 cm")]
    [InlineData(double.NaN, "m", "INVALID")]
    public void Distance_Formats(double metres, string format, string expected)
    {
        // The format is a unit symbol, optionally followed by a colon and a numeric format, with
        // two decimals by default. 2500 m is 2.50 km or 1.35 M, a double quote selects inches
        // (0.0254 m gives 1.00"), and a space gives metres. An empty format writes 0.5 m in
        // centimetres but 2500 m in nautical miles.
        Assert.Equal(expected, Distance.FromMetres(metres).ToString(format, Inv));
    }

    [Fact]
    public void Distance_NullFormatPicksUnitsFromMagnitude()
    {
        // A null format picks the unit from the size and keeps the sign: −5000 m / 1852 gives
        // −2.70 M, while −2 m stays in metres.
        var d = Distance.FromMetres(-5000);
        // FormattableString.Invariant supplies the culture itself, while the next two calls read
        // the current culture and so need InInvariantCulture.
        Assert.Equal("-2.70 M", FormattableString.Invariant($"{d}"));
        Assert.Equal("-2.70 M", InInvariantCulture(() => d.ToString()));
        Assert.Equal("-2.00 m", InInvariantCulture(() => $"{Distance.FromMetres(-2)}"));
    }

    // Job 15
    [Fact]
    public void Speed_UnitsAndArithmetic()
    {
        // 36 km/h divided by 3.6 is 10 m/s, and one knot is 1852/3600 m/s.
        Near(10.0, new Speed(36, Speed.Units.KilometresPerHour).MetresPerSec, 1e-12);
        Near(1852.0 / 3600, Speed.FromKnots(1).MetresPerSec, 1e-12);
        Near(22.369362920544, Speed.FromMetresPerSec(10).Value(Speed.Units.MilesPerHour), 1e-9);
        Near(1.0, new Speed(0.3048, Speed.Units.MetresPerSec).Value(Speed.Units.FeetPerSec), 1e-12);
        Near(50.0, new Speed(0.5, Speed.Units.MetresPerSec).Value(Speed.Units.CentimetresPerSec), 1e-12);
        // Speed times time gives a distance, so 2 m/s for 10 s is 20 m. A scalar may also multiply
        // a speed from the left.
        Assert.Equal(Distance.FromMetres(20), Speed.FromMetresPerSec(2) * TimeSpan.FromSeconds(10));
        Assert.Equal(Speed.FromMetresPerSec(3), Speed.FromMetresPerSec(1) + 2 * Speed.FromMetresPerSec(1));
        Assert.True(Speed.Invalid < Speed.Zero);
        Assert.False(Speed.FromMetresPerSec(1).Distinct(Speed.FromMetresPerSec(1.5), Speed.FromMetresPerSec(0.5)));
        Assert.Equal(Speed.FromMetresPerSec(2), Speed.FromMetresPerSec(-2).Absolute());
    }

    [Theory]
    [InlineData(10, "km/h:F1", "36.0 km/h")]
    [InlineData(10, "", "19.44 kn")]
    [InlineData(10, "kn:0.00", "19.44 kn")]
    [InlineData(10, "mph:F3", "22.369 mph")]
    [InlineData(10, "m/s:F0", "10 m/s")]
    [InlineData(double.NaN, "kn", "INVALID")]
    public void Speed_Formats(double mps, string format, string expected)
    {
        // 10 m/s is 19.44 kn or 36 km/h. An empty format gives knots to two decimals, and the part
        // after the colon sets the digits.
        Assert.Equal(expected, Speed.FromMetresPerSec(mps).ToString(format, Inv));
    }

    [Fact]
    public void Velocity_ComponentsAndDirection()
    {
        var v = new Velocity(Speed.FromMetresPerSec(3), Speed.FromMetresPerSec(4)); // east 3, north 4
        Near(5.0, v.Magnitude.MetresPerSec, 1e-12);
        // Direction is the bearing of east 3, north 4, which is atan2(3, 4) ≈ 36.87°. Along
        // projects the velocity onto a bearing, so south gives −4.
        Near(36.869897645844, v.Direction.ToDegrees(), 1e-9);
        Near(3.0, v.Along(Bearing.E).MetresPerSec, 1e-12);
        Near(4.0, v.Along(Bearing.N).MetresPerSec, 1e-12);
        Near(-4.0, v.Along(Bearing.S).MetresPerSec, 1e-12);
        Near(270.0, new Velocity(Speed.FromMetresPerSec(-1), Speed.Zero).Direction.ToDegrees(), 1e-9);
        // This constructor takes a speed and a bearing, so 10 kn at 90° is entirely east.
        var polar = new Velocity(Speed.FromKnots(10), Bearing.FromDegrees(90));
        Near(10.0, polar.East.Value(Speed.Units.Knots), 1e-9);
        Near(0.0, polar.North.MetresPerSec, 1e-9);
        Near(10.0, (v + v).Magnitude.MetresPerSec, 1e-12);
        Near(0.0, (v - v).Magnitude.MetresPerSec, 1e-12);
        // The direction of this product is the sum of the two directions: 36.87° + 90° = 126.87°.
        Near(126.869897645844, (v * new Velocity(Speed.FromMetresPerSec(1), Bearing.E)).Direction.ToDegrees(), 1e-9);
        // ToString writes knots to one decimal followed by the bearing: 5 m/s is about 9.7 kn, at
        // 036.9°.
        Assert.Equal("9.7 kn 036.9°", InInvariantCulture(() => v.ToString()));
    }

    // Job 16
    [Theory]
    [InlineData(TableType.AcceptsAnything, "50°30.5'N 001°20'30\"W")]
    [InlineData(TableType.AcceptsAnything, "Sit. Lat. 50 30.5N, Long.: 1-20-30W")]
    [InlineData(TableType.StrictUKHO, "50°30·5′N 001°20′30″W")]
    [InlineData(TableType.Text, "50 30.5' N, 001 20' 30\" W")]
    public void GeoPoint_ParsesEachTableType(TableType type, string text)
    {
        // Each table accepts its own symbols for degrees, minutes and seconds. All four inputs
        // mean 50° 30.5' N, 1° 20' 30" W, which is 50.50833° and −(20/60 + 30/3600 + 1) =
        // −1.34167°.
        var gp = GeoPoint.Parse(text, new CharacterSubstitutionTable(type));
        Near(50.5083333333, gp.LatGeodetic.Degrees, 1e-9);
        Near(-1.3416666667, gp.Lon.Degrees, 1e-9);
    }

    [Fact]
    public void GeoPoint_ParsesLatLongPrefixes()
    {
        // Lat. and Long. labels are skipped before the numbers they introduce.
        Assert.True(GeoPoint.TryParse("Lat. 50 30N Long. 001 20W", out var gp,
            new CharacterSubstitutionTable(TableType.AcceptsAnything)));
        Near(50.5, gp.LatGeodetic.Degrees, 1e-9);
        Near(-1.3333333, gp.Lon.Degrees, 1e-7);
        Near(-1.25, GeoPoint.Parse("50.5N,1.25W", null).Lon.Degrees, 1e-12); // null table accepts anything
    }

    [Theory]
    [InlineData(TableType.AcceptsAnything, "hello")]
    [InlineData(TableType.AcceptsAnything, "")]
    [InlineData(TableType.AcceptsAnything, "50N")]
    [InlineData(TableType.AcceptsAnything, "95N 10E")]
    [InlineData(TableType.AcceptsAnything, "10N 181E")]
    [InlineData(TableType.AcceptsAnything, "10E 20N")]
    [InlineData(TableType.AcceptsAnything, "10N 20S")]
    [InlineData(TableType.StrictUKHO, "50.5N 1.25W")]
    public void GeoPoint_UnreadableTextFails(TableType type, string text)
    {
        // Rejected here: no numbers, a lone latitude, latitude over 90, longitude over 180,
        // longitude first, two latitudes, and decimal degrees under StrictUKHO. After a failure,
        // TryParse leaves an invalid point.
        Assert.False(GeoPoint.TryParse(text, out var gp, new CharacterSubstitutionTable(type)));
        Assert.False(gp.IsValid);
    }

    [Fact]
    public void Parse_GarbageThrows_SPointParsesDecimalDegrees()
    {
        // Parse throws where TryParse would return false. SPoint.Parse reads signed decimal
        // degrees into integer units of 1e-7 degree, so 50.5 becomes 505000000.
        Assert.Throws<InvalidOperationException>(() => GeoPoint.Parse("garbage", null));
        var sp = SPoint.Parse("50.5,-1.25");
        Assert.Equal(505000000, sp.GeodeticLatICU);
        Assert.Equal(-12500000, sp.LonICU);
        Assert.ThrowsAny<Exception>(() => SPoint.Parse("garbage"));
    }

    // Job 17
    [Theory]
    [InlineData("", "-34.7418000,-142.9448000")]
    [InlineData("D4", "34.7418° S, 142.9448° W")]
    [InlineData("D", "34.741800° S, 142.944800° W")]
    [InlineData("DD2", "-34.74, -142.94")]
    [InlineData("DM1", "34° 44.5' S, 142° 56.7' W")]
    [InlineData("DMS", "34° 44' 30\" S, 142° 56' 41\" W")]
    [InlineData("DMS2", "34° 44' 30.48\" S, 142° 56' 41.28\" W")]
    public void Position_FormatStrings(string format, string expected)
    {
        // Every format must give the same text from string.Format on GeoPoint and on SPoint, and
        // from GeoPoint.ToString. 0.7418° is 44.508', so DM1 shows 44.5' and DMS2 shows 30.48".
        var gp = GeoPoint.FromGeodetic(-34.7418, -142.9448);
        // An empty format uses the bare placeholder, which writes signed degrees to seven
        // decimals.
        string composite = format.Length == 0 ? "{0}" : "{0:" + format + "}";
        Assert.Equal(expected, string.Format(Inv, composite, gp));
        Assert.Equal(expected, string.Format(Inv, composite, gp.ToSPoint()));
        if (format.Length > 0)
            Assert.Equal(expected, gp.ToString(format, Inv));
    }

    [Fact]
    public void Position_FormattersRoundBeforeSplitting()
    {
        // Rounding is applied to the total before it is split into parts, so 34.99999° at one
        // decimal minute becomes 35° 0.0' rather than 34° 60.0'.
        Assert.Equal("35° 0.0' N, 0° 0.0' E", new MinutePositionFormatter(1).Format(34.99999, 0, Inv));
        Assert.Equal("11° 0' 0\" N, 0° 0' 0\" E", new SecondPositionFormatter(0).Format(10.999999, 0, Inv));
        // The third argument turns on padding: degrees of latitude get two digits and degrees of
        // longitude get three.
        Assert.Equal("05.50° N, 007.25° E", new DegreePositionFormatter(2, null!, true).Format(5.5, 7.25, Inv));
        // CreateFancy swaps the apostrophe for the prime symbol after minutes.
        Assert.Equal("50° 30′ N, 1° 15′ W",
            new MinutePositionFormatter(0, PositionFormatInfo.CreateFancy()).Format(50.5, -1.25, Inv));
        Assert.Equal("50° 30.000' N, 1° 15.000' W", PositionFormat.MilliMinutes.Format(50.5, -1.25, Inv));
        Assert.Equal("50.5000000, -1.2500000", PositionFormat.SignedDegrees.Format(50.5, -1.25, Inv));
        Assert.Equal("50° 30' 0.00\" N, 1° 15' 0.00\" W",
            GeoPoint.FromGeodetic(50.5, -1.25).ToString(PositionFormat.CentiSeconds, Inv));
        // An unrecognised format string throws FormatException.
        Assert.Throws<FormatException>(() => GeoPoint.FromGeodetic(1, 1).ToString("d5", Inv));
    }

    [Fact]
    public void PositionBuilder_PadsAndAddsCardinals()
    {
        // Two decimals with padding on, so TwoDigits(7) writes 07 and ThreeDigits(5.5) writes
        // 005.50. A negative latitude adds S, and a longitude of zero adds E.
        var pb = new PositionBuilder(Inv, PositionFormatInfo.CreateDefault(), 2, true);
        pb.TwoDigits(7);
        pb.ThreeDigits(5.5);
        pb.LatCardinal(-0.1);
        pb.LonCardinal(0);
        Assert.Equal("07005.50SE", pb.ToString());
        // Without padding, twelve decimals are written in full and the integer part is not
        // widened.
        var wide = new PositionBuilder(Inv, PositionFormatInfo.CreateDefault(), 12, false);
        wide.ThreeDigits(1.0);
        Assert.Equal("1.000000000000", wide.ToString());
    }

    [Fact]
    public void TypeConverters_ConvertBothWays()
    {
        // The GeoPoint converter reads degree-and-minute text and writes signed degrees to seven
        // decimals. Blank text converts to null, and unreadable text throws ArgumentException.
        var gc = TypeDescriptor.GetConverter(typeof(GeoPoint));
        var gp = (GeoPoint)gc.ConvertFromInvariantString("50°30'N 1°15'W")!;
        Near(50.5, gp.LatGeodetic.Degrees, 1e-12);
        Near(-1.25, gp.Lon.Degrees, 1e-12);
        Assert.Equal("50.5000000,-1.2500000", gc.ConvertToInvariantString(GeoPoint.FromGeodetic(50.5, -1.25)));
        Assert.Null(gc.ConvertFromInvariantString("   "));
        Assert.Throws<ArgumentException>(() => gc.ConvertFromInvariantString("garbage"));

        var sc = TypeDescriptor.GetConverter(typeof(SPoint));
        Assert.True(sc.CanConvertFrom(typeof(string)));
        // The SPoint converter ignores the surrounding spaces.
        Assert.Equal(SPoint.FromDegs(50.5, -1.25), sc.ConvertFromInvariantString(" 50.5,-1.25 "));
        Assert.Equal("50.5000000,-1.2500000", sc.ConvertToInvariantString(SPoint.FromDegs(50.5, -1.25)));
        Assert.Throws<ArgumentException>(() => sc.ConvertFromInvariantString("garbage"));
    }

    // Job 18
    [Fact]
    public void GeoMath_LatitudeConversions()
    {
        // At geodetic 45°, geocentric latitude is about 44.81° and parametric about 44.90°. Each
        // pair of forms is checked in both directions.
        Near(44.8075768, GeoMath.LatitudeGeocentricDegFromLatitudeGeodeticDeg(45), 1e-6);
        Near(44.9037878, GeoMath.LatitudeParametricDegFromLatitudeGeodeticDeg(45), 1e-6);
        Near(44.8075768, GeoMath.LatitudeGeocentricDegFromLatitudeParametricDeg(44.9037878), 1e-6);
        Near(45, GeoMath.LatitudeGeodeticDegFromLatitudeGeocentricDeg(44.8075768), 1e-6);
        Near(45, GeoMath.LatitudeGeodeticDegFromLatitudeParametricDeg(44.9037878), 1e-6);
        Near(44.9037878, GeoMath.LatitudeParametricDegFromLatitudeGeocentricDeg(44.8075768), 1e-6);
        // isometric latitude atanh(sin φ) − e·atanh(e·sin φ) at 60°
        Near(75.1233992, GeoMath.LatitudeMeridionalDegFromLatitudeGeodeticDeg(60), 1e-6);
        // The inverse keeps the sign, so −75.12° meridional gives −60°.
        Near(-60, GeoMath.LatitudeGeodeticDegFromLatitudeMeridionalDeg(-75.1233992260), 1e-8);
        // FromMeridional and FromGeocentric accept those latitude forms directly and expose the
        // geodetic one.
        Near(60, GeoPoint.FromMeridional(75.1233992260, 0, AngleUnits.Degs).LatGeodetic.Degrees, 1e-8);
        Near(45, GeoPoint.FromGeocentric(44.8075768, 0, AngleUnits.Degs).LatGeodetic.Degrees, 1e-6);
        Near(44.9037878, GeoPoint.FromGeodetic(45, 0).LatParametric.Degrees, 1e-6);
    }

    [Theory]
    [InlineData(45, 4984944.378)]
    [InlineData(-45, -4984944.378)]
    [InlineData(90, 10001965.729)]
    public void MeridionalArc_MatchesWgs84(double lat, double metres)
    {
        // Arc length measured from the equator: 45° gives about 4,984,944 m and the pole about
        // 10,001,966 m, with southern latitudes negative. The inverse maps each length back to its
        // latitude.
        Near(metres, GeoPoint.FromGeodetic(lat, 10).MeridionalArcLength().ToMetres(), 0.01);
        Near(lat, GeoPoint.InverseMeridionalArcLength(AngleUnits.Degs, Distance.FromMetres(metres)), 1e-8);
    }

    [Fact]
    public void MeridionalArcLengthPerMeridionalPart_IsParallelRadius()
    {
        var gp = GeoPoint.FromGeodetic(60, 0);
        // At 60°, the arc per radian of meridional part is the radius of the parallel, about
        // 3,197,105 m. Per minute it is that times π/10800, one minute in radians.
        Near(3197104.587, gp.MeridionalArcLengthPerMeridionalPart(AngleUnits.Rads).ToMetres(), 0.01);
        Near(3197104.587 * Math.PI / 10800, gp.MeridionalArcLengthPerMeridionalPart(AngleUnits.Mins).ToMetres(), 1e-4);
    }

    [Fact]
    public void Cartesian_RoundTripsAndLatitudeForms()
    {
        // Converts to a parametric Cartesian vector and back, and latitude and longitude must
        // survive to within 1e-9 degree.
        var p = GeoPoint.FromGeodetic(-33.9, 151.2);
        var q = GeoPoint.FromCartesianParametric(new Vector3D(p.CartesianParametric()));
        Near(-33.9, q.LatGeodetic.Degrees, 1e-9);
        Near(151.2, q.Lon.Degrees, 1e-9);

        // Normalised, the same vector gives z as the sine of the parametric, geodetic or
        // geocentric latitude, depending on the type requested.
        var c = GeoPoint.FromGeodetic(45, 0).CartesianParametric();
        double beta = 44.9037878 * Math.PI / 180, psi = 44.8075768 * Math.PI / 180, r45 = Math.PI / 4;
        Near(Math.Sin(beta), c.XYZ(LatitudeType.Parametric, CPC.NormalisationType.Normalised).Z, 1e-7);
        Near(Math.Sin(r45), c.XYZ(LatitudeType.Geodetic, CPC.NormalisationType.Normalised).Z, 1e-9);
        Near(Math.Sin(psi), c.XYZ(LatitudeType.Geocentric, CPC.NormalisationType.Normalised).Z, 1e-7);

        // Direction cosines cos45·cos0.5, cos45·sin0.5 and sin45, read as geodetic, give back 45°
        // of latitude and 0.5 rad of longitude.
        var g = GeoPoint.FromCartesianParametric(new Vector3D(CPC.FromGeodetic(Math.Cos(r45) * Math.Cos(0.5), Math.Cos(r45) * Math.Sin(0.5), Math.Sin(r45))));
        Near(45, g.LatGeodetic.Degrees, 1e-9);
        Near(0.5 * 180 / Math.PI, g.Lon.Degrees, 1e-9);
        Near(45, GeoPoint.FromCartesianParametric(new Vector3D(CPC.FromGeocentric(Math.Cos(psi), 0, Math.Sin(psi)))).LatGeodetic.Degrees, 1e-6);
        // A zero vector has no direction and is invalid.
        Assert.False(CPC.FromParametric(0, 0, 0).IsValid);
    }

    [Fact]
    public void Cartesian_InvalidPointStaysInvalid()
    {
        // An invalid point gives an invalid vector, and that vector gives an invalid point again.
        var c = GeoPoint.Invalid.CartesianParametric();
        Assert.False(c.IsValid);
        Assert.False(GeoPoint.FromCartesianParametric(new Vector3D(c)).IsValid);
    }

    [Fact]
    public void ComfAndSPoint_ConvertWrapAndCompare()
    {
        // COMF longitudes are integers in units of 1e-7 degree, wrapped into ±180. 190° becomes
        // −170°, −190° becomes 170°, and π radians gives +180°.
        Assert.Equal(-1700000000, COMF.LonFromExtern(190, AngleUnits.Degs));
        Assert.Equal(1700000000, COMF.LonFromExtern(-190, AngleUnits.Degs));
        Assert.Equal(1800000000, COMF.LonFromExtern(Math.PI, AngleUnits.Rads));
        // Latitude is clamped rather than wrapped, so 95° is stored as 90°. Longitudes of +180 and
        // −180 compare equal.
        Assert.Equal(900000000, SPoint.FromDegs(95, 0).GeodeticLatICU);
        Assert.Equal(new SPoint(0, 1800000000), new SPoint(0, -1800000000));
        Assert.Equal(SPoint.FromDegs(21.040186, 70.224387), new SPoint(GeoPoint.FromGeodetic(21.040186, 70.224387)));
        // An SPoint converts implicitly to a GeoPoint.
        GeoPoint gp = SPoint.FromDegs(-33.5, 151.25);
        Assert.Equal(GeoPoint.FromGeodetic(-33.5, 151.25), gp);
        // 0.02° of longitude at the equator is 1.2 NM across the antimeridian
        var a = SPoint.FromDegs(0, 179.99);
        var b = SPoint.FromDegs(0, -179.99);
        // The two points are 1.2 NM apart: within 2 NM they are not distinct, but against 1 NM
        // they are, and GeoPoint agrees.
        Assert.False(a.Distinct(b, Distance.FromNauticalMiles(2)));
        Assert.True(a.Distinct(b, Distance.FromNauticalMiles(1)));
        Assert.False(GeoPoint.FromGeodetic(0, 179.99).Distinct(GeoPoint.FromGeodetic(0, -179.99), Distance.FromNauticalMiles(2)));
        // FromGeodetic wraps 270° to −90°, but a longitude of −181° or a latitude above 90° gives
        // an invalid point.
        Assert.Equal(-90.0, GeoPoint.FromGeodetic(0, 270).Lon.Degrees);
        Assert.False(GeoPoint.FromGeodetic(0, -181).IsValid);
        Assert.False(GeoPoint.FromGeodetic(90.5, 0).IsValid);
    }

    [Fact]
    public void NaNAndInvalidPoints_KeepTheInvalidMark()
    {
        Assert.False(new SPoint(GeoPoint.Invalid).ToGeoPoint().IsValid);
        // NaN becomes int.MinValue in the integer form, and that value turns back into an invalid
        // GeoPoint.
        Assert.Equal(int.MinValue, COMF.LonFromExtern(double.NaN, AngleUnits.Degs));
        Assert.Equal(int.MinValue, SPoint.FromDegs(double.NaN, 0).GeodeticLatICU);
        Assert.False(SPoint.FromDegs(double.NaN, 0).ToGeoPoint().IsValid);
        Assert.False(SPoint.FromDegs(0, double.NaN).ToGeoPoint().IsValid);
    }

    // Job 19
    [Fact]
    public void CylRect_FromPointsAcross180()
    {
        // Corners at 170° and −170° give a 20° box across 180°, not 340° the other way. West stays
        // 170 and east stays −170.
        var r = new CylRect(SPoint.FromDegs(10, 170), SPoint.FromDegs(20, -170));
        Assert.Equal(170.0, r.WestDegrees);
        Assert.Equal(-170.0, r.EastDegrees);
        Near(20.0, r.LonRange.Degrees, 1e-6);
        Near(10.0, r.GeodeticLatRange.Degrees, 1e-6);
        // Containment follows the wrap: 180° and the east edge itself are inside, and 0° is
        // outside. The centre lies on the antimeridian, so only its absolute value is checked.
        Assert.True(r.Contains(SPoint.FromDegs(15, 180)));
        Assert.True(r.Contains(SPoint.FromDegs(20, -170)));
        Assert.False(r.Contains(SPoint.FromDegs(15, 0)));
        Assert.Equal(15.0, r.Centre.GeodeticLatDegs);
        Assert.Equal(180.0, Math.Abs(r.Centre.LonDegs));
        // A rect built from one corner, unioned with a rect from the other corner, gives the same
        // box.
        Assert.Equal(r, CylRect.FromPoints(new[] { SPoint.FromDegs(10, 170), SPoint.FromDegs(20, -170) }.Take(1))
            .Union(new CylRect(SPoint.FromDegs(20, -170))));
        // No points, or a single invalid point, give an empty rect.
        Assert.True(CylRect.FromPoints([]).IsEmpty);
        Assert.True(new CylRect(GeoPoint.Invalid).IsEmpty);
        // Rects equal by Equals share a hash: east at +180 and -180, and differently stored empties.
        Assert.Single(new HashSet<CylRect> { new(10, 0, 180, 170, AngleUnits.Degs), new(10, 0, -180, 170, AngleUnits.Degs) });
        Assert.Single(new HashSet<CylRect> { CylRect.Empty, new(10, 0, 4.9999999, 5, AngleUnits.Degs) });
        // Arguments are north, south, east, west. A box from 160° to −160° covers r, while one
        // running the long way from −175° to 175° does not.
        Assert.True(new CylRect(30, 0, -160, 160, AngleUnits.Degs).Contains(in r));
        Assert.False(new CylRect(30, 0, 175, -175, AngleUnits.Degs).Contains(in r));
    }

    [Fact]
    public void CylRect_FromRadius()
    {
        var r = new CylRect(SPoint.FromDegs(0, 0), Distance.FromNauticalMiles(60)); // 1° of latitude + 1%
        Near(1.01, r.NorthGeodeticDegrees, 1e-7);
        Near(-1.01, r.SouthGeodeticDegrees, 1e-7);
        // East lands just over 1° at the equator.
        Assert.InRange(r.EastDegrees, 1.0, 1.001);
        // Near the pole, the north edge is clamped to 90°, and a point at longitude 123° still
        // falls inside.
        var pole = new CylRect(SPoint.FromDegs(89.5, 0), Distance.FromNauticalMiles(60));
        Assert.Equal(90.0, pole.NorthGeodeticDegrees);
        Assert.True(pole.Contains(SPoint.FromDegs(89.9, 123)));
        // A box around 179.5° wraps past 180°: −179.6° is inside it, but −178° lies beyond.
        var dateline = new CylRect(SPoint.FromDegs(0, 179.5), Distance.FromNauticalMiles(60));
        Assert.True(dateline.Contains(SPoint.FromDegs(0, -179.6)));
        Assert.False(dateline.Contains(SPoint.FromDegs(0, -178)));
        // A radius of 2e7 m gives the whole-world rect.
        Assert.Equal(CylRect.WholeWorld, new CylRect(SPoint.FromDegs(0, 0), Distance.FromMetres(2e7)));
    }

    [Fact]
    public void CylRect_IntersectionAcross180()
    {
        // This box crosses 180° from 170° to −170°.
        var crossing = new CylRect(10, 0, -170, 170, AngleUnits.Degs);
        var east = new CylRect(5, -5, 175, 160, AngleUnits.Degs);
        Assert.True(crossing.Intersects(in east));
        // Intersection returns how many rects it writes to its out parameters. Here there is one:
        // the overlap from 170° to 175°.
        Assert.Equal(1, crossing.Intersection(out var r1, out _, in east));
        Assert.Equal(new CylRect(5, 0, 175, 170, AngleUnits.Degs), r1);

        var wide = new CylRect(5, -5, 175, -175, AngleUnits.Degs); // 350°, not crossing
        // The wide rect overlaps both ends of the crossing one, so the overlap splits into two
        // pieces, 170°–175° and −175°–−170°.
        var parts = crossing.Intersection(wide).ToList();
        Assert.Equal(2, parts.Count);
        Assert.Contains(new CylRect(5, 0, 175, 170, AngleUnits.Degs), parts);
        Assert.Contains(new CylRect(5, 0, -170, -175, AngleUnits.Degs), parts);

        var apart = new CylRect(5, -5, 10, 0, AngleUnits.Degs);
        Assert.False(crossing.Intersects(in apart));
        Assert.Empty(crossing.Intersection(apart));
        // Rects that share longitudes but whose latitudes (−5 to 5 and 11 to 20) do not overlap do
        // not intersect.
        Assert.False(apart.Intersects(new CylRect(20, 11, 10, 0, AngleUnits.Degs)));
    }

    [Fact]
    public void CylRect_UnionBridgesSmallerGapAndInflateWraps()
    {
        // Union takes the shorter way round, so 170° to −170° spans 20° across 180°.
        var u = new CylRect(SPoint.FromDegs(0, 170)).Union(new CylRect(SPoint.FromDegs(1, -170)));
        Assert.Equal(170.0, u.WestDegrees);
        Assert.Equal(-170.0, u.EastDegrees);
        Assert.Equal(1.0, u.NorthGeodeticDegrees);

        // COMF.Value is one degree in these integer units, so the rect grows by 1° on every side.
        var i = new CylRect(10, 0, 10, 0, AngleUnits.Degs).Inflate_ICU(COMF.Value, COMF.Value);
        Assert.Equal(new CylRect(11, -1, 11, -1, AngleUnits.Degs), i);
        // Inflation stops at the pole. A longitude pushed past 180 wraps, so 179.5 + 1 gives
        // −179.5.
        var polar = new CylRect(89.5, 80, 10, 0, AngleUnits.Degs).Inflate_ICU(COMF.Value, 0);
        Assert.Equal(90.0, polar.NorthGeodeticDegrees);
        var wrapped = new CylRect(0, 0, 179.5, 170, AngleUnits.Degs).Inflate_ICU(0, COMF.Value);
        Assert.Equal(-179.5, wrapped.EastDegrees);
        Assert.Equal(169.0, wrapped.WestDegrees);
    }

    [Fact]
    public void CylRect_EncompassingRadiusScalesLongitudeByCosSquared()
    {
        // 1° x 1° from 60°N: sqrt(1 + cos²60°) x 60 NM x 1.02, spans inclusive of both edges
        var r = new CylRect(61, 60, 1, 0, AngleUnits.Degs);
        Near(61.2 * Math.Sqrt(1.25) * (1 + 1e-7), r.EncompassingRadius().Value(Distance.Units.NauticalMiles), 1e-6);
        // A rect from a single point has zero radius.
        Assert.Equal(Distance.Zero, new CylRect(SPoint.FromDegs(1, 1)).EncompassingRadius());
    }

    [Fact]
    public void CylRect_RangesReadInDoublePrecision()
    {
        // FromICU takes integer units, and the range comes out one unit above the difference.
        // 891234567 units read as 89.1234568°, which shows the inclusive span kept in double
        // precision.
        Near(89.1234568, CylRect.FromICU(891234567, 0, 0, 0).GeodeticLatRange.Degrees, 1e-9);
        Near(89.1234568, CylRect.FromICU(0, 0, 891234567, 0).LonRange.Degrees, 1e-9);
    }

    // Job 20
    [Fact]
    public void Vectors_LengthAndNormalising()
    {
        // A vector of 3, 4, 12 has length 13.
        var v3 = new Vector3D(3, 4, 12);
        Assert.Equal(13.0, v3.Length);
        Assert.Equal(new Vector3D(3 / 13.0, 4 / 13.0, 12 / 13.0), v3.Normalised());
        // A very short vector comes back from Normalised unchanged, not scaled to length 1.
        Assert.Equal(new Vector3D(1e-8, 0, 0), new Vector3D(1e-8, 0, 0).Normalised());
        var v2 = new Vector2D(3, 4);
        Assert.Equal(new Vector2D(0.6, 0.8), v2.Normalised());
        // ToString writes each component with one decimal.
        Assert.Equal("3.0,4.0", v2.ToString());
        // Invalid is not equal to itself, so Equals cannot detect it.
        Assert.NotEqual(Vector2D.Invalid, Vector2D.Invalid);
        Assert.Equal(new[] { 3.0, 4.0, 12.0 }, v3.Components);
    }

    [Fact]
    public void MathX_NormalisesRoundsAndLimits()
    {
        // Modulo2Pi maps into [−π, π): 3π/2 becomes −π/2, and π itself becomes −π.
        Near(-Math.PI / 2, MathX.Modulo2Pi(3 * Math.PI / 2), 1e-12);
        Assert.Equal(-Math.PI, MathX.Modulo2Pi(Math.PI));
        Assert.Equal(270.0, MathX.NormaliseZeroTo360(-90));
        Assert.Equal(0.0, MathX.NormaliseZeroTo360(720));
        Assert.Equal(0.75, MathX.NormaliseZeroTo1(-0.25));
        // A tiny negative input gives 0 rather than a value just below 1.
        Assert.Equal(0.0, MathX.NormaliseZeroTo1(-1e-17));
        // −7 normalised into 0 to 5 is 3.
        Assert.Equal(3.0, MathX.NormaliseZeroToN(-7, 5));
        // Halves round away from zero: 2.5 gives 3 and −2.5 gives −3.
        Assert.Equal(3, MathX.RoundToNearest(2.5));
        Assert.Equal(-3, MathX.RoundToNearest(-2.5));
        // Limit clamps the value into [min, max].
        Assert.Equal(3, 5.Limit(0, 3));
        Assert.Equal(-1.0, (-7.0).Limit(-1.0, 1.0));
        Assert.Equal(1.0, MathX.MinMany(3, 1, 2));
        Assert.Equal(3.0, MathX.MaxMany(3, 1, 2));
        // MinMany of nothing returns NaN rather than throwing.
        Assert.True(double.IsNaN(MathX.MinMany(Array.Empty<double>())));
        Assert.Equal(180.0, MathX.Deg(Math.PI));
        Assert.Equal(Math.PI, MathX.Rad(180.0));
        Assert.Equal(9.0, 3.0.Sqr());
        Assert.Equal(Angle.FromDegrees(45), 45.0.ToAngle());
    }

    [Fact]
    public void Pixels_PointsSizesAndRects()
    {
        Assert.Equal(new PixelPoint(4, 6), new PixelPoint(1, 2) + new PixelPoint(3, 4));
        Assert.Equal(new PixelPoint(3, 2), new PixelPoint(5, 5) - new PixelPoint(2, 3));
        // Converting from a float point rounds each coordinate: 1.4 gives 1 and 2.6 gives 3.
        Assert.Equal(new PixelPoint(1, 3), new PixelPoint(new PixelPointF(1.4f, 2.6f)));
        Assert.Equal(new PixelPoint(12, 9), new PixelPoint(10, 10).Offset(new PixelSize(2, -1)));
        Assert.Equal(5.0, new PixelPointF(0, 0).DistanceTo(new PixelPointF(3, 4)));
        // Distinct compares each axis on its own. (3, 3) differs by exactly the tolerance of 3 on
        // each axis, so it is not distinct, while 3.5 on one axis is.
        Assert.False(new PixelPointF(0, 0).Distinct(new PixelPointF(3, 3), 3));
        Assert.True(new PixelPointF(0, 0).Distinct(new PixelPointF(3.5f, 0), 3));
        Assert.Equal(new PixelPointF(-1, 1.5f), new PixelPointF(1, 1) - new PixelPointF(2, -0.5f));
        Assert.Equal("(1.5,2)", new PixelPointF(1.5f, 2).ToString());

        // A size from two points is their absolute difference: |30 − 10| by |20 − 5| gives 20*15.
        var size = new PixelSize(new PixelPoint(30, 20), new PixelPoint(10, 5));
        Assert.Equal("20*15", size.ToString());
        Assert.Equal(new PixelSize(40, 30), size * 2);
        // A size converts implicitly to a rect with that width and height.
        PixelRect fromSize = new PixelSize(640, 480);
        Assert.Equal((640, 480), (fromSize.Width, fromSize.Height));
        // PixelSizeF prints two decimals, so 13.5 − 1 gives 12.50.
        Assert.Equal("12.50*3.00", new PixelSizeF(new PixelPointF(13.5f, 4), new PixelPointF(1, 1)).ToString());
    }

    [Fact]
    public void PixelRects_IntersectContainAndInflate()
    {
        // Rects are given as left, top, right, bottom.
        var a = new PixelRect(0, 0, 10, 10);
        var b = new PixelRect(5, 5, 20, 20);
        // The intersection is the same whichever rect comes first.
        var ab = PixelRect.CreateFromIntersection(a, b);
        Assert.Equal((5, 5, 10, 10), (ab._left, ab._top, ab._right, ab._bottom));
        var ba = PixelRect.CreateFromIntersection(b, a);
        Assert.Equal((5, 5, 10, 10), (ba._left, ba._top, ba._right, ba._bottom));
        // Rects that only share an edge intersect with zero area.
        var touching = PixelRect.CreateFromIntersection(a, new PixelRect(0, 10, 10, 20));
        Assert.Equal(0, touching.Width * touching.Height);
        Assert.True(a.PtInRect(new PixelPoint(0, 0)));
        // The right edge x = 10 lies outside, and a zero-width rect contains no point at all.
        Assert.False(a.PtInRect(new PixelPoint(10, 5)));
        Assert.False(new PixelRect(0, 0, 0, 10).PtInRect(new PixelPoint(0, 0)));
        // The second rect holds margins for left, top, right and bottom, applied outward: 10 − 2,
        // 10 − 3, 20 + 4, 20 + 5.
        var inflated = PixelRect.CreateInflatedRect(new PixelRect(10, 10, 20, 20), new PixelRect(2, 3, 4, 5));
        Assert.Equal((8, 7, 24, 25), (inflated._left, inflated._top, inflated._right, inflated._bottom));
        // Corners[1] is the top-right corner, (right, top).
        Assert.Equal(new PixelPoint(10, 0), a.Corners[1]);

        // The float form works the same way: a 0 to 10 rect with margins of 1.5 on the left and
        // 2.5 at the bottom.
        var f = PixelRectF.CreateInflatedRect(new PixelRectF(a), new PixelRectF(1.5f, 0, 0, 2.5f));
        Assert.Equal(new PixelPointF(-1.5f, 0), f.TopLeft);
        Assert.Equal(new PixelPointF(10, 12.5f), f.BottomRight);
    }
}
