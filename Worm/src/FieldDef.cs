/*
 * Adds schema operations for a single field, passing its column name to the adapter, plus a
 * readable description.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Worm.Provider;

namespace Worm
{
    /// <summary>
    /// Describes a mapped field of a db object
    /// </summary>
    public sealed partial class FieldDef
    {

        /// <summary>
        ///  rename field
        /// </summary>
        /// <param name="oldFieldName">
        /// The old field name.
        /// </param>
        /// <returns>
        /// Result of change field query
        /// </returns>
        public Result RenameFieldFrom(string oldFieldName)
        {
            // Renames the column oldFieldName to this field's current DbName.
            return Adapter.RenameField(oldFieldName, DbName);
        }

        /// <summary>
        /// Determines whether this instance is exists.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is exists; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists()
        {
            return Adapter.FieldExists(DbName);
        }

        public override string ToString()
        {
            // For example, property Age mapped to column age with Flags None gives "Age property
            // (age) [None]".
            return String.Format("{0} {1} ({2}) [{3}]",
                ClrName, IsProperty ? "property" : "field", DbName, Flags);
        }
    }
}
