/*
 * Base for records that point at any object through a stored type name and an object id, with the
 * target object itself supplied by the subclass.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Transactions;

namespace Worm
{
    /// <summary>
    /// Obiekt do wiele relacji typu 1:M, 1:1, 0:M, 0:1 dowolnych obiektów
    /// </summary>
    public abstract class ReferenceObject<T> : DbObject<T>
        where T : ReferenceObject<T>, new()
    {
        private Type _type;

        [DbField("Type", 100, FieldFlags.Indexed)]
        protected string TypeName { get; set; }

        public Type Type
        {
            // The resolved type is cached, so TypeName should change only through the Type setter,
            // which updates both values.
            get => _type ?? (_type = TypeResolver.ResolveType(TypeName));
            protected set
            {
                _type = value;
                TypeName = TypeResolver.ResolveName(_type);
            }
        }

        [DbField("ObjectId", FieldFlags.Indexed)]
        public int ObjectId { get; protected set; }

        public abstract IDbObject DbObject { get; protected set; }

    }
}
