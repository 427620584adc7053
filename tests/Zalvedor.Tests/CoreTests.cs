/*
 * Exercises the core helpers that the parsers build on. These are pooled lists and arrays that
 * clear and return their buffers on disposal, interned strings compared by instance, hex
 * conversion between bytes, chars and ASCII, and span readers that split fields and parse numbers
 * and dates. Each test makes its own pool or input, so no state is shared between tests. The pool
 * tests rely on the order rent, dispose, then rent again.
 */
using System.Buffers;
using System.Globalization;
using Zalvedor.Core;
using Zalvedor.Core.Memory;

namespace Zalvedor.Tests;

public class CoreTests
{
    [Fact]
    public void ListPool_OwnerIsFilledEnumeratedAndReturnedCleared()
    {
        // A private pool, so the rent after disposal can only get back this test's own list.
        var pool = new ListPool<int>();
        var owner = pool.Get();
        owner.Add(3);
        owner.Add(4);
        int sum = 0;
        foreach (int i in owner)
        {
            sum += i;
        }
        Assert.Equal(7, sum);
        Assert.Equal(new[] { 3, 4 }, owner.ToArray());

        // Keeps the underlying list through the implicit conversion, so it can still be inspected
        // after the owner lets go of it.
        List<int> list = owner;
        owner.Dispose();
        // A second Dispose must do nothing. The two rents below show the list went back to the
        // pool only once, already emptied.
        owner.Dispose();
        Assert.False(owner.HasList);
        // Once disposed, the owner holds no list, and reading List throws rather than handing out
        // the pooled instance.
        Assert.Throws<InvalidOperationException>(() => owner.List);
        Assert.Empty(list);

        // returned once only: two rents give the old list and a new one
        using var a = pool.Get();
        using var b = pool.Get();
        Assert.Same(list, a.List);
        Assert.NotSame(a.List, b.List);
    }

    [Fact]
    public void AutoInternedString_FromStringAndSpanAreOneInstance()
    {
        // Built at run time, so it is a different string object from any literal. Interning must
        // still make it the same instance as the one built from the span.
        AutoInternedString a = new string('G', 1) + "PGGA";
        // Takes five characters from index 1 of "$GPGGA,", which gives GPGGA without allocating a
        // new string first.
        AutoInternedString b = "$GPGGA,".AsSpan(1, 5);
        AutoInternedString c = "GPGLL";

        Assert.Same((string)a, (string)b);
        Assert.True(a == b);
        Assert.True(a != c);
        Assert.True(a.Equals((object)b));
        Assert.True(a == "GPGGA");
        Assert.True("GPGGA" == a);
        Assert.True(c != "GPGGA");
        // Hashing must agree with equality, so a set holding a also finds b.
        Assert.Contains(b, new HashSet<AutoInternedString> { a });
    }

    [Fact]
    public void AutoInternedString_EmptySpanAndEmptyStringAreEmpty()
    {
        AutoInternedString fromSpan = ReadOnlySpan<char>.Empty;
        AutoInternedString fromString = "";
        Assert.True(fromSpan == AutoInternedString.Empty);
        Assert.True(fromString == AutoInternedString.Empty);
        Assert.Equal(0, fromSpan.Length);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 7)]
    public void RentSafe_GivesLengthNAndReturnClearsOnlyWhenAsked(bool clear, int left)
    {
        var pool = ArrayPool<int>.Create();
        // Asks for 5 elements. The pool may hand back a larger buffer, but the wrapper and its
        // span both report length 5.
        var arr = pool.RentSafe(5, clear);
        Span<int> span = arr;
        Assert.Equal(5, arr.Length);
        Assert.Equal(5, span.Length);
        span.Fill(7);
        int[] buffer = arr.GetBuffer();
        Assert.True(buffer.Length >= 5);

        // Dispose returns the buffer and drops the wrapper's reference to it. The kept buffer then
        // shows whether it was cleared: with clear set, index 4 is 0; without it, the filled 7
        // remains.
        arr.Dispose();
        Assert.Null(arr.GetBuffer());
        Assert.Equal(left, buffer[4]);
    }

    [Fact]
    public void PooledArray_SecondReturnDoesNotReturnTwice()
    {
        var pool = ArrayPool<byte>.Create();
        var arr = pool.RentSafe(10);
        // Return followed by Dispose. Had the array gone back twice, two rents could both get it,
        // so getting two distinct arrays shows it was returned once.
        arr.Return();
        arr.Dispose();
        Assert.NotSame(pool.Rent(10), pool.Rent(10));
    }

    [Fact]
    public void Hex_RoundTripsThroughAllForms()
    {
        // Upper- and lower-case digits both parse, and the output is always upper case.
        byte[] bytes = "01aB3f".GetHexAsBytes();
        Assert.Equal(new byte[] { 0x01, 0xAB, 0x3F }, bytes);
        Assert.Equal("01AB3F", bytes.GetBytesAsHex());
        Assert.Equal("01AB3F", bytes.AsSpan().GetBytesAsHex());

        Span<char> chars = stackalloc char[6];
        bytes.AsSpan().GetBytesAsHex(chars);
        Assert.Equal("01AB3F", chars.ToString());

        Span<byte> ascii = stackalloc byte[6];
        bytes.AsSpan().GetBytesAsHex(ascii);
        Span<byte> back = stackalloc byte[3];
        // Decoding the six ASCII hex bytes into a 3-byte span reports 3 bytes written.
        Assert.Equal(3, ((ReadOnlySpan<byte>)ascii).GetHexAsBytes(back));
        Assert.Equal(bytes, back.ToArray());
    }

    [Theory]
    [InlineData("aBcD", new byte[] { 0xAB, 0xCD })]
    [InlineData("ABC", new byte[] { 0xAB })]
    [InlineData("", new byte[0])]
    public void GetHexAsBytes_ReadsBothCasesAndDropsOddDigit(string hex, byte[] expected)
    {
        // An odd trailing digit is dropped, so "ABC" gives only 0xAB, and an empty string gives an
        // empty array.
        Assert.Equal(expected, hex.GetHexAsBytes());
    }

    [Theory]
    [InlineData("0G")]
    [InlineData("g0")]
    [InlineData(" 1")]
    public void GetHexAsBytes_RefusesNonHex(string hex)
    {
        // A bad character fails whether it is the first or the second digit of a pair, for string
        // input and ASCII byte input alike.
        Assert.Throws<ArgumentException>(() => hex.GetHexAsBytes());
        Assert.Throws<ArgumentException>(() => ((ReadOnlySpan<byte>)System.Text.Encoding.ASCII.GetBytes(hex)).GetHexAsBytes(new byte[1]));
    }

    [Fact]
    public void Hex_TooSmallDestinationThrows()
    {
        // The destination must hold the whole result. Two bytes need four chars or four ASCII
        // bytes, and "0102" needs two bytes, so sizes 1 and 3 are refused.
        Assert.Throws<ArgumentException>(() => "0102".GetHexAsBytes(new byte[1]));
        Assert.Throws<ArgumentException>(() => new byte[] { 1, 2 }.AsSpan().GetBytesAsHex(new char[3]));
        Assert.Throws<ArgumentException>(() => new byte[] { 1, 2 }.AsSpan().GetBytesAsHex(new byte[3]));
    }

    [Fact]
    public void ReadToTerminator_SplitsFieldsOnUsAndRs()
    {
        // Fields end at either the unit separator 0x1F or the record separator 0x1E.
        ReadOnlySpan<byte> line = "12\u001F345\u001E"u8;
        // n counts the field plus its terminator: "12" and one separator make 3.
        var field = line.ReadToTerminator(out var rest, out int n);
        Assert.Equal(12, field.ParseInteger());
        Assert.Equal(3, n);

        field = rest.ReadToTerminator(out rest, out n);
        Assert.Equal(345, field.ParseInteger());
        Assert.Equal(4, n);
        Assert.True(rest.IsEmpty);

        // With no terminator, the whole input is the field and n is its length.
        field = "78"u8.ReadToTerminator(out rest, out n);
        Assert.True(field.SequenceEqual("78"u8));
        Assert.Equal(2, n);
        Assert.True(rest.IsEmpty);
        Assert.Throws<FormatException>(() => "x"u8.ParseInteger());
    }

    [Theory]
    [InlineData("a,b,c", "a", "b,c")]
    [InlineData("a,", "a", "")]
    [InlineData(",b", "", "b")]
    [InlineData("abc", "abc", "")]
    public void Split_ReturnsHeadAndRest(string text, string head, string rest)
    {
        // Splits at the first comma only. The comma belongs to neither part, and with no comma the
        // rest is empty.
        var h = text.AsSpan().Split(',', out var r);
        Assert.Equal(head, h.ToString());
        Assert.Equal(rest, r.ToString());
    }

    [Fact]
    public void ParseNumbersAndDates_UseDefaultsOnlyWhenEmpty()
    {
        Assert.Equal(12.5, "12.5".AsSpan().ParseDouble());
        // The culture decides the decimal separator, so "12,5" reads as 12.5 under German rules.
        Assert.Equal(12.5, "12,5".AsSpan().ParseDouble(culture: new CultureInfo("de-DE")));
        // For char spans, empty input gives NaN or the supplied default, while malformed text
        // throws.
        Assert.True(double.IsNaN("".AsSpan().ParseDouble()));
        Assert.Equal(3.0, "".AsSpan().ParseDouble(3.0));
        Assert.Throws<FormatException>(() => "1.x".AsSpan().ParseDouble());

        Assert.Equal(-7, "-7".AsSpan().ParseInt(-1));
        Assert.Equal(-1, "".AsSpan().ParseInt(-1));
        Assert.Equal(42, "042".AsSpan().ParseInt());
        Assert.Equal(123, "123"u8.ParseInt());
        Assert.Throws<FormatException>(() => "4a".AsSpan().ParseInt());
        // The byte-span ParseInt rejects a minus sign, whereas the char-span form reads "-7".
        Assert.Throws<FormatException>(() => "-1"u8.ParseInt());

        Assert.Equal(1.5, "1.5"u8.ParseDouble());
        // The byte-span ParseDouble returns the default for "x" instead of throwing.
        Assert.Equal(2.0, "x"u8.ParseDouble(2.0));

        // The pattern reads day, then month, then a two-digit year. Empty input gives null, and
        // day 32 throws.
        Assert.Equal(new DateTime(2024, 3, 2), "020324".AsSpan().ParseDate("ddMMyy"));
        Assert.Null("".AsSpan().ParseDate("ddMMyy"));
        Assert.Throws<FormatException>(() => "320324".AsSpan().ParseDate("ddMMyy"));
    }

    [Fact]
    public void Take_ConsumesFromFront()
    {
        ReadOnlySpan<char> s = "$GPGGA";
        // Take returns the first n characters and moves the span past them, so successive calls
        // read on. Asking for more than remains throws.
        Assert.Equal("$", s.Take(1).ToString());
        Assert.Equal("GP", s.Take(2).ToString());
        Assert.Equal("GGA", s.ToString());
        Assert.Throws<ArgumentOutOfRangeException>(() =>
        {
            ReadOnlySpan<char> t = "ab";
            t.Take(3);
        });
    }

    [Fact]
    public void WriteAsciiBytes_WritesAtOffset()
    {
        var buf = new byte[4];
        // Writes three bytes starting at index 1 and returns the count. Index 0 keeps its 0.
        Assert.Equal(3, "$GP".WriteAsciiBytes(buf, 1));
        Assert.Equal(new byte[] { 0, 0x24, 0x47, 0x50 }, buf);
    }
}
