/*
 * Maps feature definitions from FeatureDefs, each naming an object table, a shortcut and a
 * FeatureTypeNumber, and turns them into CLR value types and new EnovaFeature instances. Native
 * types come from a fixed map, while Reference features resolve their target class by scanning
 * IEnovaObject subtypes for a matching DbTable name. Both the per-table definition arrays and the
 * resolved reference types sit in static dictionaries under locks, so they last for the process
 * and are shared by all threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.Db;
using Soneta.Types;
using Worm;
using Worm.Features;

namespace Hydra.Enova
{
    [DbTable("FeatureDefs", Flags = TableFlags.Versioning)]
    public sealed class EnovaFeatureDef : DbObject<EnovaFeatureDef>, IFeatureDef
    {
        [DbField("TableName")]
        public string ObjectTypeName { get; set; }
        [DbField("Name")]
        public string Shortcut { get; set; }
        [DbField]
        public string Description { get; set; }
        [DbField("TypeInformation", FieldFlags.NullValueCanBeOnDatabaseOnly)]
        public string ReferenceTypeName { get; set; } // pole używane w konstruktorach typów Reference, Array, ...
        [DbField]
        public FeatureTypeNumber TypeNumber { get; set; }

        /// <summary>
        /// Reference features get a mapped class; every other number is looked up in the native
        /// map, where a number not listed would throw KeyNotFoundException. The setter ignores
        /// assignments.
        /// </summary>
        public Type ValueType
        {
            get => TypeNumber == FeatureTypeNumber.Reference ? GetEnovaObjectType() : __nativeTypeNames[TypeNumber];
            set { }
        }

        private Type GetEnovaObjectType()
        {
            // The lock makes the lookup and the Add one step, so two threads resolving the same
            // name cannot both add it.
            lock (__typeTableNames)
            {
                if (__typeTableNames.TryGetValue(ReferenceTypeName, out Type result))
                {
                    return result;
                }
                // Takes the first subtype whose DbTable name equals ReferenceTypeName. If none
                // matches, IEnovaObject itself is cached as the answer, and later calls for that
                // name return it too.
                Type type = TypeResolver.GetSubTypes(typeof(IEnovaObject))
                    .FirstOrDefault(t => t.GetAttribute<DbTableAttribute>().TableName == ReferenceTypeName) ?? typeof(IEnovaObject);
                __typeTableNames.Add(ReferenceTypeName, type);
                return type;
            }
        }

        private static readonly Dictionary<string, EnovaFeatureDef[]> __typeDefsCache = new Dictionary<string, EnovaFeatureDef[]>();
        private static readonly Dictionary<string, Type> __typeTableNames = new Dictionary<string, Type>();
        /// <summary>
        /// Several numbers, among them Time, Currency and Array, are carried as strings. The
        /// Reference entry is never read by ValueType, which handles Reference before using this
        /// map.
        /// </summary>
        private static readonly Dictionary<FeatureTypeNumber, Type> __nativeTypeNames = new Dictionary<FeatureTypeNumber, Type>
        {
            {FeatureTypeNumber.Int,             typeof(int?)},
            {FeatureTypeNumber.Bool,            typeof(bool?)},
            {FeatureTypeNumber.String,          typeof(string)},
            {FeatureTypeNumber.Decimal,         typeof(decimal?)},
            {FeatureTypeNumber.Double,          typeof(double?)},
            {FeatureTypeNumber.Date,            typeof(DateTime?)},
            {FeatureTypeNumber.Time,            typeof(string)},
            {FeatureTypeNumber.FromTo,          typeof(string)},
            {FeatureTypeNumber.Fraction,        typeof(string)},
            {FeatureTypeNumber.Currency,        typeof(string)},
            {FeatureTypeNumber.Percent,         typeof(decimal?)},
            {FeatureTypeNumber.DoubleCy,        typeof(string)},
            {FeatureTypeNumber.YearMonth,       typeof(string)},
            {FeatureTypeNumber.Reference,       typeof(int?)},
            {FeatureTypeNumber.Array,           typeof(string)},
            {FeatureTypeNumber.Tree,            typeof(string)},
            {FeatureTypeNumber.ArrayOfTrees,    typeof(string)},
            {FeatureTypeNumber.TimeSec,         typeof(string)},
            {FeatureTypeNumber.Amount,          typeof(string)},
        };

        /// <summary>
        /// Each table's definitions are queried once and the array is reused afterwards. An empty
        /// result is cached as well, and definitions added to the database later are not seen.
        /// </summary>
        internal static EnovaFeatureDef[] LoadDefs(string typeName)
        {
            lock (__typeDefsCache)
            {
                if (__typeDefsCache.TryGetValue(typeName, out EnovaFeatureDef[] result))
                {
                    return result;
                }
                result = Where(efd => efd.ObjectTypeName == typeName).AsEnumerable().ToArray();
                __typeDefsCache.Add(typeName, result);
                return result;
            }
        }

        /// <summary>
        /// Checks the cache first, then the database, with the same exact matches on table name and
        /// shortcut.
        /// </summary>
        public static EnovaFeatureDef GetDef(string shortcut, string typeName)
        {
            return GetCached(fd => fd.ObjectTypeName == typeName && fd.Shortcut == shortcut) ?? Get(efd => efd.ObjectTypeName == typeName && efd.Shortcut == shortcut);
        }

        /// <summary>
        /// Builds an unsaved feature bound to this definition and to the owner's Id and object
        /// name, with no value yet.
        /// </summary>
        public EnovaFeature CreateFeature(IEnovaObject dbObject) => new EnovaFeature
        {
            Definition = this,
            Name = Shortcut,
            ParentId = dbObject.Id,
            ParentType = dbObject.EnovaObjectName,
            ValueText = null,
        };
    }
}
