/*
 * String helpers used across the library: splitting that trims entries and drops blanks, uppercase
 * hex output, truncation with an ellipsis, splitting into lines, replacement with a chosen
 * comparison, SQL LIKE-style matching, capitalization, unique names, and filtering down to letters
 * and digits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Worm
{
    public static class StringExtension
    {
        public static IEnumerable<string> SplitNormal(this string value, char separator)
        {
            return value.SplitNormal(new[] {separator});
        }

        /// <summary>
        /// Null or empty input gives an empty sequence. Parts are trimmed and blank parts dropped,
        /// so " a, ,b " split on ',' gives "a" and "b".
        /// </summary>
        public static IEnumerable<string> SplitNormal(this string value, char[] separators)
        {
            return (!string.IsNullOrEmpty(value)
                ? value.Split(separators, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrEmpty(s))
                : Enumerable.Empty<string>());
        }

        public static string ToHexString(this byte[] bytes)
        {
            // Each byte becomes two uppercase hex characters, high nibble first, so 0x3F gives
            // "3F".
            var c = new char[bytes.Length << 1];
            var i = 0;
            for (var b = 0; b < bytes.Length; b++)
            {
                var bx = bytes[b];
                c[i++] = GetHexValue(bx >> 4);
                c[i++] = GetHexValue(bx & 0xF);
            }

            return new string(c);
        }

        /// <summary>
        /// Maps a nibble from 0 to 15 to '0'–'9' or 'A'–'F'.
        /// </summary>
        private static char GetHexValue(int i)
        {
            if (i >= 0xA)
                return (char) (i - 0xA + 'A');
            return (char) (i + '0');
        }

        public static string Ellipsis(this string text, int maxLength, string ellipsis = "…")
        {
            // The ellipsis counts toward maxLength. For "abcdefgh" with maxLength 5, the text is
            // cut to 4 characters and gives "abcd…", which is 5 characters long.
            return text == null || text.Length <= maxLength ? text : text.Truncate(maxLength - ellipsis.Length) + ellipsis;
        }

        /// <summary>
        /// Null or empty text yields nothing. A trailing delimiter yields a final empty line, so
        /// "a\r\nb\r\n" gives "a", "b" and "".
        /// </summary>
        public static IEnumerable<string> Lines(this string text, string delimiter = "\r\n")
        {
            if (string.IsNullOrEmpty(text))
                yield break;
            var lw = 0;
            while (true)
            {
                int end;
                if ((end = text.IndexOf(delimiter, lw)) >= 0)
                {
                    yield return text.Substring(lw, end - lw);
                    lw = end + delimiter.Length;
                }
                else
                {
                    yield return text.Substring(lw, text.Length - lw);
                    yield break;
                }
            }
        }

        public static string RemoveWhiteSpaces(this string text)
        {
            return new string(text.Where(ch => !char.IsWhiteSpace(ch)).ToArray());
        }

        public static string ReplaceFirst(this string text, string search, string replace)
        {
            if (text == null)
                return null;
            var pos = text.IndexOf(search);
            if (pos < 0)
                return text;
            // Only the first ordinal-position match found by IndexOf is replaced.
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Scans left to right and replaces non-overlapping matches. Searching continues after each
        /// replaced match, so replacement text is never searched again.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, System.StringComparison comparison)
        {
            var sb = new StringBuilder();

            var previousIndex = 0;
            var index = text.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(text.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = text.IndexOf(oldValue, index, comparison);
            }

            sb.Append(text.Substring(previousIndex));

            return sb.ToString();
        }

        /// <summary>
        /// % matches any run of characters, _ matches exactly one, and brackets form a character
        /// class. Matching is case-insensitive over the whole string, so "Report_2%" matches
        /// "report12abc".
        /// </summary>
        public static bool Like(this string input, string pattern)
        {
            // Turn the pattern into regex pattern, and match the whole string with ^$
            var regexPattern = "^" + Regex
                                   .Escape(pattern)
                                   .Replace("%", ".*?")
                                   .Replace("_", ".")
                                   .Replace("\\[", "[")
                                   .Replace("\\]", "]")
                                   .Replace("\\^", "^") +
                               "$";

            return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
        }

        public static bool Contains(this string text, string sub, System.StringComparison comparison)
        {
            // Null or empty text is never considered to contain anything, not even an empty sub.
            if (string.IsNullOrEmpty(text))
                return false;
            var pos = text.IndexOf(sub, comparison);
            return pos >= 0;
        }

        public static string Truncate(this string input, int maxLength)
        {
            if (input == null)
                return null;

            if (input.Length > maxLength)
            {
                return input.Substring(0, maxLength);
            }

            return input;
        }

        /// <summary>
        /// Whitespace and control characters mark word boundaries. The first other character after
        /// a boundary, or at the start, is uppercased, and later ones are lowercased when lowerTail
        /// is set. For example, "hELLO wORLD" becomes "Hello World".
        /// </summary>
        private static IEnumerable<char> CapitalizeInternal(this string input, bool lowerTail)
        {
            var need = true;
            foreach (var curr in input)
            {
                var isWhite = char.IsWhiteSpace(curr) || char.IsControl(curr);
                if (isWhite)
                {
                    yield return curr;
                }
                else if (need)
                {
                    yield return char.ToUpper(curr);
                }
                else
                {
                    yield return lowerTail ? char.ToLower(curr) : curr;
                }

                need = isWhite;
            }
        }

        public static string CapitalizeWords(this string input, bool lowerTail = true)
        {
            return new string(CapitalizeInternal(input, lowerTail).ToArray());
        }

        public static string CamelCase(this string input)
        {
            // The first word is capitalized too and boundary characters are removed, so "hello
            // world" gives "HelloWorld".
            return new string(CapitalizeInternal(input, true).Where(ch => !char.IsWhiteSpace(ch) && !char.IsControl(ch)).ToArray());
        }

        public static string GetUniqueName(this string prefix)
        {
            // Keeps only letters and digits from the prefix. The Guid's "N" format adds 32 hex
            // digits with no hyphens.
            prefix = string.IsNullOrEmpty(prefix) ? "noname" : new string(prefix.Where(char.IsLetterOrDigit).ToArray());
            return prefix + "_" + System.Guid.NewGuid().ToString("N");
        }

        public static int AsInt32(this string input, int @default = -1)
        {
            // Any string that cannot be parsed, including null, gives @default, which is -1 unless
            // one is passed.
            return int.TryParse(input, out var rez) ? rez : @default;
        }

        public static string RemoveUnsafeChars(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Keeps only characters that TypeHelper.IsBetween places within the ranges 0–9, A–Z or
            // a–z.
            return new string(input.Where(c =>
                TypeHelper.IsBetween(c, '0', '9') ||
                TypeHelper.IsBetween(c, 'A', 'Z') ||
                TypeHelper.IsBetween(c, 'a', 'z')
            ).ToArray());
        }
    }
}
