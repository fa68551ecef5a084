/*
 * Maps a DbObject class to a table: its name (the class name when left null), a WHERE condition
 * that prefilters every query of the adapter (e.g. "typ=155"), and table flags.
 */
using System;

namespace Worm
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DbTableAttribute : Attribute
    {
        public DbTableAttribute() : this(null, null)
        {
        }

        public DbTableAttribute(string name) : this(name, null)
        {
        }

        public DbTableAttribute(TableFlags flags) : this(null, null, flags)
        {
        }

        public DbTableAttribute(string name, TableFlags flags) : this(name, null, flags)
        {
        }

        /// <summary>
        /// true marks the table read only.
        /// </summary>
        public DbTableAttribute(string name, bool readOnly) : this(name, null, readOnly ? TableFlags.ReadOnly : TableFlags.None)
        {
        }

        public DbTableAttribute(string name, string condition, TableFlags flags = TableFlags.None)
        {
            TableName = name;
            Criterion = condition;
            Flags = flags;
        }

        public string TableName { get; set; }

        /// <summary>
        /// SQL condition added to every WHERE of the table; null or empty for none.
        /// </summary>
        public string Criterion { get; set; }

        public TableFlags Flags { get; set; }
    }
}
