/*
 * Exercises the NMEA 0183 layer: finding and checksumming raw sentences, parsing them into typed
 * messages through NmeaParser, and extending the parser with custom SentenceParser types. Text, as
 * chars or bytes, is located, its checksum verified, and it is handed to the first sentence parser
 * whose identifier pattern matches. Parsers added with AddParser are tried before the standard
 * ones, and a known sentence whose fields cannot be read comes back as UnknownMessage.
 * NmeaParser.Shared is only read; tests that add parsers build their own with CreateDefault.
 */
using System.Text;
using Zalvedor.Core.Geo;
using Zalvedor.Nautical.Nmea;

namespace Zalvedor.Tests;

public class NmeaTests
{
    /// <summary>
    /// Reference sentences with valid checksums; no standard parser exists for XTE, so Xte also
    /// serves as the unknown-sentence case.
    /// </summary>
    const string Gga = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
    const string Gll = "$GPGLL,4916.45,N,12311.12,W,225444,A,*1D";
    const string Rmc = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";
    const string Xte = "$GPXTE,A,A,0.67,L,N*6F";

    /// <summary>
    /// Fails the test unless parsing succeeds, so callers can assert on the message type directly;
    /// the parser defaults to the shared standard one.
    /// </summary>
    static NmeaMessage Parse(string sentence, NmeaParser? parser = null)
    {
        Assert.True((parser ?? NmeaParser.Shared).TryParse(sentence.AsSpan(), out var message));
        return message!;
    }

    /// <summary>
    /// Unwraps a nullable angle to degrees; a null angle throws and fails the test.
    /// </summary>
    static double Deg(Angle? a) => a!.Value.Degrees;

    [Fact]
    public void Sentence_TryReadSkipsLeadingTextAndRoundTrips()
    {
        var input = "junk" + Xte + "\r\n";
        // TryRead skips leading junk; consumed counts the junk plus the sentence through its
        // checksum, 4 + Xte length, so the trailing CR LF is not included.
        Assert.True(NmeaSentence.TryRead(input, out var sentence, out var consumed));
        Assert.Equal(4 + Xte.Length, consumed);
        Assert.Equal('$', sentence.Introducer);
        // Content excludes both the introducer and the star with its checksum.
        Assert.Equal("GPXTE,A,A,0.67,L,N", sentence.Content.ToString());
        Assert.Equal(0x6F, sentence.Checksum);
        Assert.True(sentence.IsChecksumValid);
        Assert.Equal(Xte, sentence.ToString());

        var buffer = new char[Xte.Length];
        // CopyTo writes the whole sentence text, and a buffer one char short must throw
        // ArgumentException.
        sentence.CopyTo(buffer);
        Assert.Equal(Xte, new string(buffer));
        var threw = false;
        try { sentence.CopyTo(new char[Xte.Length - 1]); }
        catch (ArgumentException) { threw = true; }
        Assert.True(threw);
    }

    [Fact]
    public void Sentence_TryReadJumpsOverTagBlock()
    {
        // A backslash-delimited tag block before the sentence is passed over, and its own star
        // field must not be taken for the sentence checksum.
        Assert.True(NmeaSentence.TryRead(@"\s:$x,c:1241544035*00\" + Xte, out var sentence, out _));
        Assert.Equal("GPXTE,A,A,0.67,L,N", sentence.Content.ToString());
    }

    [Theory]
    [InlineData("GPXTE,A,A,0.67,L,N", '$', "$GPXTE,A,A,0.67,L,N*6F")]
    [InlineData("AB", '!', "!AB*03")] // 0x41 ^ 0x42, two hex digits
    public void Sentence_CreateAddsChecksum(string content, char introducer, string expected)
    {
        // Create computes the checksum itself, and the introducer, '$' or '!', is kept as given;
        // the result must pass IsValid.
        var sentence = NmeaSentence.Create(content, introducer);
        Assert.Equal(expected, sentence.ToString());
        Assert.True(NmeaParser.IsValid(sentence.ToString()));
    }

    [Theory]
    [InlineData("6F", 0x6F)]
    [InlineData("6f", 0x6F)]
    [InlineData("0A", 0x0A)]
    public void Checksum_ReadsHexDigits(string hex, int value)
    {
        // Hex digits are read case-insensitively, and a leading zero still counts: 0A is 10.
        Assert.Equal(value, NmeaChecksum.GetChecksum(hex));
    }

    [Fact]
    public void Checksum_IsXorOfContent()
    {
        // The checksum covers only the content between introducer and star, read from chars or
        // ASCII bytes alike.
        Assert.Equal(0x6F, NmeaChecksum.Compute("GPXTE,A,A,0.67,L,N".AsSpan()));
        Assert.Equal(0x6F, NmeaChecksum.Compute(Encoding.ASCII.GetBytes("GPXTE,A,A,0.67,L,N")));
        Assert.True(NmeaChecksum.Verify("GPXTE,A,A,0.67,L,N".AsSpan(), "6F".AsSpan()));
        Assert.False(NmeaChecksum.Verify("GPXTE,A,A,0.67,L,N".AsSpan(), "6E".AsSpan()));
    }

    [Theory]
    [InlineData(Xte, true)]
    [InlineData("$GPXTE,A,A,0.67,L,N*6E", false)]
    [InlineData("$GPXTE,A,A,0.67,L,N", false)]
    [InlineData("$GPXTE,A,A,0.67,L,N*6", false)]
    [InlineData("GPXTE,A,A,0.67,L,N*6F", false)]
    public void IsValid_RefusesBadOrMissingChecksum(string sentence, bool valid)
    {
        // IsValid refuses a wrong checksum, a missing one, a single hex digit and a missing
        // introducer.
        Assert.Equal(valid, NmeaParser.IsValid(sentence));
    }

    [Fact]
    public void TryParse_BadChecksumIsRefused()
    {
        // The same GGA sentence with a different checksum must fail and leave the message null.
        Assert.False(NmeaParser.Shared.TryParse("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48".AsSpan(), out var message));
        Assert.Null(message);
    }

    [Theory]
    [InlineData(Gga, "GPGGA")]
    [InlineData("noise!AIVDM,1,1,,A,x,0*00", "AIVDM")]
    [InlineData("$,x", "")]
    [InlineData("no sentence", "")]
    public void GetMessageType_ReadsIdentifier(string text, string expected)
    {
        // The identifier is read from the first introducer, '$' or '!', up to the first comma; an
        // empty identifier or no introducer at all gives an empty result.
        Assert.Equal(expected, NmeaParser.GetMessageType(text).ToString());
    }

    [Theory]
    [InlineData(Gga, 0)]
    [InlineData("$GPGGA,123519.25,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*6E", 250)]
    public void Gga_GivesPositionTimeAndFix(string sentence, int ms)
    {
        var gga = Assert.IsType<GgaMessage>(Parse(sentence));
        Assert.Equal("GPGGA", gga.Identifier);
        // ddmm.mmm: 48 degrees plus 7.038 minutes is about 48.1173.
        Assert.Equal(48 + 7.038 / 60, gga.Latitude, 9);
        Assert.Equal(11 + 31.0 / 60, gga.Longitude, 9);
        // Fractional seconds in the time field, .25, become 250 ms.
        Assert.Equal(new TimeOnly(12, 35, 19, ms), gga.Time);
        Assert.Equal(8, gga.NumberOfSatellitesUsed);
        Assert.Equal(0.9, gga.HDOP);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(200)] // longer than the stack buffer
    public void Gll_FromBytes(int padding)
    {
        // Leading spaces are skipped as noise before the sentence.
        var bytes = Encoding.ASCII.GetBytes(new string(' ', padding) + Gll);
        Assert.True(NmeaParser.Shared.TryParse(bytes, out var message));
        var gll = Assert.IsType<GllMessage>(message);
        IPositionMessage position = gll;
        Assert.Equal(49 + 16.45 / 60, position.Latitude, 9);
        // A W hemisphere makes longitude negative: -(123 + 11.12/60), about -123.1853.
        Assert.Equal(-(123 + 11.12 / 60), position.Longitude, 9);
        // Status A is read as a valid position.
        Assert.Equal(PositionQuality.Valid, position.Quality);
        Assert.Equal(new TimeOnly(22, 54, 44), gll.Time);
    }

    [Theory]
    [InlineData(Rmc, -3.1)]
    [InlineData("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,E*78", 3.1)]
    public void Rmc_GivesDateSpeedCourseAndSignedVariation(string sentence, double variation)
    {
        var rmc = Assert.IsType<RmcMessage>(Parse(sentence));
        Assert.Equal(48 + 7.038 / 60, rmc.Latitude, 9);
        Assert.Equal(11 + 31.0 / 60, rmc.Longitude, 9);
        Assert.Equal(PositionQuality.Valid, rmc.Quality);
        // century not asserted: the parser reads yy as 20yy
        Assert.Equal((23, 3), (rmc.DateTime.Day, rmc.DateTime.Month));
        Assert.Equal(new TimeSpan(12, 35, 19), rmc.DateTime.TimeOfDay);
        // The offset is zero because NMEA times are UTC.
        Assert.Equal(TimeSpan.Zero, rmc.DateTime.Offset);
        Assert.Equal(22.4, rmc.SpeedOverGround.Value(Speed.Units.Knots), 9);
        Assert.Equal(84.4, Deg(rmc.CourseAngleFromTrueNorth), 9);
        // Variation 003.1 W becomes -3.1 and E becomes +3.1.
        Assert.Equal(variation, Deg(rmc.MagneticVariation), 9);
    }

    [Theory]
    [InlineData("$HCHDG,100.0,2.0,E,5.0,W*56", 102, 97)]
    [InlineData("$HCHDG,100.0,2.0,W,5.0,E*56", 98, 103)]
    public void Hdg_SignsDeviationAndVariation(string sentence, double magnetic, double trueNorth)
    {
        var hdg = Assert.IsType<HdgMessage>(Parse(sentence));
        Assert.Equal(100, Deg(hdg.SensorHeading), 9);
        // East counts positive: magnetic is sensor plus deviation, 100 + 2 = 102, and true adds
        // variation, 102 - 5 = 97; the second row flips both, 98 and 103.
        Assert.Equal(magnetic, Deg(hdg.HeadingAngleFromMagneticNorth), 9);
        Assert.Equal(trueNorth, Deg(hdg.HeadingAngleFromTrueNorth), 9);
    }

    [Fact]
    public void Hdg_MissingDeviationLeavesDerivedHeadingsNull()
    {
        // With deviation and variation empty, neither derived heading is computed, though the
        // sensor heading is still read.
        var hdg = Assert.IsType<HdgMessage>(Parse("$HCHDG,100.0,,,,*43"));
        Assert.Equal(100, Deg(hdg.SensorHeading), 9);
        Assert.Null(hdg.HeadingAngleFromMagneticNorth);
        Assert.Null(hdg.HeadingAngleFromTrueNorth);
    }

    [Fact]
    public void HdmHdtOsd_GiveHeadings()
    {
        // HDM, HDT and OSD each fill only the heading reference they carry; the other stays null.
        IHeadingMessage hdm = Assert.IsType<HdmMessage>(Parse("$HCHDM,238.5,M*25"));
        Assert.Equal(238.5, Deg(hdm.HeadingAngleFromMagneticNorth), 9);
        Assert.Null(hdm.HeadingAngleFromTrueNorth);

        IHeadingMessage hdt = Assert.IsType<HdtMessage>(Parse("$HEHDT,274.07,T*19"));
        Assert.Equal(274.07, Deg(hdt.HeadingAngleFromTrueNorth), 9);
        Assert.Null(hdt.HeadingAngleFromMagneticNorth);

        var osd = Assert.IsType<OsdMessage>(Parse("$INOSD,025.5,A,030.0,P,12.5,P,,,N*65"));
        Assert.Equal(25.5, Deg(osd.HeadingAngleFromTrueNorth), 9);
        Assert.Equal(30.0, Deg(osd.CourseAngleFromTrueNorth), 9);
        Assert.Equal(12.5, osd.SpeedOverGround.Value(Speed.Units.Knots), 9);
    }

    [Fact]
    public void ZdaVhwVtg_GiveTimeWaterSpeedAndTrack()
    {
        // Fields are time, day, month, year, then zone hours and minutes; both zone fields are
        // zero here, so the offset is zero.
        var zda = Assert.IsType<ZdaMessage>(Parse("$GPZDA,201530.00,04,07,2002,00,00*60"));
        Assert.Equal(new DateTimeOffset(2002, 7, 4, 20, 15, 30, TimeSpan.Zero), zda.DateTime);

        var vhw = Assert.IsType<VhwMessage>(Parse("$IIVHW,245.1,T,245.1,M,000.01,N,000.01,K*55"));
        Assert.Equal(245.1, Deg(vhw.HeadingAngleFromTrueNorth), 9);
        Assert.Equal(245.1, Deg(vhw.HeadingAngleFromMagneticNorth), 9);
        // Speed through water comes from the knots field.
        Assert.Equal(0.01, vhw.SpeedThroughWater!.Value.Value(Speed.Units.Knots), 9);

        var vtg = Assert.IsType<VtgMessage>(Parse("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48"));
        Assert.Equal(54.7, Deg(vtg.CourseAngleFromTrueNorth), 9);
        Assert.Equal(34.4, Deg(vtg.CourseAngleFromMagneticNorth), 9);
        // Speed over ground is taken from the N field, 5.5 knots, not from the 10.2 km/h field.
        Assert.Equal(5.5, vtg.SpeedOverGround.Value(Speed.Units.Knots), 9);
    }

    [Fact]
    public void UnknownSentence_GivesUnknownMessage()
    {
        // The identifier is kept, and Message holds the content without introducer or checksum.
        var unknown = Assert.IsType<UnknownMessage>(Parse(Xte));
        Assert.Equal("GPXTE", unknown.Identifier);
        Assert.Equal("GPXTE,A,A,0.67,L,N", unknown.Message);
    }

    [Theory]
    [InlineData("$GPGGA,123519,,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*59", "GPGGA")]
    [InlineData("$GPGLL,4916.45,N*3B", "GPGLL")]
    [InlineData("$GPRMC,123519,,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*2B", "GPRMC")]
    [InlineData("$INOSD,025.5,V,030.0,P,12.5,P,,,N*72", "INOSD")]
    [InlineData("$GPZDA,201530.00,31,02,2002,00,00*63", "GPZDA")]
    [InlineData("$GPVTG,054.7,T,034.4,M,,N,,K*4B", "GPVTG")]
    public void UnreadableKnownSentence_FallsThroughToUnknown(string sentence, string identifier)
    {
        // Each row is a known identifier with a required field empty, too few fields, a V status,
        // or a day that does not exist in its month; the message comes back as UnknownMessage
        // instead of failing the parse.
        Assert.Equal(identifier, Assert.IsType<UnknownMessage>(Parse(sentence)).Identifier);
    }

    [Theory]
    [InlineData(false, typeof(GgaOverride))]
    [InlineData(true, typeof(GgaMessage))]
    public void AddParser_GoesAheadOfStandardParsers(bool refuse, Type expected)
    {
        // The added GGA parser is tried first; when it returns null the sentence passes on to the
        // standard GGA parser. The next line shows Shared is unaffected by AddParser on a
        // CreateDefault instance.
        var parser = NmeaParser.CreateDefault().AddParser(new GgaOverrideParser(refuse));
        Assert.IsType(expected, Parse(Gga, parser));
        Assert.IsType<GgaMessage>(Parse(Gga));
    }

    [Fact]
    public void AddParser_ReadsCustomSentence()
    {
        // fields[0] is the identifier; fields[3] is 0.67 because fields[1] and fields[2] are the
        // two A status fields.
        var parser = NmeaParser.CreateDefault().AddParser(new XteParser());
        Assert.Equal(0.67, Assert.IsType<XteMessage>(Parse(Xte, parser)).CrossTrackError);
        // Without the added parser the same sentence stays unknown.
        Assert.IsType<UnknownMessage>(Parse(Xte));
    }

    [Theory]
    [InlineData("GPGGA", "GP", "Global Positioning System receiver")]
    [InlineData("HEHDT", "HE", "Heading - North Seeking Gyro")]
    [InlineData("PGRMZ", "P", "Proprietary")]
    [InlineData("U3XDR", "U3", "User Configured")]
    [InlineData("XXABC", "XX", "Unknown (XX)")]
    public void Talker_IdAndDescription(string identifier, string id, string description)
    {
        // The talker is the first two characters, except P, which stands alone; an unrecognised id
        // is described as Unknown with the id in parentheses.
        Assert.Equal(id, Talker.TalkerId(identifier).ToString());
        Assert.Equal(description, Talker.Describe(Talker.TalkerId(identifier)));
    }

    [Fact]
    public void Talker_FromParsedMessage()
    {
        // TalkerId and TalkerDescription also work as extensions on a parsed message.
        var message = Parse("$HEHDT,274.07,T*19");
        Assert.Equal("HE", message.TalkerId().ToString());
        Assert.Equal("Heading - North Seeking Gyro", message.TalkerDescription());
    }

    sealed class GgaOverride(string identifier) : NmeaMessage(identifier);

    /// <summary>
    /// The pattern GGA is enough for this parser to claim the GPGGA sentence.
    /// </summary>
    sealed class GgaOverrideParser(bool refuse) : SentenceParser<GgaOverride>
    {
        protected override string IdentifierPattern => "GGA";
        /// <summary>
        /// Returning null declines the sentence so later parsers get it.
        /// </summary>
        public override GgaOverride? Parse(ref SentenceReader fields) => refuse ? null : new GgaOverride(fields[0].ToString());
    }

    sealed class XteMessage(string identifier, double? crossTrackError) : NmeaMessage(identifier)
    {
        public double? CrossTrackError { get; } = crossTrackError;
    }

    sealed class XteParser : SentenceParser<XteMessage>
    {
        protected override string IdentifierPattern => "XTE";
        /// <summary>
        /// fields[3] is parsed as a nullable double for the cross-track error.
        /// </summary>
        public override XteMessage? Parse(ref SentenceReader fields) => new(fields[0].ToString(), fields[3].ParseDouble());
    }
}
