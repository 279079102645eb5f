/*
 * String helpers for display text: ToTitleCase first splits PascalCase into space-separated words
 * using the precompiled word-part regex, then capitalises each word that is not already all
 * capitals; the other methods are small helpers for casing, emptiness, stripping separators,
 * searching and truncating.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZenmeTix.Extensions
{
	public static class StringExtensions
	{
		private static readonly Regex PascalCaseWordPartsRegex;

		static StringExtensions()
		{
			const string pascalCaseWordPartsRegexPattern = @"[\p{Lu}]?[\p{Ll}]+|[0-9]+[\p{Ll}]*|[\p{Lu}]+(?=[\p{Lu}][\p{Ll}]|[0-9]|\b)|[\p{Lo}]+";

			const RegexOptions CompiledAndIgnoreCaseRegexOption = RegexOptions.ExplicitCapture
																| RegexOptions.IgnorePatternWhitespace 
																| RegexOptions.Compiled;

			PascalCaseWordPartsRegex = new Regex(pascalCaseWordPartsRegexPattern, CompiledAndIgnoreCaseRegexOption);
		}

		public static string ToTitleCase(this string input)
		{
			var titleCase = FromPascalCase(input);

			// A word is a run of word or non-ASCII characters with an optional apostrophe and
			// trailing word characters, so "don't" is one word; matches are taken from the first
			// split string while the replacements build new strings.
			foreach (Match word in Regex.Matches(titleCase, @"(\w|[^\u0000-\u007F])+'?\w*"))
				if (!isAllCapitals(word.Value))
					titleCase = replaceWithTitleCase(word, titleCase);

			return titleCase;
		}

		private static string FromPascalCase(string input)
		{
			var humanized = string.Join(" ", PascalCaseWordPartsRegex.Matches(input).Cast<Match>().Select(match => match.Value.ToCharArray().All(char.IsUpper) && (match.Value.Length > 1 || (match.Index > 0 && input[match.Index - 1] == ' ') || match.Value == "I") ? match.Value : match.Value.ToLower()));

			return humanized.Length > 0 ? $"{char.ToUpper(humanized[0])}{humanized.Substring(1, humanized.Length - 1)}" : humanized;
		}


		/// <summary>
		/// Digits and apostrophes are not upper, so a word like "R2D2" is not treated as all
		/// capitals and becomes "R2d2".
		/// </summary>
		private static bool isAllCapitals(string input) { return input.ToCharArray().All(char.IsUpper); }

		private static string replaceWithTitleCase(Match word, string source)
		{
			string newValue = word.Value;
			// First character upper, the rest lowered, e.g. "hELLO" becomes "Hello".
			newValue = char.ToUpper(newValue[0])
				+ newValue.Remove(0, 1).ToLower();

			return source.Substring(0, word.Index)
				+ newValue + source.Substring(word.Index + word.Length);
		}

		/// <summary>
		/// Uppercases only the first character and leaves the rest unchanged, e.g. "hello World"
		/// becomes "Hello World"; an empty string stays empty.
		/// </summary>
		public static string ToSentenceCase(this string input)
		{
			// If input is less than two letters long, Left(1).ToUpper() is the same thing as input.ToUpper().
			if (input.Length >= 1)
				return input.Substring(0, 1).ToUpper() + input.Substring(1);

			return input.ToUpper();
		}

		public static bool IsNotNullOrEmpty(this string s)
		{
			return !string.IsNullOrEmpty(s);
		}

		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		/// <summary>
		/// Removes every hyphen and space, e.g. "Sign-in page" becomes "Signinpage".
		/// </summary>
		public static string DeHumanize(this string s)
		{
			return s.Replace("-","").Replace(" ","");
		}

		public static bool ContainsAny(this string s, IEnumerable<char> characters)
		{
			return s.IndexOfAny(characters.ToArray()) > -1;
		}

		/// <summary>
		/// Returns the first count characters, or the whole string when its length is at most
		/// count; a negative count makes Remove throw.
		/// </summary>
		public static string FirstN(this string s, int count)
		{
			int length = s.Length;
			if (length <= count) return s;
			int removeCount = length - count;
			return s.Remove(count, removeCount);
		}
	}
}
