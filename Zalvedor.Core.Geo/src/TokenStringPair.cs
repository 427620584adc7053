/*
 * Pairs one token kind with a single substitution string for it.
 */
namespace Zalvedor.Core.Geo
{
    using static CharacterSubstitutionTable;
    internal class TokenStringPair
    {
        public TokenType Token { get; set; }
        public string CharSub { get; set; }
    }
}
