/*
 * Computes the NMEA checksum as the XOR of every byte or character given, either by accumulating
 * with Add or in one pass with Compute. It checks the result against a number or a two-character
 * hex text. A new instance starts at 0, so empty content gives 0, and any '$' or '*' included in
 * the content changes the result.
 */
namespace Zalvedor.Nautical.Nmea;

public struct NmeaChecksum {
   private byte _checksum;

   public static implicit operator byte(NmeaChecksum cs) {
      return cs.Value;
   }

   public byte Value {
      get {
         return _checksum;
      }
   }

   /// <summary>
   /// The char is cast to byte, and ASCII characters keep their value.
   /// </summary>
   public void Add(char c) {
      Add((byte) c);
   }

   public void Add(byte b) {
      _checksum ^= b;
   }

   public static byte Compute(System.ReadOnlySpan<byte> messageContent) {
      NmeaChecksum nmeaChecksum = new NmeaChecksum();
      for (int i = 0; i < messageContent.Length; i++) {
         nmeaChecksum.Add(messageContent[i]);
      }
      return nmeaChecksum.Value;
   }

   public static byte Compute(System.ReadOnlySpan<char> messageContent) {
      NmeaChecksum nmeaChecksum = new NmeaChecksum();
      for (int i = 0; i < messageContent.Length; i++) {
         nmeaChecksum.Add(messageContent[i]);
      }
      return nmeaChecksum.Value;
   }

   public static bool Verify(System.ReadOnlySpan<byte> messageContent, int checksum) {
      return Compute(messageContent) == checksum;
   }

   public static bool Verify(System.ReadOnlySpan<char> messageContent, int checksum) {
      return Compute(messageContent) == checksum;
   }

   /// <summary>
   /// Maps '0'–'9' to 0–9, and both uppercase and lowercase letters from 10 upward, so 'B' and 'b'
   /// both give 11.
   /// </summary>
   private static int HexCharToByte(int c) {
      return (byte) (c > 57 ? (c > 90 ? c - 97 + 10 : c - 65 + 10) : c - 48);
   }

   private static int GetChecksum(System.ReadOnlySpan<byte> checksum) {
      return (HexCharToByte(checksum[0]) << 4) | HexCharToByte(checksum[1]);
   }

   /// <summary>
   /// Reads only the first two characters, high nibble first: "A3" gives 10*16+3 = 163. The span
   /// must hold at least two characters.
   /// </summary>
   public static int GetChecksum(System.ReadOnlySpan<char> checksum) {
      return (HexCharToByte(checksum[0]) << 4) | HexCharToByte(checksum[1]);
   }

   public static bool Verify(
      System.ReadOnlySpan<byte> messageContent, System.ReadOnlySpan<byte> checksumFromMessage) {
      return Verify(messageContent, GetChecksum(checksumFromMessage));
   }

   public static bool Verify(
      System.ReadOnlySpan<char> messageContent, System.ReadOnlySpan<char> checksumFromMessage) {
      return Verify(messageContent, GetChecksum(checksumFromMessage));
   }
}
