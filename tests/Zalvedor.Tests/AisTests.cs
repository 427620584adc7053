/*
 * Checks that NmeaParser.Shared turns AIS VDM and VDO sentences into type 5 static and voyage
 * data. The payload may arrive in one sentence or in several fragments, and as text or as ASCII
 * bytes. Each sentence is parsed on its own call, and the parser holds earlier fragments between
 * calls. Only the sentence that completes a message yields a VdMessage; earlier parts come back as
 * UnknownMessage.
 */
using System.Text;
using Zalvedor.Nautical.Nmea;

namespace Zalvedor.Tests;

// NmeaParser.Shared keeps pending fragments per sequence id and channel, so each test uses its own.
public class AisTests {
   /// <summary>
   /// Parses every sentence in turn and keeps only the last result, so the checks apply to whatever
   /// the final fragment produced. Earlier results are discarded without being checked. It fails
   /// unless that last result is a VdMessage carrying type 5 data.
   /// </summary>
   private static AisStaticAndVoyageRelatedData Feed(params string[] sentences) {
      NmeaMessage? message = null;
      foreach (string sentence in sentences) {
         message = Parse(sentence);
      }
      return Assert.IsType<AisStaticAndVoyageRelatedData>(Assert.IsType<VdMessage>(message).AisMessage);
   }

   [Fact]
   public void TwoFragmentType5_GivesStaticAndVoyageData() {
      // Two fragments with sequence id 1 on channel A. The field before the checksum is the
      // fill-bit count, which is 0 on the first part and 2 on the last.
      var ais = Feed(
         "!AIVDM,2,1,1,A,55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp8,0*1C",
         "!AIVDM,2,2,1,A,88888888880,2*25");
      Assert.False(ais.IsOwnShip);
      Assert.Equal((byte) 5, ais.MessageType);
      Assert.Equal(351759000u, ais.Mmsi);
      Assert.Equal(9134270u, ais.Imo);
      Assert.Equal("3FOF8", ais.Callsign);
      Assert.Equal("EVER DIADEM", ais.VesselName);
      Assert.Equal(AisVesselType.Cargo, ais.VesselType);
      // The four dimensions are cast to int so that a single tuple compares them all, whatever
      // their stored types.
      Assert.Equal((225, 70, 1, 31), ((int) ais.ToBow, (int) ais.ToStern, (int) ais.ToPort, (int) ais.ToStarboard));
      Assert.Equal(AisFixType.Gps, ais.Epfd);
      // Eta is nullable, and NotNull both asserts that it is present and unwraps it for the field
      // checks.
      var eta = Assert.NotNull(ais.Eta);
      Assert.Equal((5, 15, 14, 0), (eta.Month, eta.Day, eta.Hour, eta.Minute));
      // Draught is compared as the raw byte the decoder returns, with no conversion.
      Assert.Equal((byte) 122, ais.Draught);
      Assert.Equal("NEW YORK", ais.Destination);
   }

   [Fact]
   public void Bytes_GiveSameDecode() {
      NmeaMessage? message = null;
      // The same two-fragment shape as Feed handles, but each sentence is ASCII-encoded and passed
      // to the byte-span overload of TryParse. Sequence id 3 on channel B keeps these fragments
      // apart from the other tests.
      foreach (string s in new[] {
         "!AIVDM,2,1,3,B,55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53,0*3E",
         "!AIVDM,2,2,3,B,1@0000000000000,2*55" }) {
         Assert.True(NmeaParser.Shared.TryParse(Encoding.ASCII.GetBytes(s), out message));
      }
      var ais = Assert.IsType<AisStaticAndVoyageRelatedData>(Assert.IsType<VdMessage>(message).AisMessage);
      Assert.Equal((369190000u, 6710932u, "WDA9674", "MT.MITCHELL", "SEATTLE"), (ais.Mmsi, ais.Imo, ais.Callsign, ais.VesselName, ais.Destination));
      Assert.Equal(AisVesselType.OtherNoAdditionalInformation, ais.VesselType);
      Assert.Equal((90, 90, 10, 10), ((int) ais.ToBow, (int) ais.ToStern, (int) ais.ToPort, (int) ais.ToStarboard));
      // Here the ETA parts are read from the separate Month, Day, Hour and Minute members rather
      // than from Eta.
      Assert.Equal((1, 2, 8, 0, 60), ((int) ais.Month, (int) ais.Day, (int) ais.Hour, (int) ais.Minute, (int) ais.Draught));
   }

   [Fact]
   public void SingleSentence_Decodes() {
      // The whole payload arrives in one sentence with an empty sequence id, and it must give the
      // same fields as the two-fragment form.
      var ais = Feed("!AIVDM,1,1,,A,55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp888888888880,2*1C");
      Assert.Equal((351759000u, "EVER DIADEM", (byte) 122, "NEW YORK"), (ais.Mmsi, ais.VesselName, ais.Draught, ais.Destination));
   }

   [Fact]
   public void Vdo_IsOwnShip() {
      // The AIVDO talker marks a report about the receiving station's own vessel, which the
      // decoder exposes as IsOwnShip.
      var ais = Feed(
         "!AIVDO,2,1,2,A,55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp8,0*1D",
         "!AIVDO,2,2,2,A,88888888880,2*24");
      Assert.True(ais.IsOwnShip);
      Assert.Equal(351759000u, ais.Mmsi);
   }

   // Same sequence id on the two channels.
   [Fact]
   public void InterleavedFragments_BothDecode() {
      // Both first parts arrive before either second part. Pending fragments must therefore be
      // kept per channel, or the B parts would join the A message.
      string[] sentences = {
         "!AIVDM,2,1,8,A,55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp8,0*15",
         "!AIVDM,2,1,8,B,55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53,0*35",
         "!AIVDM,2,2,8,A,88888888880,2*2C",
         "!AIVDM,2,2,8,B,1@0000000000000,2*5E" };
      // A first fragment alone yields UnknownMessage while it waits for the rest.
      Assert.IsType<UnknownMessage>(Parse(sentences[0]));
      Assert.IsType<UnknownMessage>(Parse(sentences[1]));
      Assert.Equal(351759000u, Assert.IsType<VdMessage>(Parse(sentences[2])).AisMessage.Mmsi);
      Assert.Equal(369190000u, Assert.IsType<VdMessage>(Parse(sentences[3])).AisMessage.Mmsi);
   }

   // Every sentence is accepted; only a complete type 5 gives a VdMessage, the rest UnknownMessage.
   [Theory]
   [InlineData(true, "!AIVDM,3,1,7,B,55?MbV02;H;s<HtKR20EHE:0@T4@Dn,0*7C", "!AIVDM,3,2,7,B,2222222216L961O5Gf0NSQEp6ClRp8,0*77", "!AIVDM,3,3,7,B,88888888880,2*20")]
   [InlineData(false, "!AIVDM,3,1,0,B,55?MbV02;H;s<HtKR20EHE:0@T4@Dn,0*7B", "!AIVDM,3,2,0,B,2222222216L961O5Gf0NSQEp6ClRp8,0*70", "!AIVDM,3,2,0,B,2222222216L961O5Gf0NSQEp6ClRp8,0*70", "!AIVDM,3,3,0,B,88888888880,2*27")]
   [InlineData(false, "!AIVDM,2,1,4,A,55?MbV02;H;s<HtKR20EHE:0@T4@Dn2222222216L961O5Gf0NSQEp6ClRp8,0*19")]
   [InlineData(false, "!AIVDM,2,2,5,B,88888888880,2*22")]
   [InlineData(false, "!AIVDM,1,1,,B,177KQJ5000G?tO`K>RA1wUbN0TKH,0*5C")]
   public void Fragments_DecodeOnlyWhenCompleteAndInOrder(bool decodes, params string[] sentences) {
      // Cases: three fragments in order decode on the last one; a repeated middle fragment stops
      // decoding; a lone first or lone last fragment never completes; a complete single sentence
      // still yields UnknownMessage.
      for (int i = 0; i < sentences.Length; i++) {
         var message = Parse(sentences[i]);
         // Only the final sentence of a decoding case may give a VdMessage, and every earlier
         // sentence must give UnknownMessage.
         if (decodes && i == sentences.Length - 1) {
            Assert.Equal("EVER DIADEM", Assert.IsType<AisStaticAndVoyageRelatedData>(Assert.IsType<VdMessage>(message).AisMessage).VesselName);
         } else {
            Assert.IsType<UnknownMessage>(message);
         }
      }
   }

   /// <summary>
   /// Wraps the char-span overload of TryParse and asserts that it returns true, so a rejected
   /// sentence fails the test instead of returning null.
   /// </summary>
   private static NmeaMessage? Parse(string sentence) {
      Assert.True(NmeaParser.Shared.TryParse(sentence.AsSpan(), out var message));
      return message;
   }
}
