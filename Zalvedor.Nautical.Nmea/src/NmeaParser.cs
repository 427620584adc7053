using System;
using System.Collections.Generic;
using System.Text;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parses NMEA sentences into messages with the first of its sentence parsers that accepts them.
    /// </summary>
    public sealed class NmeaParser
    {
        /// <summary>
        /// Sentences up to this many bytes are decoded into stack memory; longer input goes to the
        /// heap.
        /// </summary>
        private const int MaxMessageLength = 160;

        /// <summary>
        /// Initializes an instance of <see cref="NmeaParser"/>.
        /// </summary>
        public NmeaParser()
            : this(Array.Empty<ISentenceParser>())
        {
        }

        /// <summary>
        /// Initializes an instance of <see cref="NmeaParser"/> with a sequence of sentence parsers.
        /// </summary>
        public NmeaParser(IEnumerable<ISentenceParser> sentenceParsers)
        {
            ParserCollection = new List<ISentenceParser>(sentenceParsers);
        }

        /// <summary>
        /// Collection of nmea message parsers.
        /// </summary>
        public IList<ISentenceParser> ParserCollection { get; }

        /// <summary>
        /// Add a new parser to this instance.
        /// </summary>
        public NmeaParser AddParser(ISentenceParser messageParser)
        {
            // Inserting at the front gives added parsers priority over the standard ones,
            // including the unknown catch-all.
            ParserCollection.Insert(0, messageParser);
            return this;
        }

        /// <summary>
        /// Tries to parse a specific NMEA sentence.
        /// </summary>
        public bool TryParse(ReadOnlySpan<byte> sentence, out NmeaMessage? message)
        {
            Span<char> charSpan = sentence.Length <= MaxMessageLength
                // Stack alloc limited to a few hundred bytes only
                ? stackalloc char[sentence.Length]
                // Must heap allocate
                : new char[sentence.Length];
            // Each byte maps to one char, so the char span needs exactly the byte count.
            Encoding.ASCII.GetChars(sentence, charSpan);
            return TryParse(charSpan, out message);
        }

        /// <summary>
        /// Tries to parse a specific NMEA sentence.
        /// </summary>
        public bool TryParse(ReadOnlySpan<char> sentence, out NmeaMessage? message)
        {
            message = null;
            // Only the first sentence in the input is parsed; text after it is ignored.
            return NmeaSentence.TryRead(sentence, out var nmeaSentence, out _) && TryParse(nmeaSentence, out message);
        }

        bool TryParse(NmeaSentence sentence, out NmeaMessage? nmeaMessage)
        {
            // A bad checksum rejects the sentence before any field is split or any parser runs.
            if (!sentence.IsChecksumValid)
            {
                nmeaMessage = null;
                return false;
            }

            // One range per field; the count comes from the commas counted when the sentence was
            // read.
            Span<Range> ranges = stackalloc Range[sentence.NumberOfFields];
            int fieldStart = 0;
            var sentenceContent = sentence.Content;

            int i;
            // Every field but the last ends at a comma, so IndexOf never returns -1 here. For
            // "GPGLL,a,b" the ranges are 0..5, 6..7 and 8..end.
            for (i = 0; i < sentence.NumberOfFields - 1; i++)
            {
                var comma = sentenceContent.IndexOf(',');
                ranges[i] = new Range(fieldStart, fieldStart + comma);
                var pastComma = comma + 1;
                sentenceContent = sentenceContent[pastComma..];
                fieldStart += pastComma;
            }
            // Special case handle the last (or checksum)
            ranges[i] = new Range(fieldStart, ^0);

            var fields = new SentenceReader(sentence.Content, ranges);
            var first = fields[0].AsSpan();
            if (!first.IsEmpty)
            {
                // Parsers are tried in list order, and a parser that returns null or throws lets
                // the next candidate try.
                foreach (var parser in ParserCollection)
                {
                    if (parser.CanUnderstand(first))
                    {
                        try
                        {
                            nmeaMessage = parser.Parse(ref fields);
                            if (nmeaMessage != null)
                                return true;
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }
                }
            }

            nmeaMessage = null;
            return false;
        }

        /// <summary>
        /// Create a <see cref="NmeaParser"/> with standard parsers.
        /// </summary>
        public static NmeaParser CreateDefault() => new NmeaParser(StandardParsers);

        /// <summary>
        /// Get the message type from the sentence.
        /// </summary>
        public static ReadOnlySpan<char> GetMessageType(ReadOnlySpan<char> msg)
        {
            // The '$' introducer is searched first, so in mixed text a '$' sentence wins over an
            // earlier '!' one.
            var index = msg.IndexOf('$');
            if (index < 0)
                index = msg.IndexOf('!');

            if (index < 0)
                return default;

            var messageSpan = msg[index..];
            var firstComma = messageSpan.IndexOf(',');
            // A comma right after the introducer, or none at all, means there is no type to
            // return.
            if (firstComma <= 1)
                return default;
            return messageSpan.Slice(1, firstComma - 1);
        }

        /// <summary>
        /// Order matters: the first parser that understands and parses a sentence wins.
        /// </summary>
        private static readonly IEnumerable<ISentenceParser> StandardParsers = new ISentenceParser[]
        {
            new GgaParser(),
            new RmcParser(),
            new GllParser(),
            new HdgParser(),
            new HdmParser(),
            new HdtParser(),
            new OsdParser(),
            new ZdaParser(),
            new VhwParser(),
            new VtgParser(),
            new VdParser(),
            // Always last - unknown message
            new UnknownParser(),
        };

        /// <summary>
        /// Parsers in this instance are shared by every caller; adding one here affects all users
        /// of Shared.
        /// </summary>
        public static NmeaParser Shared { get; } = CreateDefault();

        /// <summary>
        /// Validate an NMEA sentence, or partial sentence (pipeline)
        /// </summary>
        public static bool IsValid(ReadOnlySpan<char> sentence)
            => NmeaSentence.TryRead(sentence, out var nmeaSentence, out _) && nmeaSentence.IsChecksumValid;
    }
}
