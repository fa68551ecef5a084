/*
 * Exposes Forte attribute values as rows by building one SQL select that unpivots the columns of
 * each classification view into (ParentId, Owner, Definition, Value) rows. The static constructor
 * and Load both call InitCustomQuery, which installs that select on the adapter only while its
 * Select flag is unset. Get and Load then filter those rows by definition shortcut, parent id and
 * owner type. Definition is set by Get or looked up lazily, and it drives Type and the boolean
 * form of ValueText.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Worm;
using Worm.Features;

namespace Hydra.Forte
{
	/// <summary>
	/// Klasa obsługi atrybutów i dimensions elementów Forte.
	/// </summary>
	[DbTable]
	public sealed class ForteFeature : TypedValueObject<ForteFeature>, IFeature
	{
		/// <summary>
		/// Placeholders: {0} owner id, {1} cast column list, {2} bracketed shortcuts, {3} view name
		/// suffix, {4} parent key column; every row gets Id 1, and definitions A and B yield one
		/// row named A and one named B per parent.
		/// </summary>
		private const string SelFormat = "SELECT 1 AS Id, ParentId,{0} AS [Owner],Dim.Name AS Definition,Dim.Value AS Value FROM (SELECT {1} ,{4} AS ParentId FROM SSCommon.KL_VIEW_{3}) as tt UNPIVOT (Value FOR Name IN ({2})) AS Dim";
		private const string DefaultFkColumn = "Id";

		[DbField ( "Definition" )]
		public string Name {get;set;}

		/// <summary>
		/// Wskazuje na właściciela attrybutu.
		/// </summary>
		[DbField]
		public int ParentId {get;set;}

		/// <summary>
		/// Typ nadrzędnego elementu.
		/// </summary>
		[DbField ( "Owner" )]
		public int ParentType {get;set;}


		[DbField ( "Value" )]
		private string _valueText;

		private ForteFeatureDef _definition;
		/// <summary>
		/// Definicja wymiarowania elementu.
		/// UWAGA! Definicja zmiany mogą zaburzyć odczyt wartości.
		/// </summary>
		public ForteFeatureDef Definition
		{
			// Resolved from Name and ParentType unless Get already assigned the definition it
			// searched with.
			get { return _definition ?? (_definition = ForteFeatureDef.Get(Name, ParentType)); }
			set { _definition = value; }
		}

		static ForteFeature()
		{
			InitCustomQuery();
		}

		/// <summary>
		/// Wartość atrybutu.
		/// </summary>
		object IFeature.Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		/// <summary>
		/// Typ wartości atrybutu.
		/// </summary>
		public override Type Type
		{
			// Reading Type triggers the Definition lookup; the setter ignores its value.
			get { return Definition.ValueType; }
			set {}
		}

		/// <summary>
		/// Wartość atrybutu w postaci stringa.
		/// </summary>
		public override string ValueText
		{
			get
			{
				if ( Type == typeof( bool ) || Type == typeof( bool? ) )
				{
					if ( _valueText != null )
					{
						// Boolean values are stored as text: "1" gives "true", any other non-null
						// text gives "false".
						return _valueText == "1" ? "true" : "false";
					}
					return null;
				}

				return _valueText;
			}
			set { _valueText = value; }

		}

		/// <summary>
		/// Zwraca attribut o zdefiniowanym schemacie i obiekcie właścicielskim
		/// </summary>
		/// <param name="def">Schemat attrybutu.</param>
		/// <param name="obj">Obiekt właścicielski.</param>
		/// <returns>Attrybut.</returns>
		public static ForteFeature Get( ForteFeatureDef def, IFeaturable obj )
		{
			// The cache is checked first, so the database query runs only on a cache miss.
			var feature = GetCached( nf => nf.Name == def.Shortcut && nf.ParentId == obj.Id && nf.ParentType == def.ClasificationsDefId ) ??
						  Get((nf) => nf.Name == def.Shortcut && nf.ParentId == obj.Id && nf.ParentType == def.ClasificationsDefId);

			if ( feature != null )
				feature._definition = def;
			return feature;
			}

		private static string GenerateSelectQuery()
		{
			// The {0} after SELECT and the trailing {1} stay as placeholders in the stored query.
			return "SELECT{0} * FROM (" + string.Join( "\r\n UNION ", GetDefQueries() ) + " ) AS Dims {1}";
		}

		private static IEnumerable<string> GetDefQueries()
		{
			foreach ( HmClasification clasification in DbObject<HmClasification>.All().Load() )
			{
				var contrDefs = ForteFeatureDef.LoadByDefId( clasification.DefId );
				// Classifications without definitions are skipped, since an empty UNPIVOT column
				// list is invalid SQL.
				if (contrDefs.Any())
				{
					// Uses the classification's own integer key column when UseIntFK is set,
					// otherwise "Id".
					var fkName = clasification.UseIntFK ? clasification.FkColumnName : DefaultFkColumn;
					yield return GenerateSelectQuery(clasification.DefId, clasification.TableName,fkName, contrDefs);
				}
			}
		}

		private static string GenerateSelectQuery( int ownerId, string tableName,  string fkColumnName, DbSet<ForteFeatureDef> contrDefs )
		{
			return string.Format( SelFormat, ownerId,
								  string.Join( ",", contrDefs.Select( ( cd ) => "CAST(" + cd.FullName + " AS VARCHAR(100)) AS [" + cd.Shortcut + "]" ) ),
								  string.Join( ",", contrDefs.Select( ( cd ) => "[" + cd.Shortcut + "]" ) ), tableName, fkColumnName );
		}

		/// <summary>
		/// Zwraca atrybuty określonego typu i obiektu.
		/// </summary>
		/// <param name="obj">Obiekt właścicielski.</param>
		/// <param name="owner">Typ właściciela.</param>
		/// <returns>Set atrybutów.</returns>
		public static DbSet<ForteFeature> Load( IFeaturable obj, int owner )
		{
			InitCustomQuery();
			var defs = ForteFeatureDef.LoadByDefId(owner);

			// Returning early avoids an IN filter with no names.
			if(!defs.Any())
				return new DbSet<ForteFeature>();

			var names = defs.Select((def) => def.Shortcut );
			return WhereIn( (f ) => f.Name, names ).Where( (f ) => f.ParentId == obj.Id && f.ParentType == owner ).Load();
		}

		private static void InitCustomQuery()
		{
			// The flag makes the select be generated at most once per adapter.
			if ( ! ( ( Adapter.CustomQuery & QueryType.Select ) == QueryType.Select ) )
			{
				Adapter.SelectQuery = GenerateSelectQuery();
				Adapter.CustomQuery |= QueryType.Select;
			}
		}
	}
}
