/*
 * Binds a start-anchored RegexMatcher to the Token.Type it produces.
 */
namespace TORDAZA
{
    public class TokenDefinition
    {
        public readonly RegexMatcher Matcher;
        public readonly Token.Type TokenType;

        public TokenDefinition(string regex, Token.Type token)
        {
            Matcher = new RegexMatcher(regex);
            TokenType = token;
        }
    }
}
