/*
 * Anchors a pattern at the text start; Match returns the matched prefix length, or 0 on failure or
 * an empty match.
 */
using System.Text.RegularExpressions;

namespace TORDAZA
{
    public class RegexMatcher
    {
        private readonly Regex regex;

        public RegexMatcher(string regex)
        {
            this.regex = new Regex(string.Format("^(?:{0})", regex));
        }

        public int Match(string text)
        {
            Match match = regex.Match(text);
            return match.Success ? match.Length : 0;
        }

        public override string ToString()
        {
            return regex.ToString();
        }
    }
}
