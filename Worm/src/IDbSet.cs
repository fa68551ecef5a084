/*
 * A list of database objects with change notifications for binding, linked to a TableAdapter and
 * selector, and saved, deleted or reloaded as a whole.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Worm;

public interface IDbSet : IList, INotifyCollectionChanged, INotifyPropertyChanged
{
    Result Save();
    Result Delete();
    void Reload();
    IDbObject CreateItem();
    void Add(IDbObject dbObject);
    TableAdapter GetAdapter();
    IDbObjectCommand Selector { get; }
    bool? IsMatch(IDbObject dbObject);
}
