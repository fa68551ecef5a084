/*
 * Loads feature definitions through a custom query over active classification dimensions, with one
 * kind of row per dimension plus an extra row with a "_Shortcut" suffix for dimensions tied to an
 * element kind. Definitions are cached per classification definition id, so one query runs per id
 * and later lookups by shortcut search the cached set. The stored type name is mapped to a CLR
 * type, and CreateFeature makes a new, empty feature bound to an object and owner type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Worm;
using Worm.Features;

namespace Hydra.Forte
{
    /// <summary>
    /// Every row gets Id 1, so definitions are told apart by Shortcut and ClasificationsDefId
    /// rather than by Id. Dimensions with an element kind are typed as string and named with a
    /// "_Title" suffix.
    /// </summary>
    [DbCustomQuery(QueryType.Select, "SELECT{0} * FROM (" +
        "SELECT 1 AS Id, [Symbol] AS Shortcut,  ClasificationsDefId, " +
        "CASE WHEN ElementKindGuid IS NOT NULL THEN 'CDim_' + [Symbol] + '_Title' ELSE 'CDim_' + [Symbol] END AS FullName, " +
        "CASE WHEN ElementKindGuid IS NOT NULL THEN 'System.String, mscorlib' ELSE DimCLRType END AS [TypeName] " +
        "FROM SSCommon.STClasificationDims AS CD " +
        "INNER JOIN SSCommon.STDimensions AS D ON D.Id = CD.DimensionsId AND CD.DimActive = 1 " +
            "AND CD.ClasificationsDefId IN (SELECT ClasificationsDefId FROM SSCommon.STClasifications WHERE [Owner]= 'HMF') " +
        "UNION " +
        "SELECT 1 AS Id, [Symbol] + '_Shortcut' AS Shortcut,  ClasificationsDefId, " +
        "'CDim_' + [Symbol] + '_Shortcut' FullName, " +
        "'System.String, mscorlib' AS [TypeName] FROM SSCommon.STClasificationDims AS CD " +
        "INNER JOIN SSCommon.STDimensions AS D ON D.Id = CD.DimensionsId AND D.ElementKindGuid IS NOT NULL AND CD.DimActive = 1 " +
            "AND CD.ClasificationsDefId IN (SELECT ClasificationsDefId FROM SSCommon.STClasifications WHERE [Owner]= 'HMF') " +
        ") as tt {1}")]
    public class ForteFeatureDef : DbObject<ForteFeatureDef>, IFeatureDef
    {
        /// <summary>
        /// Only these seven names map to a type, and any other TypeName gives a null ValueType.
        /// Value types map to their nullable forms, so a feature value can hold null.
        /// </summary>
        readonly static Dictionary<string, Type> nativeTypeNames = new Dictionary<string, Type>
        {
            { "System.Boolean, mscorlib", typeof(bool?) },
            { "System.DateTime, mscorlib", typeof(DateTime?) },
            { "System.Int16, mscorlib", typeof(short?) },
            { "System.Int32, mscorlib", typeof(int?) },
            { "System.Int64, mscorlib", typeof(long?) },
            { "System.Decimal, mscorlib", typeof(decimal?) },
            { "System.String, mscorlib", typeof(string) },
        };
        /// <summary>
        /// The cache is keyed by classification definition id, and the definitions for an id are
        /// loaded with Where on the first Get for that id.
        /// </summary>
        readonly static ICacheLoad<int, DbSet<ForteFeatureDef>> _cache = new Cache<int, DbSet<ForteFeatureDef>>()
            .LoadItem(ownerType => Where(nfd => nfd.ClasificationsDefId == ownerType).Load());
        [DbField] public string Shortcut { get; set; }
        [DbField] public int ClasificationsDefId { get; set; }
        [DbField("FullName")] string _fullName;
        [DbField] protected string TypeName { get; set; }
        /// <summary>
        /// Spaces become "#"; for example, "CDim_Net price" becomes "CDim_Net#price".
        /// </summary>
        public string FullName { get { return _fullName.Replace(" ", "#"); } }
        public Type ValueType
        {
            get
            {
                Type result;
                    // Dictionary.TryGetValue throws ArgumentNullException if TypeName is null.
                    return (nativeTypeNames.TryGetValue(TypeName, out result)) ? result : null;
            }
            set { }
        }
        public static DbSet<ForteFeatureDef> LoadByDefId(int classDefId)
        {
            return _cache.Get(classDefId);
        }
        internal static ForteFeatureDef Get(string shortcut, int ownerType)
        {
            // Returns the first cached definition with the given shortcut, or null if there is
            // none.
            return _cache.Get(ownerType).FirstOrDefault(ff => ff.Shortcut == shortcut);
        }
        public ForteFeature CreateFeature(IFeaturable dbObject, int ownerType)
        {
            // The new feature starts with no value text and is only built here, not stored.
            return new ForteFeature
            {
                Definition = this,
                Name = Shortcut,
                ParentId = dbObject.Id,
                ParentType = ownerType,
                ValueText = null
            };
        }
    }
}
