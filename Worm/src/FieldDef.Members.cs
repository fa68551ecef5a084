/*
 * Declares the state of one mapped member: its adapter, attribute and reflection info, whether it
 * can be read and written, its types, and booleans derived from its flags in the constructor.
 * Setting DbTypeProp also fixes DefaultValue, so DbTypeProp has to be assigned before DefaultValue
 * is read.
 */
using Worm.Provider;
using System;
using System.Reflection;

namespace Worm
{
    public sealed partial class FieldDef
    {
        public readonly TableAdapter Adapter;
        public readonly DbFieldAttribute DbFieldAttribute;
        public readonly MemberInfo MemberInfo;
        public readonly bool IsProperty;
        public readonly bool IsGetable;
        public readonly bool IsSetable;

        private DbTypeProperties _dbTypeProp;
        /// <summary>
        /// Holds one MemberAccessor, built on the first generic access for the object type used
        /// then.
        /// </summary>
        private MemberAccessor properyExpression;

        /// <summary>
        /// DbOrdinal (query order) for schema
        /// </summary>
        internal int DbOrdinal;

        public DbTypeProperties DbTypeProp
        {
            get
            {
                return _dbTypeProp;
            }
            internal set
            {
                // A nullable member gets the CLR default: a new instance for value types (0 for
                // int), null for reference types. A non-nullable member takes
                // DbTypeProp.DefaultNonNullValue.
                _dbTypeProp = value;
                Type t = Type;
                DefaultValue =
                    IsNullable ?
                        t.IsValueType
                            ? (Activator.CreateInstance(t))
                            : null
                        : DbTypeProp.DefaultNonNullValue;
            }
        }

        /// <summary>
        /// Field DB type (as should be recieved from database)
        /// </summary>
        internal Type DbType;

        /// <summary>
        /// Field CLR type
        /// </summary>
        public readonly Type Type;

        public readonly bool IsEnum;

        public readonly bool IsIdentity;

        public readonly bool IsUnique;

        public readonly bool IsIndexed;

        /// <summary>
        /// Read by the DbTypeProp setter and by the generic setter before it writes a null.
        /// </summary>
        public readonly bool IsNullable;

        public readonly bool IsClearable;

        public readonly bool IsRequired;
    }

}
