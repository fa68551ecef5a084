/*
 * Replaces a generated query of the adapter by the given text. A select text holds {0} for the
 * TOP/LIMIT part and {1} for the joins, WHERE and ORDER BY, as the generated select does.
 */
using System;

namespace Worm
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DbCustomQueryAttribute : Attribute
    {
        public DbCustomQueryAttribute() : this(QueryType.Undefined, null)
        {
        }

        public DbCustomQueryAttribute(QueryType queryType, string text) : this(queryType, text, null)
        {
        }

        /// <summary>
        /// The callers pass null for the third text; it is not used.
        /// </summary>
        public DbCustomQueryAttribute(QueryType queryType, string text, string extraText)
        {
            QueryType = queryType;
            Text = text;
        }

        public QueryType QueryType { get; }

        public string Text { get; }
    }
}
