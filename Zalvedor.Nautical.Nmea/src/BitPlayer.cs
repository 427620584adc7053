/*
 * Reads and writes bits most-significant-first over a caller-owned byte span, keeping one bit
 * position that every read and write moves forward. Read<T> right-aligns up to the size of T,
 * ReadSigned sign-extends, and Read6BitChars turns six-bit codes into text. Reading past the
 * span's end throws from the span indexer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Zalvedor.Nautical.Nmea;

internal ref struct BitPlayer {
   private int _bitPos;

   private readonly System.Span<byte> _bytes;

   public int Position {
      get {
         return _bitPos;
      }
      set {
         _bitPos = value;
      }
   }

   private int BytePosition {
      get {
         return _bitPos / 8;
      }
   }

   private int BitPositionInByte {
      get {
         return _bitPos % 8;
      }
   }

   /// <summary>
   /// Bit 0 of the stream is the high bit of byte 0: position 0 gives shift 7, and position 7 gives
   /// shift 0.
   /// </summary>
   private int BitShift {
      get {
         return 7 - BitPositionInByte;
      }
   }

   private int BitMask {
      get {
         return 1 << BitShift;
      }
   }

   public BitPlayer(System.Span<byte> bytes) {
      this._bitPos = 0;
      this._bytes = bytes;
   }

   /// <summary>
   /// Only ORs the bit in, so it can set bits but never clear them. The target byte must start at
   /// zero to hold the written value.
   /// </summary>
   public void WriteBit(byte bit) {
      bit &= 1;
      ref byte target = ref _bytes[BytePosition];
      target = (byte) (target | (bit << BitShift));
      _bitPos++;
   }

   private int EnsureEnoughBits<T>(int bits) where T : unmanaged {
      int sizeInBytes = Marshal.SizeOf<T>();
      if (bits > sizeInBytes * 8) {
         throw new System.InvalidOperationException($"Can't read {bits} bits into a {typeof(T)}");
      }
      return sizeInBytes;
   }

   /// <summary>
   /// Two's complement: a negative result sets every bit above the magnitude. With 8 bits, sign 1
   /// and magnitude 127 give 127 | ~127 = -1, and magnitude 0 gives -128.
   /// </summary>
   public int ReadSigned(int bits) {
      byte signBit = Read<byte>(1);
      int value = Read<int>(bits - 1);
      if (signBit == 0) {
         return value;
      }
      int mask = (1 << bits - 1) - 1;
      return value | ~mask;
   }

   /// <summary>
   /// Builds T as big-endian bytes, right-aligned, and reverses the byte index on little-endian
   /// machines before reinterpreting it. Read&lt;byte&gt;(6) starts at offset 2, so the first bit
   /// is worth 32 and the sixth is worth 1.
   /// </summary>
   public T Read<T>(int bits) where T : unmanaged {
      int size = EnsureEnoughBits<T>(bits);
      System.Span<byte> span = stackalloc byte[size];
      int offset = size * 8 - bits;
      for (int i = 0; i < bits; i++) {
         byte currentBit = CurrentBit();
         _bitPos++;
         int byteIndex = offset / 8;
         if (System.BitConverter.IsLittleEndian) {
            byteIndex = size - 1 - byteIndex;
         }
         int shift = 8 - offset % 8;
         ref byte target = ref span[byteIndex];
         target = (byte) (target | ((currentBit & 1) << shift - 1));
         offset++;
      }
      return MemoryMarshal.Read<T>(span);
   }

   private byte CurrentBit() {
      return (byte) ((_bytes[BytePosition] >> BitShift) & 1);
   }

   /// <summary>
   /// Codes below 32 become 64 plus the code (1 gives 'A'), and codes 32–63 stay as they are.
   /// Trailing '@' is trimmed, then trailing whitespace.
   /// </summary>
   internal System.String Read6BitChars(int nChars) {
      System.Span<char> span = stackalloc char[nChars];
      for (int i = 0; i < nChars; i++) {
         byte sixBits = Read<byte>(6);
         span[i] = (char)(sixBits < 32 ? sixBits + 64u : sixBits);
      }
      span = System.MemoryExtensions.TrimEnd(span, '@');
      span = System.MemoryExtensions.TrimEnd(span);
      return span.ToString();
   }

   /// <summary>
   /// Compares against the absolute position since construction, not the bits taken by the last
   /// read.
   /// </summary>
   public void AssertBitsRead(int nBits) {
      if (_bitPos != nBits) {
         throw new System.IO.InvalidDataException($"Expected {nBits} bits, read {_bitPos}");
      }
   }

   internal System.Boolean ReadFlag() {
      return Read<byte>(1) == 1;
   }
}
