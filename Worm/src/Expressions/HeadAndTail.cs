/*
 * An immutable view of a token list: its first token (null when empty) and the rest.
 */
using System.Collections.Generic;
using System.Linq;

namespace Worm.Expressions
{
    public struct HeadAndTail
    {
        private readonly string[] _tokens;
        private readonly int _start;

        public HeadAndTail(IEnumerable<string> tokens) : this(tokens?.ToArray() ?? new string[0], 0)
        {
        }

        private HeadAndTail(string[] tokens, int start)
        {
            _tokens = tokens;
            _start = start;
        }

        public string Head => _tokens != null && _start < _tokens.Length ? _tokens[_start] : null;

        public IEnumerable<string> Tail => _tokens == null ? Enumerable.Empty<string>() : _tokens.Skip(_start + 1);

        /// <summary>
        /// The token after the head, or null.
        /// </summary>
        public string PeekNext()
        {
            return _tokens != null && _start + 1 < _tokens.Length ? _tokens[_start + 1] : null;
        }

        /// <summary>
        /// The same list without its head.
        /// </summary>
        public HeadAndTail Decapitate()
        {
            return new HeadAndTail(_tokens, _start + 1);
        }
    }
}
