/*
 * Splits an SQL WHERE text into tokens for WhereParser: parentheses and commas, the operators
 * = <> != < <= > >= + - * /, 'quoted strings' (kept with their quotes, '' inside), numbers (a
 * minus sign after an operator, "(", "," or a keyword belongs to the number), parameters (@p0,
 * ?p0, :p0) and names, where a dotted name with [brackets], `backticks` or "quotes" stays one
 * token, e.g. [Manufacture].[Item].[Id].
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Worm.Expressions
{
    public sealed class Lexer
    {
        /// <summary>
        /// Words after which a leading minus belongs to a number rather than standing as an
        /// operator; they match in any letter case, so "and -1" gives "and" and "-1".
        /// </summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "AND", "OR", "NOT", "IS", "IN", "LIKE" };

        private readonly string _text;
        private List<string> _tokens;

        public Lexer(string text)
        {
            // A null text is read as empty, so Tokens yields no tokens instead of throwing.
            _text = text ?? "";
        }

        /// <summary>
        /// The text is scanned once, on the first read of Tokens; later reads return the same list.
        /// </summary>
        public IEnumerable<string> Tokens => _tokens ?? (_tokens = Scan());

        private List<string> Scan()
        {
            var tokens = new List<string>();
            // Each pass either skips one whitespace character or moves i past exactly one token,
            // so the substring from start to i is that token.
            var i = 0;
            while (i < _text.Length)
            {
                var c = _text[i];
                var start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                // The branches are tried in order. A '-' joins a number only when a digit follows
                // and an operand is expected: "x=-5" gives x, =, -5, but "x-5" gives x, -, 5. A
                // '<' also takes a following "=" or ">", and '>' or '!' a following "=".
                if (c == '(' || c == ')' || c == ',')
                    i++;
                else if (c == '\'')
                    i = ScanString(i);
                else if (char.IsDigit(c) || (c == '.' && IsDigitAt(i + 1)) || (c == '-' && IsDigitAt(i + 1) && IsOperandExpected(tokens)))
                    i = ScanNumber(i + 1);
                else if (c == '<' || c == '>' || c == '!')
                    i += i + 1 < _text.Length && (_text[i + 1] == '=' || (c == '<' && _text[i + 1] == '>')) ? 2 : 1;
                else if (c == '=' || c == '+' || c == '-' || c == '*' || c == '/')
                    i++;
                else if ((c == '@' || c == '?' || c == ':') && i + 1 < _text.Length && IsNameChar(_text[i + 1]))
                    i = ScanWord(i + 1);
                else
                    i = ScanName(i);
                tokens.Add(_text.Substring(start, i - start));
            }
            return tokens;
        }

        private bool IsDigitAt(int i) => i < _text.Length && char.IsDigit(_text[i]);

        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

        /// <summary>
        /// Only the last character of the previous token is tested, so two-character operators such
        /// as "&lt;=" or "!=" also count.
        /// </summary>
        private static bool IsOperandExpected(List<string> tokens)
        {
            if (tokens.Count == 0)
                return true;
            var last = tokens[tokens.Count - 1];
            return last == "(" || last == "," || Keywords.Contains(last) || "=<>!+-*/".IndexOf(last[last.Length - 1]) >= 0;
        }

        /// <summary>
        /// Returns the index just past the closing quote, so 'it''s' becomes one token of seven
        /// characters. A text that ends before the closing quote throws FormatException.
        /// </summary>
        private int ScanString(int i)
        {
            // Past the opening quote; a doubled quote is an escaped one.
            for (i++; i < _text.Length; i++)
            {
                if (_text[i] != '\'')
                    continue;
                if (i + 1 < _text.Length && _text[i + 1] == '\'')
                    i++;
                else
                    return i + 1;
            }
            throw new FormatException("Niezamknięty tekst w wyrażeniu: " + _text);
        }

        /// <summary>
        /// Takes any run of digits and dots without checking their order, so "1.2.3" stays one
        /// token.
        /// </summary>
        private int ScanNumber(int i)
        {
            while (i < _text.Length && (char.IsDigit(_text[i]) || _text[i] == '.'))
                i++;
            return i;
        }

        private int ScanWord(int i)
        {
            while (i < _text.Length && IsNameChar(_text[i]))
                i++;
            return i;
        }

        /// <summary>
        /// Each loop reads one name part: a [bracketed], `backticked` or "quoted" part up to its
        /// closing character, or a run of name characters. It goes on only while a dot is followed
        /// by another part. So "a.b" is one token, while in "a." the dot ends the name and becomes
        /// a token of its own.
        /// </summary>
        private int ScanName(int i)
        {
            while (true)
            {
                var c = _text[i];
                var close = c == '[' ? ']' : c == '`' || c == '"' ? c : '\0';
                if (close != '\0')
                {
                    var end = _text.IndexOf(close, i + 1);
                    if (end < 0)
                        throw new FormatException("Niezamknięta nazwa w wyrażeniu: " + _text);
                    i = end + 1;
                }
                else if (IsNameChar(c))
                    i = ScanWord(i);
                else
                    return i + 1; // any other single character stands alone
                if (i + 1 < _text.Length && _text[i] == '.' && (IsNameChar(_text[i + 1]) || "[`\"".IndexOf(_text[i + 1]) >= 0))
                    i++;
                else
                    return i;
            }
        }
    }
}
