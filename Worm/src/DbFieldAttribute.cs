/*
 * Marks a class member as mapped to a table column, carrying its column name, size, scale, flags
 * and optional SQL texts for insert, update and select. Every constructor chains down to the
 * seven-argument one. Any value left out becomes null for strings, -1 for size and scale, and
 * FieldFlags.None for flags.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Worm
{
    /// <summary>
    /// Represents a db field attribute object.
    /// </summary>
    public sealed class DbFieldAttribute : Attribute
    {
        /// <summary>
        /// -1 means not given; FieldDef.Size then falls back to the db type's default size.
        /// </summary>
        internal int Size;

        internal readonly int Scale;

        public FieldFlags Flags { get; set; }

        /// <summary>
        /// Named forms of the size, e.g. MaxLength = Int32.MaxValue for a long text column.
        /// </summary>
        public int MaxLength { get => Size; set => Size = value; }

        public int Length { get => Size; set => Size = value; }

        /// <summary>
        /// The column's value meaning "none" (e.g. "-1"), kept as text.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// May stay null; FieldDef.DbName returns it unchanged.
        /// </summary>
        internal string Name;

        /// <summary>
        /// Writable so that FieldDef can replace these texts at run time. A non-empty insert,
        /// update or select text makes FieldDef report the column as not insertable, not updatable
        /// or not creatable respectively.
        /// </summary>
        internal string InsertText;
        internal string UpdateText;
        internal string SelectText;

        public DbFieldAttribute() : this((string)null)
        {
        }

        public DbFieldAttribute(string name) : this(name, FieldFlags.None)
        {
        }

        public DbFieldAttribute(FieldFlags flags) : this(-1, flags)
        {
        }

        public DbFieldAttribute(FieldFlags flags, string onInvalid) : this(flags)
        {
            DefaultValue = onInvalid;
        }

        public DbFieldAttribute(int size) : this(size, -1)
        {
        }

        public DbFieldAttribute(int size, FieldFlags flags) : this(size, -1, flags)
        {
        }

        public DbFieldAttribute(int size, int scale) : this(size, scale, FieldFlags.None)
        {
        }

        public DbFieldAttribute(string name, FieldFlags flags) : this(name, -1, -1, flags, null, null, null)
        {
        }

        public DbFieldAttribute(int size, int scale, FieldFlags flags) : this(null, size, scale, flags, null, null, null)
        {
        }

        public DbFieldAttribute(string name, int size) : this(name, size, -1)
        {
        }

        /// <summary>
        /// Hands the three texts to the four-text overload with a null name.
        /// </summary>
        public DbFieldAttribute(string insertText, string updateText, string selectText) : this(null, insertText, updateText, selectText)
        {
        }

        public DbFieldAttribute(string name, int size, int scale) : this(name, size, scale, FieldFlags.None, null, null, null)
        {
        }

        public DbFieldAttribute(string name, int size, FieldFlags flags) : this(name, size, -1, flags, null, null, null)
        {
        }

        public DbFieldAttribute(string name, string insertText, string updateText, string selectText) : this(name, FieldFlags.None, insertText, updateText, selectText)
        {
        }

        /// <summary>
        /// Chains to the (name, size, flags, texts) overload with size -1, and that overload sets
        /// scale to -1.
        /// </summary>
        public DbFieldAttribute(FieldFlags flags, string insertText, string updateText, string selectText) : this(null, -1, flags, insertText, updateText, selectText)
        {
        }

        public DbFieldAttribute(string name, FieldFlags flags, string insertText, string updateText, string selectText) : this(name, -1, flags, insertText, updateText, selectText)
        {
        }

        public DbFieldAttribute(string name, int size, FieldFlags flags, string insertText, string updateText, string selectText) : this(name, size, -1, flags, insertText, updateText, selectText)
        {
        }

        public DbFieldAttribute(string name, int size, int scale, FieldFlags flags, string insertText, string updateText, string selectText)
        {
            Name = name;
            Size = size;
            Scale = scale;
            Flags = flags;
            InsertText = insertText;
            UpdateText = updateText;
            SelectText = selectText;
        }
    }

}
