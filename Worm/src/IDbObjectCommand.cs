/*
 * Contracts for building a database query in chained steps and then running it. The untyped
 * IDbObjectCommand works with IDbObject, IDbSet and plain Expression predicates;
 * IDbObjectCommand<T> narrows these to an entity type T and its TableAdapter<T>, and uses new to
 * hide the base Get, CreateSet, Load, LoadCached and AsEnumerable with typed versions. Builder
 * members such as Where, And, Or, Top and OrderBy return a command or DbObjectSelector<T> so calls
 * chain, while the rest return objects, sets, counts or values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Worm;

public interface IDbObjectCommand : IDbObjectSelector
{
    DbParameters Parameters { get; }
    int Limit { get; }
    string WhereText { get; }
    string JoinText { get; }
    string PrefilteredWhereText { get; }
    string WhereTextWithValues { get; }
    string OrderByText { get; }

    string AddParameter(object value, Type type);

    IDbObject Get();
    IDbObject? GetOrCreate();
    IDbObject? GetCached();
    IDbSet CreateSet();

    IEnumerable AsEnumerable();
    Array ToArray();

    IDbSet Load();
    IDbSet LoadCached();
    int Delete();
    int Count();
    bool Any();
    /// <summary>
    /// A nullable bool allows a third answer, null, besides a match or a non-match.
    /// </summary>
    bool? IsMatch(IDbObject dbObject);

    IDbObjectCommand Top(int limit);
    IDbObjectCommand Where(Expression predicate);
    IDbObjectCommand Where(string predicate);
    IDbObjectCommand And();
    IDbObjectCommand OrderBy(string field);
}

/// <summary>
/// T must derive from DbObject&lt;T&gt; of itself and have a public parameterless constructor.
/// </summary>
public interface IDbObjectCommand<T> : IDbObjectCommand where T : DbObject<T>, new()
{
    TableAdapter<T> Adapter { get; }
    bool IsEmpty { get; }
    DbObjectSelector<T> Where(Expression<Func<T, bool>> predicate);
    IDbObjectCommand<T> RParen();
    DbObjectSelector<T> And();
    DbObjectSelector<T> Or();
    DbObjectSelector<T> Top(int limit);
    DbObjectSelector<T> OrderBy(string field);
    DbObjectSelector<T> OrderByDesc(string field);
    /// <summary>
    /// The field is given as a member lambda, such as x =&gt; x.Name, rather than a field-name
    /// string.
    /// </summary>
    DbObjectSelector<T> OrderBy<TVal>(Expression<Func<T, TVal>> field);
    DbObjectSelector<T> OrderByDesc<TVal>(Expression<Func<T, TVal>> field);

    T Get();
    T GetOrCreate();
    T GetCached();
    T? GetCachedOrGet();
    TVal GetScalar<TVal>(string function);
    List<TVal> GetVector<TVal>(string function);
    bool Any(Expression<Func<T, bool>> predicate);
    /// <summary>
    /// The result type TVal is the type of the selected field.
    /// </summary>
    TVal Sum<TVal>(Expression<Func<T, TVal>> field);
    TVal Min<TVal>(Expression<Func<T, TVal>> field);
    TVal Max<TVal>(Expression<Func<T, TVal>> field);


    /// <summary>
    /// Hides the untyped CreateSet so callers of the typed interface get a DbSet&lt;T&gt;.
    /// </summary>
    new DbSet<T> CreateSet();

    bool? IsMatch(T dbObject);
    new DbSet<T> Load();
    new DbSet<T> LoadCached();
    Result Add(T dbObject);
    Result AddRange(IEnumerable<T> dbObjects);
    DbObjectSelector<T> OnAdd(Action<T> action);

    new IEnumerable<T> AsEnumerable();
    IQueryable<T> AsQueryable();
}
