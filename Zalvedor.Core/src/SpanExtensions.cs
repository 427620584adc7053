using System.Buffers;
using System.Buffers.Text;
using System.Globalization;

namespace Zalvedor.Core;

public static partial class SpanExtensions
{
    public static int ParseInteger(this ReadOnlySpan<byte> span)
    {
        return Utf8Parser.TryParse(span, out int result, out int consumed) && consumed == span.Length ? result : throw new FormatException();
    }

    /*
    * An output line is composed of a variable number of fields separated from each
    * other by field separator characters (FSs, US 0x1F). Each output line is
    * terminated by a record separator character (RS, 0x1E). There are explicitly no
    * optional fields or repeating fields. The field content and formatting shall
    * comply with the requirements of IEEE 21451-00-2010(E), Sections 6.3.5.2.5 and
    * 6.3.5.2.6. A field separator shall be included for all fields, including
    * optional and unsupported fields or service characteristics, except the last
    * field followed by a record separator.
    * -- https://ieee-1451.org/wp-content/uploads/2024/03/IEEE1451dot0_AAAAA_User_Manual_V1.0_Public_Release_Draft_v2.2.2_20240225.pdf
    */
    public static ReadOnlySpan<byte> ReadToTerminator(this ReadOnlySpan<byte> span, out ReadOnlySpan<byte> rest, out int nBytes)
    {
        // Both US (31) and RS (30) end a field, so the caller cannot tell which one was hit.
        for (int i = 0; i < span.Length; i++)
        {
            byte ch = span[i];
            if (ch == 31 || ch == 30) // US or RS
            {
                // When the terminator is the last byte, rest is empty rather than a zero-length
                // slice past the end.
                rest = i + 1 < span.Length
                    ? span.Slice(i + 1)
                    : ReadOnlySpan<byte>.Empty;
                // nBytes counts the terminator, e.g. "12" then US gives a 2-byte field and nBytes
                // 3.
                nBytes = i + 1;
                return span.Slice(0, i);
            }
        }

        // No terminator found: the whole span is the field and nothing is left.
        nBytes = span.Length;
        rest = ReadOnlySpan<byte>.Empty;
        return span;
    }

    /// <summary>
    /// Returns the part before the first delimiter and drops the delimiter; with no delimiter the
    /// whole span comes back and rest is empty.
    /// </summary>
    public static ReadOnlySpan<T> Split<T>(this ReadOnlySpan<T> span, T delimiter, out ReadOnlySpan<T> rest)
        where T : IEquatable<T>
    {
        for (int i = 0; i < span.Length; i++)
        {
            T ch = span[i];
            if (ch.Equals(delimiter))
            {
                rest = i + 1 < span.Length
                    ? span.Slice(i + 1)
                    : ReadOnlySpan<T>.Empty;
                return span.Slice(0, i);
            }
        }

        rest = ReadOnlySpan<T>.Empty;
        return span;
    }

    public static double ParseDouble(
        this ReadOnlySpan<char> span,
        double @default = double.NaN,
        IFormatProvider? culture = null)
    {
        // Only an empty span gives the default; any other text that does not parse throws.
        return span.IsEmpty
            ? @default
            : double.Parse(span.ToString(),
                culture ?? CultureInfo.InvariantCulture);
    }


    public static int ParseInt(
        this ReadOnlySpan<char> span,
        int @default = -1,
        IFormatProvider? culture = null)
    {
        // Default -1 may clash with a real value of -1.
        return span.IsEmpty
            ? @default
            : int.Parse(span.ToString(), culture ?? CultureInfo.InvariantCulture);
    }

    public static DateTime? ParseDate(
        this ReadOnlySpan<char> span,
        string format,
        IFormatProvider? culture = null)
    {
        return span.IsEmpty
            ? null
            : DateTime.ParseExact(span.ToString(), format, culture ?? CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Consumes n items from the front of span, moving span past them; throws if n exceeds the
    /// length.
    /// </summary>
    public static ReadOnlySpan<T> Take<T>(this ref ReadOnlySpan<T> span, int n)
    {
        ReadOnlySpan<T> value = span.Slice(0, n);
        span = span.Slice(n);
        return value;
    }

    public static byte[] GetHexAsBytes(this string hex)
    {
        return GetHexAsBytes(hex.AsSpan());
    }

    public static byte[] GetHexAsBytes(this ReadOnlySpan<char> hex)
    {
        // An odd length drops the final character, e.g. "ABC" gives one byte 0xAB.
        var dest = new byte[hex.Length / 2];
        GetHexAsBytes(hex, dest);
        return dest;
    }

    public static int GetHexAsBytes(this string hex, Span<byte> dest)
    {
        return GetHexAsBytes(hex.AsSpan(), dest);
    }

    /// <summary>
    /// Converts a hex (e.g. @"01103f") to an array of bytes with the same numeric value.
    /// </summary>
    /// <returns>The number of bytes written to dest</returns>
    /// <exception cref="ArgumentException">If the (ascii hex) input string contains invalid characters</exception>
    public static int GetHexAsBytes(this ReadOnlySpan<char> hex, Span<byte> dest)
    {
        int length = hex.Length;

        if (dest.Length < length / 2)
        {
            throw new ArgumentException();
        }

        // Stopping at length - 1 keeps a trailing odd digit from being read past the end.
        for (var i = 0; i < length - 1; i += 2)
        {
            // The char is cut to a byte, so non-ASCII chars may map onto valid hex digits rather
            // than being rejected.
            dest[i / 2] = (byte)((ValueOfHexChar((byte)hex[i]) * 16) + ValueOfHexChar((byte)hex[i + 1]));
        }

        return length / 2;
    }

    public static int GetHexAsBytes(this ReadOnlySpan<byte> asciiHex, Span<byte> dest)
    {
        int length = asciiHex.Length;

        if (dest.Length < length / 2)
        {
            throw new ArgumentException();
        }

        for (var i = 0; i < length - 1; i += 2)
        {
            dest[i / 2] = (byte)((ValueOfHexChar(asciiHex[i]) * 16) + ValueOfHexChar(asciiHex[i + 1]));
        }

        return length / 2;
    }

    /// <summary>
    /// Accepts 0-9, A-F (65-70) and a-f (97-102), e.g. 'c' gives 10 + (99 - 97) = 12.
    /// </summary>
    private static byte ValueOfHexChar(byte c)
    {
        if (c is >= (byte)'0' and <= (byte)'9')
        {
            return (byte)(c - (byte)'0');
        }
        else if (c >= 65 && c <= 70)
        {
            return (byte)(10 + (c - 65));
        }
        else if (c >= 97 && c <= 102)
        {
            return (byte)(10 + (c - 97));
        }
        else
        {
            throw new ArgumentException();
        }
    }

    private static byte HexByteForValue(int value)
    {
        return value switch
        {
            0 => (byte)'0',
            1 => (byte)'1',
            2 => (byte)'2',
            3 => (byte)'3',
            4 => (byte)'4',
            5 => (byte)'5',
            6 => (byte)'6',
            7 => (byte)'7',
            8 => (byte)'8',
            9 => (byte)'9',
            10 => (byte)'A',
            11 => (byte)'B',
            12 => (byte)'C',
            13 => (byte)'D',
            14 => (byte)'E',
            15 => (byte)'F',
            _ => throw new FormatException("Invalid hex digit value")
        };
    }

    public static string GetBytesAsHex(this byte[] bytes)
    {
        return GetBytesAsHex(bytes.AsSpan());
    }

    public static string GetBytesAsHex(this Span<byte> ba)
    {
        return GetBytesAsHex((ReadOnlySpan<byte>)ba);
    }

    public static string GetBytesAsHex(this ReadOnlySpan<byte> ba)
    {
        return Convert.ToHexString(ba);
    }

    public static void GetBytesAsHex(this Span<byte> ba, Span<char> asciiHexBytes)
    {
        GetBytesAsHex((ReadOnlySpan<byte>)ba, asciiHexBytes);
    }

    public static void GetBytesAsHex(this ReadOnlySpan<byte> ba, Span<char> asciiHexBytes)
    {
        if (asciiHexBytes.Length < ba.Length * 2)
        {
            throw new ArgumentException("Not enough space");
        }

        for (int i = 0; i < ba.Length; i++)
        {
            // Splits a byte into two hex digits, e.g. 0x3F gives high 3 and low 15, written "3F"
            // in upper case.
            int high = ba[i] >> 4;
            int low = ba[i] & 0xF;
            asciiHexBytes[i * 2] = (char)HexByteForValue(high);
            asciiHexBytes[(i * 2) + 1] = (char)HexByteForValue(low);
        }
    }

    public static void GetBytesAsHex(this Span<byte> ba, Span<byte> asciiHexBytes)
    {
        GetBytesAsHex((ReadOnlySpan<byte>)ba, asciiHexBytes);
    }

    public static void GetBytesAsHex(this ReadOnlySpan<byte> ba, Span<byte> asciiHexBytes)
    {
        if (asciiHexBytes.Length < ba.Length * 2)
        {
            throw new ArgumentException("Not enough space");
        }

        for (int i = 0; i < ba.Length; i++)
        {
            int high = ba[i] >> 4;
            int low = ba[i] & 0xF;
            asciiHexBytes[i * 2] = HexByteForValue(high);
            asciiHexBytes[(i * 2) + 1] = HexByteForValue(low);
        }
    }

    /// <summary>
    /// This will convert an ASCII string into an array of bytes, most useful for
    /// writing to write string terminals or parsing the results of buffer reads on
    /// a terminal formatted with a string formatter
    /// </summary>
    public static int WriteAsciiBytes(this string s, Span<byte> asciiBytes, int destOffset = 0)
    {
        return WriteAsciiBytes(s.AsSpan(), asciiBytes, destOffset);
    }

    public static int WriteAsciiBytes(this ReadOnlySpan<char> s, Span<byte> asciiBytes, int destOffset = 0)
    {
        for (int i = 0; i < s.Length; i++)
        {
            // Each char is cut to its low byte, so only ASCII text maps correctly; destOffset plus
            // the length must fit in asciiBytes.
            asciiBytes[destOffset + i] = (byte)s[i];
        }
        return s.Length;
    }

    /// <summary>
    /// Turns an UTF8 string of digits into its value.
    /// </summary>
    /// <exception cref="FormatException">If one or more digits are not valid (e.g. are control characters)</exception>
    public static int ParseInt(this ReadOnlySpan<byte> readOnlySpan)
    {
        int result = 0;

        for (int i = 0; i < readOnlySpan.Length; i++)
        {
            result *= 10;

            int digit = readOnlySpan[i] - '0';
            if (digit is < 0 or > 9)
            {
                throw new FormatException();
            }

            result += digit;
        }
        return result;
    }

    public static double ParseDouble(this ReadOnlySpan<byte> span, double @default = double.NaN)
    {
        // Unlike ParseInteger, a parse failure gives the default rather than throwing.
        return span.IsEmpty ||
            !Utf8Parser.TryParse(span, out double result, out int consumed) || consumed != span.Length ? @default : result;
    }

    public static int ParseInt(this ReadOnlySpan<char> readOnlySpan)
    {
        int result = 0;

        for (int i = 0; i < readOnlySpan.Length; i++)
        {
            result *= 10;

            int digit = readOnlySpan[i] - '0';
            if (digit is < 0 or > 9)
            {
                throw new FormatException();
            }

            result += digit;
        }
        return result;
    }
}
