/*
 * Recognises the punctuation, prefixes and hemisphere letters of a written coordinate by mapping
 * each token kind to a list of accepted strings. The constructor starts from default lists and
 * appends alternatives chosen by the table type. GetToken tests one token kind at a position the
 * caller holds and moves that position past the matched text. GetNSEW tries the four hemisphere
 * letters through GetToken, so a parser walks the input by calling them in turn with the same
 * index.
 */
using System;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo
{
    public class CharacterSubstitutionTable
    {
        public enum TokenType { TokMinus = 0, TokDegree, TokMinute, TokSecond, TokDecimal, TokSpace, TokLatLonSep, TokAngleComponentSep, TokN, TokS, TokE, TokW, TokLatPrefix, TokLonPrefix }

        /// <summary>
        /// SubstitutionTable maps a token (e.g. '.' or ',') to a list of possible characters (e.g. "º", "°").
        /// The CharacterTableType determines the default contents of the substitution table: one token has
        /// more than one possible character.
        /// </summary>
        public Dictionary<TokenType, List<string>> SubstitutionTable = new Dictionary<TokenType, List<string>>()
        {
            { TokenType.TokDegree,  new() {Degrees} },
            { TokenType.TokDecimal, new() {MiddleDot} },
            { TokenType.TokMinute,  new() {Prime} },
            { TokenType.TokSecond,  new() {DoublePrime} },
            { TokenType.TokSpace,   new() {" "} },
            { TokenType.TokMinus,   new() {"-"} },
            { TokenType.TokLatLonSep, new() {" "} },
            { TokenType.TokAngleComponentSep, new() {" "} },
            { TokenType.TokN, new() {"N"} },
            { TokenType.TokE, new() {"E"} },
            { TokenType.TokW, new() {"W"} },
            { TokenType.TokS, new() {"S"} },
            { TokenType.TokLatPrefix, new() },
            { TokenType.TokLonPrefix, new() }
        };

        /// <summary>
        /// StrictUKHO keeps only the default lists, because the constructor extends them for the
        /// other two values alone.
        /// </summary>
        public enum CharacterTableType { AcceptsAnything = 0, StrictUKHO, Text }

        private const string MasculineOrdinalIndicator = "º";
        private const string Degrees = "°";
        private const string Bullet = "•"; 
        private const string MiddleDot = "·";
        private const string Prime = "′";
        private const string DoublePrime = "″";
        private const string AcuteAccent = "´";
        private const string RightSingleQuote = "’";
        private const string RightDoubleQuote = "”";
        private const string GreekTonos = "΄";

        public CharacterSubstitutionTable(CharacterTableType type)
        {
            // N.B. since we need the ability to add additional characters in any order
            // we just preload them. The cost is small and the logic is simpler.

            if (type == CharacterTableType.AcceptsAnything)
            {
                SubstitutionTable[TokenType.TokLatLonSep].AddRange(new List<string>() {",", "\n", "/", "- ", ".", "\t", ":"});
                SubstitutionTable[TokenType.TokDegree].Add(MasculineOrdinalIndicator);
                SubstitutionTable[TokenType.TokDecimal].AddRange(new List<string>() {".", ",", Bullet});
                SubstitutionTable[TokenType.TokMinute].AddRange(new List<string>() {"'", AcuteAccent, RightSingleQuote, GreekTonos});
                // A single "'" is also a minute symbol, so on input such as "''" whichever token
                // the caller tests first claims the first quote.
                SubstitutionTable[TokenType.TokSecond].AddRange(new List<string>() {"''", "\"", RightDoubleQuote, GreekTonos + GreekTonos, RightSingleQuote + RightSingleQuote});
                SubstitutionTable[TokenType.TokE].Add("Å");
                SubstitutionTable[TokenType.TokAngleComponentSep].Add("-");
                // Longer forms come before their own prefixes, so "Lat.:" consumes the colon
                // before "Lat." could match on its own; the longitude list is ordered the same
                // way.
                SubstitutionTable[TokenType.TokLatPrefix].AddRange(new List<string>() {"Sit. Lat.", "Lat.:", "Lat.", "S Lat."});
                SubstitutionTable[TokenType.TokLonPrefix].AddRange(new List<string>() {"Sit. Long.", "Long.:", "Long.", "S Long."});
            }

            if (type == CharacterTableType.Text)
            {                
                // With this table a comma counts as a space, and it is not added as a decimal
                // mark.
                SubstitutionTable[TokenType.TokSpace].Add(",");                
                SubstitutionTable[TokenType.TokMinute].Add("'");
                SubstitutionTable[TokenType.TokSecond].Add("\"");
                SubstitutionTable[TokenType.TokDecimal].Add(".");
            }        
        }

        public bool GetToken(TokenType expected, string inputString, ref int iterator)
        {
            // Substring throws when the index is past the end; at exactly the end the remainder is
            // empty and no token matches.
            var working = inputString.Substring(iterator);
            if (string.IsNullOrEmpty(working))
                return false;
            // Symbols are tried in list order and the first prefix match wins; an empty list, as
            // for the prefixes outside AcceptsAnything, never matches.
            foreach (var symbol in SubstitutionTable[expected])
                if (working.StartsWith(symbol))
                {
                    // Example: with AcceptsAnything, TokMinute on "12'30" at index 2 skips Prime,
                    // matches "'", and moves the index to 3.
                    iterator += symbol.Length;
                    return true;
                }
            return false;
        }

        public TokenType? GetNSEW(string inputString, ref int iterator)
        {
            // N is tried before S, E and W, and the index only moves when one of them matches.
            var tokenTypes = new List<TokenType>() {TokenType.TokN, TokenType.TokS, TokenType.TokE, TokenType.TokW };
            foreach (TokenType tokenType in tokenTypes)
                if (GetToken(tokenType, inputString, ref iterator))
                    return tokenType;
            return null;
        }
    }

}
