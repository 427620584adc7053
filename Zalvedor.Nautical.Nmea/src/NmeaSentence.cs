/*
 * Splits NMEA text into an introducer, a comma-separated body and a two-digit hex checksum,
 * without copying the characters. TryRead scans raw input for a '$' or '!' start and skips
 * backslash-delimited blocks. It slices out the body between the introducer and '*', plus the
 * received checksum and a field count. It does not verify that checksum; IsChecksumValid does,
 * against the body. Create works the other way, computing the checksum from a body, and ToString
 * or CopyTo write the full form, whose size Length gives.
 */
using System;
using System.Globalization;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Represents a nmea sentence/telegraph.
    /// </summary>
    public readonly ref struct NmeaSentence
    {
        /// <summary>
        /// Body between the introducer and '*', with both left out; it views the caller's
        /// characters, so the sentence cannot outlive them.
        /// </summary>
        private readonly ReadOnlySpan<char> _content;

        /// <summary>
        /// Create a sentence from content w/ any introducer and checksum.
        /// </summary>
        public static NmeaSentence Create(ReadOnlySpan<char> content, char introducer = '$')
        {
            // Starts at one because n commas separate n+1 fields: 'GPGGA,1,2' gives three, and an
            // empty body still counts as one field.
            int nFields = 1;
            var checksum = default(NmeaChecksum);
            foreach (var value in content)
            {
                // Every body character, commas included, feeds the checksum; the introducer and
                // '*' are not part of content, so they stay out of it.
                checksum.Add(value);
                if (value == ',')
                    nFields++;
            }
            return new NmeaSentence(introducer, content, checksum, nFields);
        }

        internal NmeaSentence(char introducer, ReadOnlySpan<char> content, byte checksum, int nFields)
        {
            Introducer = introducer;
            _content = content;
            NumberOfFields = nFields;
            Checksum = checksum;
        }

        /// <summary>
        /// NmeaParser sizes its field-range buffer from this and expects it to match the commas in
        /// Content.
        /// </summary>
        internal int NumberOfFields { get; }

        /// <summary>
        /// $
        /// </summary>
        public char Introducer { get; }

        /// <summary>
        /// Checksum
        /// </summary>
        public byte Checksum { get; }

        /// <summary>
        /// Content
        /// </summary>
        public ReadOnlySpan<char> Content => _content;

        /// <summary>
        /// Verify the checksum.
        /// </summary>
        public bool IsChecksumValid => NmeaChecksum.Verify(Content, Checksum);

        /// <summary>
        /// Get the length of the full string.
        /// </summary>
        public int Length => 1 + Content.Length + "*HH".Length;

        /// <summary>
        /// Get the compiled NMEA sentence as a string with introducer and checksum.
        /// </summary>
        public override string ToString()
        {
            Span<char> strSpan = stackalloc char[Length];
            CopyTo(strSpan);
            return new string(strSpan);
        }

        /// <summary>
        /// Copy to the destination span.
        /// </summary>
        public void CopyTo(Span<char> destination)
        {
            if (destination.Length < Length)
                throw new ArgumentException($"Destination span must have length {Length}");
            destination[0] = Introducer;
            Content.CopyTo(destination[1..]);
            // With body 'GPGGA,1' Length is 11: index 0 holds the introducer, 1 to 7 the body, 8
            // the '*', and 9 and 10 two uppercase hex digits. A longer destination keeps its extra
            // characters unchanged.
            destination[Length - 3] = '*';

            Checksum.TryFormat(destination[(Length - 2)..Length], out _, "X2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Try to read $....*....
        /// </summary>
        /// <returns>Whether a valid message was read</returns>
        public static bool TryRead(ReadOnlySpan<char> chars, out NmeaSentence sentence, out int charsConsumed)
        {
            sentence = default;
            charsConsumed = 0;

            while (charsConsumed < chars.Length)
            {
                if (chars[charsConsumed] == '$' || chars[charsConsumed] == '!')
                    break;
                // Encapsulated.
                if (chars[charsConsumed] == '\\')
                {
                    var remaining = chars[(charsConsumed + 1)..];
                    var nextIndex = remaining.IndexOf('\\');
                    if (nextIndex >= 0)
                    {
                        // Jumps past the closing backslash. For a block 's:1' wrapped in
                        // backslashes at index 0, nextIndex is 3 and the scan resumes at 5, just
                        // after the block. An unmatched backslash is stepped over like any other
                        // character.
                        charsConsumed += nextIndex + 2;
                        continue;
                    }
                }
                charsConsumed++;
            }

            if (charsConsumed == chars.Length)
                return false;

            var start = charsConsumed;
            var numberOfFields = 1;
            var length = 0;
            charsConsumed++; // Advance beyond the introducer
            while (charsConsumed < chars.Length)
            {
                // Gives up once more than 1024 characters follow the introducer without a '*'.
                if (charsConsumed - start > 1024)
                    return false;

                if (chars[charsConsumed] == ',')
                {
                    numberOfFields++;
                }
                else if (chars[charsConsumed] == '*')
                {
                    break;
                }
                length++;
                charsConsumed++;
            }

            // Fails when no '*' was found, or below when fewer than two characters follow it.
            if (charsConsumed == chars.Length)
                return false;
            // Advance past the checksum marker * and the two checksum bytes.
            charsConsumed += 3;
            if (charsConsumed > chars.Length)
                return false;

            var checksum = NmeaChecksum.GetChecksum(chars[(charsConsumed - 2)..charsConsumed]);
            if (checksum < 0 || checksum > byte.MaxValue)
                return false;

            // charsConsumed now points just after the checksum, so trailing text such as a line
            // end is left for the caller's next read.
            sentence = new NmeaSentence(chars[start], chars.Slice(start + 1, length), (byte)checksum, numberOfFields);
            return true;
        }
    }
}
