/*
 * Unit of work that tracks changes made on the creating thread by subscribing to table adapter
 * events, then either forgets them on Commit or undoes them on Rollback. ObjectChanging records an
 * item's original before its first change; ObjectChanged marks inserts, updates and deletes, and
 * drops an object that is deleted after being inserted in the scope. Rollback replays items in
 * reverse through the base class, re-saving deleted originals and clearing feature caches for
 * updated ones. Commit, Rollback and Dispose all unsubscribe, and adapters of excluded types are
 * never tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Worm.Features;
using Worm.Notification;
using Worm.Scripting;

namespace Worm
{
    public sealed class ScopeUnitOfWork : UnitOfWork, IDisposable
    {
        /// <summary>
        /// Consulted only while subscribing, so ExcludeType affects only scopes created after the
        /// call.
        /// </summary>
        static readonly HashSet<Type> excluedTypes = new HashSet<Type> {typeof(Notification.Notification), typeof(Compilate)};

        readonly Thread _thread;
        readonly List<TableAdapter> _adapters = new List<TableAdapter>();

        public ScopeUnitOfWork(IEnumerable<TableAdapter> tableAdapters)
        {
            // Events raised on other threads are ignored, so only this thread's changes are
            // captured.
            _thread = Thread.CurrentThread;
            SubscribeChangeEvents(tableAdapters);
        }

        private void SubscribeChangeEvents(IEnumerable<TableAdapter> tableAdapters)
        {
            foreach (var adapter in tableAdapters)
            {
                if (excluedTypes.Contains(adapter.ObjectType))
                    continue;
                adapter.ObjectChanging += AdapterOnObjectChanging;
                adapter.ObjectChanged += AdapterOnObjectChanged;
                _adapters.Add(adapter);
            }
        }

        private void UnSubscribeChangeEvents()
        {
            foreach (var adapter in _adapters)
            {
                adapter.ObjectChanging -= AdapterOnObjectChanging;
                adapter.ObjectChanged -= AdapterOnObjectChanged;
            }
        }

        private void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Changes replayed from remote notifications are not local work to undo.
            if (e.IsRemote)
                return;
            if (Thread.CurrentThread != _thread)
                return;
            switch (e.Operation)
            {
                case OperationType.Insert:
                case OperationType.Update:
                case OperationType.Delete:
                    Changed(e.DbObject, e.Operation);
                    break;
            }
        }

        private void AdapterOnObjectChanging(object sender, ObjectChangingEventArgs e)
        {
            // New objects have no stored original to capture.
            if (e.IsRemote || e.DbObject.IsNew || Thread.CurrentThread != _thread)
                return;
            switch (e.Operation)
            {
                case OperationType.Insert:
                case OperationType.Update:
                case OperationType.Delete:
                    Changing(e.DbObject, e.Operation);
                    break;
            }
        }

        public void Changing(IDbObject obj, OperationType operation)
        {
            var item = GetItem(obj);
            // Only the first change to an item records its original; later changes keep that
            // earliest snapshot.
            if (item.State != ItemState.Unchanged)
                return;
            // Looked up by the adapter's object type and id while the change is still pending.
            var orig = DbObject.GetOrCreate(obj.GetAdapter().ObjectType, obj.Id);

            switch (operation)
            {
                case OperationType.Insert:
                    item.State = ItemState.Inserted;
                    break;
                case OperationType.Update:
                case OperationType.Delete:
                    item.State = ItemState.Updated;
                    item.Orginal = orig;
                    break;
            }
        }

        private void Changed(DbObject obj, OperationType operation)
        {
            var orig = DbObject.GetOrCreate(obj.GetAdapter().ObjectType, obj.Id);
            var item = GetItem(obj);

            switch (operation)
            {
                case OperationType.Insert:
                case OperationType.Update:
                    // An item still Unchanged here, meaning no Changing event captured it, is
                    // marked Inserted with the current lookup as its original; items already
                    // tracked keep their state.
                    var unchanged = item.State == ItemState.Unchanged;
                    if (item.State == ItemState.Unchanged)
                    {
                        item.State = unchanged ? ItemState.Inserted : ItemState.Updated;
                        item.Orginal = orig;
                    }
                    break;
                case OperationType.Delete:
                    // Once the delete succeeds the item is dropped from tracking; if it fails, the
                    // item stays Inserted.
                    if (item.State == ItemState.Inserted) // object deleton roll back
                    {
                        if (obj.Delete().Succeed)
                            RemoveItem(obj);
                    }
                    else
                        SetItem(obj, ItemState.Deleted);
                    break;
            }
        }

        protected override Result RollbackItem(KeyValuePair<ItemKey, Item> kit, HashSet<ItemKey> failes)
        {
            // A deleted object is gone from its table: it is inserted again below, not updated by the base.
            var ret = kit.Value.State == ItemState.Deleted ? new Result() : base.RollbackItem(kit, failes);

            var itemKey = kit.Key;
            var item = kit.Value;
            switch (item.State)
            {
                case ItemState.Updated:
                    // Clears the cached feature values for the original's id for each feature
                    // definition of its type.
                    if (item.Orginal is IFeaturable featurable)
                        FeatureDef.LoadDefs(featurable.GetType()).ForEach(fd => Feature.ClearCache(fd.ObjectType, featurable.Id));
                    break;
                case ItemState.Deleted: // Recover deleted object
                    item.Orginal.SetDeleted();
                    // A failed save is recorded under the item's key in failes and merged into the
                    // returned result.
                    var result = Save(item);
                    if (result.Fail)
                        failes.Add(itemKey);
                    ret += result;
                    return ret;
            }

            return ret;
        }

        public override Result Commit()
        {
            // Committing only stops tracking and forgets every item.
            UnSubscribeChangeEvents();
            foreach (var itemKey in Items.Keys.ToArray())
                Items.Remove(itemKey);
            return new Result();
        }

        public override Result Rollback(Action<string> setMessage = null)
        {
            UnSubscribeChangeEvents();
            // The items are passed in reverse enumeration order, so later-tracked changes are
            // undone before earlier ones.
            return base.Rollback(setMessage, Items.Reverse().ToDictionary(vk => vk.Key, vk => vk.Value));
        }

        public static void ExcludeType(Type type)
        {
            // Locked against concurrent ExcludeType calls.
            lock (excluedTypes)
                excluedTypes.Add(type);
        }

        public void Dispose()
        {
            // Dispose only unsubscribes; tracked items are neither committed nor rolled back.
            UnSubscribeChangeEvents();
        }
    }
}
