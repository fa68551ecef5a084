/*
 * Wraps an in-memory list, copied once from the constructor's sequence, so fixed values such as
 * TypeInfo lists can be used where an IDbSet with change events is expected; its IDbSet members do
 * no database work and return null or nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Worm.Ui.Core
{
	public class ObjectSet<T>:List<T>, IDbSet, INotifyPropertyChanged, INotifyCollectionChanged  {
		public ObjectSet(IEnumerable<T> objects) {
			AddRange(objects);
		}

		#region IDbSet Members

		public event PropertyChangedEventHandler PropertyChanged;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public Result Save() {
			return null;
		}

		public Result Delete() {
			return null;
		}

		public void Reload() {

		}

		public IDbObject CreateItem() {
			return null;
		}

		public void Add(IDbObject dbObject) {
			
		}

		public TableAdapter GetAdapter() {
			return null;
		}

		public bool? IsMatch(IDbObject dbObject) {
			return null;
		}

		public IDbObjectCommand Selector {
			get {
				return null;
			}
		}

		#endregion
	}
}
