/*
 * Splits a PascalCase or mixed string into words joined by spaces, keeping acronyms in capitals,
 * lowering the other words and then capitalising the first character; the word-part regex is built
 * once in the static constructor.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenmeTix.Extensions
{
    public static class FromPascalCaseExt
    {
        private static readonly Regex PascalCaseWordPartsRegex;

        static FromPascalCaseExt()
        {
            const string pascalCaseWordPartsRegexPattern = @"[\p{Lu}]?[\p{Ll}]+|[0-9]+[\p{Ll}]*|[\p{Lu}]+(?=[\p{Lu}][\p{Ll}]|[0-9]|\b)|[\p{Lo}]+";

            // Compiled is looked up by name and falls back to None when the enum has no such
            // member.
            var option = System.Enum.TryParse<RegexOptions>("Compiled", out var compiledOption) ? compiledOption : RegexOptions.None;

            var CompiledAndIgnoreCaseRegexOption = RegexOptions.ExplicitCapture
                                                                | RegexOptions.IgnorePatternWhitespace
                                                                | option;

            PascalCaseWordPartsRegex = new Regex(pascalCaseWordPartsRegexPattern, CompiledAndIgnoreCaseRegexOption);
        }

        public static string FromPascalCase(this string input)
        {
            // A match keeps its case only if all its characters are uppercase and it is longer
            // than one letter, follows a space, or is "I"; e.g. "HTMLPage" matches "HTML" (kept)
            // and "Page" (lowered), giving "HTML page".
            var humanized = string.Join(" ", PascalCaseWordPartsRegex.Matches(input).Cast<Match>().Select(match => match.Value.ToCharArray().All(char.IsUpper) && (match.Value.Length > 1 || (match.Index > 0 && input[match.Index - 1] == ' ') || match.Value == "I") ? match.Value : match.Value.ToLower()));

            // Only the first character is uppercased; an input with no matches gives back the
            // empty joined string.
            return humanized.Length > 0 ? $"{char.ToUpper(humanized[0])}{humanized.Substring(1, humanized.Length - 1)}" : humanized;
        }
    }
}
