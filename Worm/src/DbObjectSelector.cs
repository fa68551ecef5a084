/*
 * Builds a SQL WHERE clause for one table type step by step, collecting parameter values in
 * Parameters and, where it can, an equivalent LINQ predicate for filtering objects in memory. The
 * Where, WhereIn, And, Or and paren methods append to WhereBuilder, while _and and _lparen record
 * whether a connector or an open paren was just written, so typed clauses get their AND added
 * once. Terminal methods such as Get, Load, Count, Delete, AsEnumerable and the scalar helpers
 * hand the selector to the TableAdapter or its provider. SelectorEnumerable streams rows through a
 * reader opened on the first MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Worm.Expressions;
using Worm.Provider;

namespace Worm
{
	/// <summary>
	/// Umożliwia formatowanie i buforowanie zapytań SQL dla określonego typu T
	/// </summary>
	/// <typeparam name="T">Typ DbObject</typeparam>
	public sealed class DbObjectSelector<T> : IDbObjectCommand<T> where T : DbObject<T>, new()
	{
		#region Fields
		/// <summary>
		/// True right after And() wrote its connector; None() reads it to decide IsEmpty.
		/// </summary>
		private bool _and;
		internal Action<T> _onLoad;

		internal readonly StringBuilder WhereBuilder = new StringBuilder();
		internal Dictionary<string, string> Joins;
		private Expression<Func<T, bool>> _predicate;
		private Func<T, bool> _compiledPredicate;

		/// <summary>
		/// True at the start and after '(' or a connector; And and Or write nothing while it is
		/// set.
		/// </summary>
		private bool _lparen = true;
		private List<Action<T>> _onAddActions;
		#endregion

		#region Properties
		/// <summary>
		/// Caps how many rows the enumerator reads; the default Int32.MaxValue sets no cap.
		/// </summary>
		public int Limit { get; private set; } = Int32.MaxValue;
		/// <summary>
		/// Stays true until a clause is appended; an empty selector enumerates nothing without
		/// opening a connection.
		/// </summary>
		public bool IsEmpty { get; private set; } = true;

		public DbObjectSelector(TableAdapter<T> adapter)
		{
			Parameters = new DbParameters();
			Adapter = adapter;
		}

		public DbParameters Parameters { get; private set; }
		public TableAdapter<T> Adapter { get; private set; }
		public string WhereText => WhereBuilder.ToString();
		/// <summary>
		/// Join clauses are joined with spaces in the dictionary's enumeration order; null when no
		/// join was added.
		/// </summary>
		public string JoinText => Joins == null ? null : String.Join(" ", Joins.Select(i => i.Value));
		public string PrefilteredWhereText => Adapter.FilterWhere(WhereText);
		public string WhereTextWithValues => Adapter.Provider.FormatWhere(WhereText, Parameters);
		public string OrderByText { get; private set; }

		public Expression<Func<T, bool>> Predicate
		{
			// With no predicate held, WhereParser rebuilds one from the accumulated text, and it
			// is kept until the next append clears it.
			get { return _predicate ?? (_predicate = new WhereParser<T>().Parse(this)); }
			private set
			{
				_predicate = value;
				_compiledPredicate = null;
			}
		}

		public Func<T, bool> CompiledPredicate
		{
			get
			{
				if (_compiledPredicate != null)
					return _compiledPredicate;
				if (Predicate == null)
					return null;

				// Compiled once and reused until Predicate is reset; null when no predicate can be
				// produced.
				return _compiledPredicate = Predicate.Compile();
			}
		}
		#endregion

		public string AddParameter(object value, Type type)
		{
			// A collection other than string becomes one parameter per element. For example, {3,4}
			// with two parameters already present yields "p2,p3". The element type comes from the
			// first generic argument or the array element type.
			if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
			{
				var subType = type.IsGenericType ? type.GetGenericArguments()[0] : type.GetElementType();
				return String.Join(",", Parameters.AddAndGetNames((IEnumerable)value, subType));
			}

			if (type == typeof(Type))
			{
				// A Type is stored as its resolved name string.
				value = TypeResolver.ResolveName((Type)value);
				type = typeof(string);
			}

			return Parameters.AddAndGetName(value, type);
		}
		public TypedValue GetParameter(string key)
		{
			// Parameters are stored without the provider's prefix, so it is trimmed before the
			// lookup.
			return Parameters[key.TrimStart(Adapter.Provider.ParameterPrefix)];
		}

		public bool? IsMatch(IDbObject dbObject)
		{
			return IsMatch((T)dbObject);
		}

		public bool? IsMatch(T dbObject)
		{
			// Null means the match cannot be decided in memory: there is no object or no
			// predicate.
			if (dbObject == null || CompiledPredicate == null)
				return null;

			return CompiledPredicate(dbObject);
		}

		private void Append(string value)
		{
			// Any raw text append drops the held predicate, so it is parsed again from the full
			// text on demand.
			Predicate = null;

			WhereBuilder.Append(value);
			_lparen = _and = false;
		}
		private void AppendFormat(string format, params object[] args)
		{
			Predicate = null;

			WhereBuilder.AppendFormat(format, args);
			_lparen = _and = false;
		}

		IDbObjectSelector IDbObjectSelector.LParen()
		{
			return LParen();
		}

		public DbObjectSelector<T> None()
		{
			Predicate = null;

			// (0=1) matches nothing. Right after an And, the whole conjunction can match nothing,
			// so IsEmpty becomes true; otherwise, for example after an Or, IsEmpty is left as it
			// was.
			WhereBuilder.Append("(0=1)");
			_lparen = false;

			// if we're inside a conjunction, skip
			if (_and)
			{
				// skip
				IsEmpty = true;
			}
			_and = false;

			return this;
		}

		IDbObjectCommand IDbObjectSelector.None()
		{
			return None();
		}

		public DbObjectSelector<T> All()
		{
			Predicate = null;

			// (0=0) matches every row and marks the selector non-empty.
			WhereBuilder.Append("(0=0)");
			_lparen = _and = false;
			IsEmpty = false;

			return this;
		}

		IDbObjectCommand IDbObjectSelector.All()
		{
			return All();
		}

		IDbObjectCommand IDbObjectCommand.Where(string predicate)
		{
			return Where(predicate);
		}

		IDbObjectCommand IDbObjectCommand.And()
		{
			return And();
		}

		// Mini-DSL dla uproszczonego where
		public IDbObjectCommand<T> Where(string where)
		{
			Append(where);
			IsEmpty = false;

			return this;
		}

		public IDbObjectCommand<T> Where(string where, params object[] args)
		{
			AppendFormat(where, args);
			IsEmpty = false;

			return this;
		}

		// Typowane wyrażenia
		public DbObjectSelector<T> Where(Expression<Func<T, bool>> predicate)
		{
			// A typed clause is ANDed to what came before; And() writes nothing when the text is
			// empty or ends with '(' or a connector.
			if (!_and)
				And();

			// A null predicate adds a match-all clause.
			if (predicate == null)
				return All();

			var expressor = new WhereExpressor<T>(this, predicate);
			// Only a first clause can stand as the predicate; after any other clause (also a text or
			// IN one, which leaves _predicate null) the predicate is parsed from the whole text.
			_predicate = WhereBuilder.Length == 0 ? predicate : null;

			expressor.Evaluate();

			_lparen = false;
			_and = false;
			IsEmpty = false;

			return this;
		}

		public IDbObjectCommand Where(Expression predicate)
		{
			return Where((Expression<Func<T, bool>>)predicate);
		}

		// Predykat skonstruowany na podstawie wybranego pola i wartości
		public DbObjectSelector<T> Where(FieldDef field, object value)
		{
			return Where(CreateFieldEqualsPredicate(field, value));
		}

		IDbObjectCommand IDbObjectSelector.Where(FieldDef field, object value)
		{
			return Where(field, value);
		}

		static Expression<Func<T, bool>> CreateFieldEqualsPredicate(FieldDef field, object value)
		{
			var t = Expression.Parameter(typeof(T), "a");
			// The member access is a property or a field as FieldDef says. The value is converted
			// to field.Type first because Expression.Equal needs operands of the same type.
			var member = field.IsProperty ? Expression.Property(t, (PropertyInfo)field.MemberInfo) : Expression.Field(t, (FieldInfo)field.MemberInfo);
			var constant = Expression.Constant(TypeHelper.ChangeType(value, field.Type), field.Type);

			return Expression.Lambda<Func<T, bool>>(Expression.Equal(member, constant), t);
		}

		// Where IN
		public DbObjectSelector<T> WhereIn<TVal>(Expression<Func<T, TVal>> field, IEnumerable<TVal> values)
		{
			if (!_and)
				And();

			// An empty list would give IN (), so a match-nothing clause is written instead.
			if (values == null || !values.Any())
				return None();

			return Where(field, "IN", values);
		}

		public DbObjectSelector<T> WhereNotIn<TVal>(Expression<Func<T, TVal>> field, IEnumerable<TVal> values)
		{
			if (!_and)
				And();

			// NOT IN an empty list excludes nothing, so a match-all clause is written.
			if (values == null || !values.Any())
				return All();

			return Where(field, "NOT IN", values);
		}

		private DbObjectSelector<T> Where<TVal>(Expression<Func<T, TVal>> field, string oper, IEnumerable<TVal> values)
		{
			if (!_and)
				And();

			// Values are written inline through the provider's FormatValue rather than added to
			// Parameters, for example "(col IN (a,b))", where a and b are the provider's literal
			// forms.
			AppendFormat("({0} {1} ({2}))", Adapter.GetDbFieldName(field), oper, String.Join(",", values.Select(value => Adapter.Provider.FormatValue(value))));
			IsEmpty = false;

			return this;
		}

		// TOP limit
		public DbObjectSelector<T> Top(int limit)
		{
			Limit = limit;
			return this;
		}

		IDbObjectCommand IDbObjectCommand.Top(int limit)
		{
			return Top(limit);
		}

		// Sortowanie
		IDbObjectCommand IDbObjectCommand.OrderBy(string field)
		{
			return OrderBy(field);
		}

		public DbObjectSelector<T> OrderBy(string field)
		{
			// Fields accumulate comma-separated in call order: OrderBy("A") then OrderByDesc("B")
			// gives "A,B DESC".
			if(String.IsNullOrEmpty(OrderByText))
				OrderByText = field;
			else
				OrderByText += "," + field;

			return this;
		}

		public DbObjectSelector<T> OrderByDesc(string field)
		{
			return OrderBy(field + " DESC");
		}

		public DbObjectSelector<T> OrderBy<TVal>(Expression<Func<T, TVal>> field)
		{
			return OrderBy(Adapter.GetDbFieldName(field));
		}

		public DbObjectSelector<T> OrderByDesc<TVal>(Expression<Func<T, TVal>> field)
		{
			return OrderBy(Adapter.GetDbFieldName(field) + " DESC");
		}

		// Pobranie obiektu
		public T Get()
		{
			// a row not found gives null without asking the empty object for its id (a computed
			// id, like an ERP feature's, needs its fields)
			var dbo = new T();
			return Adapter.Load(dbo, this) && !dbo.IsNew ? dbo : null;
		}

		public T FirstOrDefault()
		{
			return Get();
		}

		IDbObject IDbObjectCommand.Get()
		{
			return Get();
		}

		public T GetOrCreate()
		{
			var dbo = new T();
			// The Load result is ignored, so the fresh object is returned whether or not a row was
			// loaded.
			Adapter.Load(dbo, this);

			return dbo;
		}

		IDbObject IDbObjectCommand.GetOrCreate()
		{
			return GetOrCreate();
		}

		public T GetCached()
		{
			// Matches cached objects with CompiledPredicate and returns the found object's
			// Clone(), or null when nothing matches.
			return ((DbObject<T>)Adapter.Cache.GetObject(CompiledPredicate))?.Clone(); // pobiera obiekt wg w/w predykatu
		}

		IDbObject IDbObjectCommand.GetCached()
		{
			return GetCached();
		}

		public T GetCachedOrGet()
		{
			// The database is queried only when the cache gives null.
			return GetCached() ?? Get();
		}

		IDbSet IDbObjectCommand.Load()
		{
			return Load();
		}

		Array IDbObjectCommand.ToArray()
		{
			return AsEnumerable().ToArray();
		}

		public DbObjectSelector<T> OnLoad(Action<T> onLoad)
		{
			// A later call replaces the earlier handler.
			_onLoad = onLoad;
			return this;
		}

		public DbSet<T> Load()
		{
			var set = CreateSet();
			// The adapter fills a new DbSet tied to this selector with the matching rows.
			Adapter.Load(set, this);
			return set;
		}

		IEnumerable IDbObjectCommand.AsEnumerable()
		{
			return AsEnumerable();
		}

		public IEnumerable<T> AsEnumerable()
		{
			// Each call creates a new enumerable, and its enumerator can run only once.
			return new SelectorEnumerable<T>(this);
		}

		public IQueryable<T> AsQueryable()
		{
			return DbObject<T>.Query().Where(Predicate);
		}

		IDbSet IDbObjectCommand.LoadCached()
		{
			return LoadCached();
		}

		public DbSet<T> LoadCached()
		{
			// Like GetCached, but for every matching cached object, each cloned and wrapped in a
			// DbSet tied to this selector.
			return new DbSet<T>(Adapter.Cache.GetObjects(CompiledPredicate).Select(c => ((DbObject<T>)c).Clone()), this); // pobiera obiekty wg w/w predykatu
		}

		// Zwraca liczbę obiektów
		public int Count()
		{
			// The provider evaluates COUNT(*) under this selector's WHERE and joins.
			return this.GetScalar<int>("COUNT(*)");
		}

		// Czy dany spełniający selektor obiekt istnieje
		public bool Any()
		{
			// Top is applied to a copy, so this selector's limit stays as it was.
			return Copy().Top(1).Count() > 0;
		}

		// Czy istnieje obiekt spełniający dany predykat
		public bool Any(Expression<Func<T, bool>> predicate)
		{
			return Copy().Where(predicate).Top(1).Count() > 0;
		}

		// Kopia do sprawdzenia z limitem lub dodatkowym warunkiem; ten selektor zostaje bez zmian
		private DbObjectSelector<T> Copy()
		{
			// Parameters and Joins go into new collections, so clauses added to the copy leave
			// this selector untouched. OrderByText, Limit, _onLoad and _onAddActions are not
			// carried over.
			var copy = new DbObjectSelector<T>(Adapter)
			{
				Parameters = new DbParameters(Parameters),
				Joins = Joins == null ? null : new Dictionary<string, string>(Joins),
				IsEmpty = IsEmpty,
				_predicate = _predicate,
				_and = _and,
				_lparen = _lparen
			};
			copy.WhereBuilder.Append(WhereBuilder);
			return copy;
		}

		// Zwraca sumę wartości
		public TVal Sum<TVal>(Expression<Func<T, TVal>> field)
		{
			return this.GetFunctionScalar("SUM", field);
		}
		// Zwraca maksymalną wartość
		public TVal Max<TVal>(Expression<Func<T, TVal>> field)
		{
			return this.GetFunctionScalar("MAX", field);
		}
		// Zwraca minimalną wartość
		public TVal Min<TVal>(Expression<Func<T, TVal>> field)
		{
			return this.GetFunctionScalar("MIN", field);
		}

		public TVal GetScalar<TVal>(Expression<Func<T, TVal>> field)
		{
			return this.GetScalar<TVal>(Adapter.GetDbFieldName(field));
		}

		public List<TVal> GetVector<TVal>(Expression<Func<T, TVal>> field)
		{
			return this.GetVector<TVal>(Adapter.GetDbFieldName(field));
		}

		public TVal GetScalar<TVal>(string function)
		{
			return Adapter.Provider.GetScalar<T, TVal>(function, this);
		}

		public List<TVal> GetVector<TVal>(string function)
		{
			return Adapter.Provider.GetVector<T, TVal>(function, this);
		}

		private TVal GetFunctionScalar<TVal>(string function, Expression<Func<T, TVal>> field)
		{
			// For example, Sum(x => x.Amount) asks the provider for "SUM(" + the column name +
			// ")".
			return GetScalar<TVal>(function + "(" + Adapter.GetDbFieldName(field) + ")");
		}
		// Tworzy obiekt typu DbSet dla wybranych elementów
		public DbSet<T> CreateSet()
		{
			return new DbSet<T>(this);
		}

		IDbSet IDbObjectCommand.CreateSet()
		{
			return CreateSet();
		}

		// Usuwanie z tabeli
		public int Delete()
		{
			return Adapter.Delete(this);
		}

		public Result Add(T dbObject)
		{
			// Each OnAdd action runs on the object, in registration order, before it is saved.
			if(_onAddActions != null)
				foreach (var actionOnAdd in _onAddActions)
					actionOnAdd(dbObject);
			
			return dbObject.Save();
		}

		public Result AddRange(IEnumerable<T> dbObjects)
		{
			var result = new Result();

			// Every save's Result is appended to one Result; the loop does not stop when one save
			// fails.
			foreach (var dbObject in dbObjects)
				result.Append(Add(dbObject));

			return result;
		}

		public DbObjectSelector<T> OnAdd(Action<T> action)
		{
			if (_onAddActions == null)
				_onAddActions = new List<Action<T>>();

			_onAddActions.Add(action);

			return this;
		}

		public DbObjectSelector<T> And()
		{
			// No AND is written at the start or right after '(' or another connector, so calling
			// And() twice writes it once.
			if (WhereBuilder.Length > 0 && !_lparen)
			{
				WhereBuilder.Append(" AND ");
				_lparen = _and = true;
			}

			return this;
		}
		public DbObjectSelector<T> Or()
		{
			if (WhereBuilder.Length > 0 && !_lparen)
			{
				WhereBuilder.Append(" OR ");
				// Or leaves _and false, so a None() after it does not change IsEmpty.
				_lparen = true;
			}
			return this;
		}
		public DbObjectSelector<T> LParen()
		{
			WhereBuilder.Append('(');
			_lparen = true;
			return this;
		}
		public IDbObjectCommand<T> RParen()
		{
			WhereBuilder.Append(')');
			// Clearing _lparen lets the next And or Or write its connector after the group.
			_lparen = false;
			return this;
		}

		public override string ToString()
		{
			// Each parameter name is replaced once by its formatted value, and the result is
			// prefixed with the table name.
			var statement = DbProvider.JoinWhereQuery<T>(this) + DbProvider.OrderByQuery<T>(this);

			var provider = Adapter.Provider;
			foreach (var parameter in Parameters)
			{
				var value = parameter.Value;
				statement = statement.ReplaceFirst(provider.ParameterName(parameter.Key), provider.FormatValue(value.Value));
			}

			return Adapter.TableName + " " + statement.TrimStart();
		}
	}

	/// <summary>
	/// The enumerator is created once and kept. For a non-empty selector, a second pass gets the
	/// same disposed enumerator, whose MoveNext throws.
	/// </summary>
	internal sealed class SelectorEnumerable<T> : IEnumerable<T> where T : DbObject<T>, new()
	{
		private readonly DbObjectSelector<T> selector;
		private IEnumerator<T> enumerator;

		public SelectorEnumerable(DbObjectSelector<T> selector)
		{
			this.selector = selector;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return enumerator ?? (enumerator = selector.IsEmpty ? Enumerable.Empty<T>().GetEnumerator() : new DbEnumerator(selector));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private sealed class DbEnumerator : IEnumerator<T>
		{
			private readonly DbObjectSelector<T> selector;
			/// <summary>
			/// Counts down from Limit, so at most Limit rows are read.
			/// </summary>
			private int itemsToRead;

			private WormConnection connection;
			private DbCommand command;
			private DbDataReader reader;
			private bool isDisposed;

			public DbEnumerator(DbObjectSelector<T> selector)
			{
				this.selector = selector;
			}

			public T Current
			{
				get;
				private set;
			}

			object IEnumerator.Current => Current;

			public bool MoveNext()
			{
				if (isDisposed)
					throw new ObjectDisposedException("DbEnumerator", "Można wyliczać tylko raz");
				
				// When Factory.Progress reports Cancel, the enumeration ends and the reader,
				// command and connection are released.
				if (Factory.Progress?.Cancel == true)
				{
					Dispose();
					return false;
				}

				// The query runs on the first MoveNext, not when the enumerator is created.
				if (reader == null)
				{
					itemsToRead = selector.Limit;
					CreateReader();
				}

				// The count is checked before Read, so with Limit 2 the third call fails on the
				// count and never reads a row. Each row read becomes a new T filled by
				// SetFieldsOrdered.
				if (itemsToRead-- > 0 && reader.Read())
				{
					Current = new T();
					selector.Adapter.SetFieldsOrdered(Current, reader);
					return true;
				}

				// The end of the rows or of the limit releases the resources at once, rather than
				// waiting for foreach to dispose.
				Dispose();
				return false;
			}

			private void CreateReader()
			{
				var provider = selector.Adapter.Provider;
				var statement = provider.GetSelectQuery(selector);

				connection = provider.GetConnection();
				command = provider.CreateCommand(connection, statement, selector.Parameters);
				// SingleResult tells the provider that only one result set is read.
				reader = command.ExecuteReader(CommandBehavior.SingleResult);
			}

			public void Reset()
			{
				// Rewinding is not possible: the enumerator is disposed, and a later MoveNext
				// throws.
				Dispose();
			}

			public void Dispose()
			{
				// A second Dispose returns here. Otherwise the reader is closed first, then the
				// command and the connection are disposed, and each reference is cleared.
				if (isDisposed)
					return;

				isDisposed = true;
				if (reader?.IsClosed == false)
					reader.Close();
				reader = null;

				command?.Dispose();
				command = null;

				connection?.Dispose();
				connection = null;
			}
		}
	}
}
