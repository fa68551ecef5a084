/*
 * Records which saved or deleted objects changed, so the batch can later be accepted or undone.
 * Save runs the real save and marks the object Added or Modified. For a stored object it keeps
 * what GetOrCreate returned before the save as the value to restore. Delete only validates and
 * marks the entry, except for objects added in this unit. Commit carries out the pending deletes,
 * while Rollback re-saves the kept originals and deletes the added objects. Entries whose action
 * fails stay in Items for a later retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
namespace Worm
{
    public class UnitOfWork
    {
        public enum ItemState
        {
            Unmodified,
            Modified,
            Added,
            Deleted,
            Unchanged = Unmodified,
            Updated = Modified,
            Inserted = Added
        }
       
        public class Item
        {
            public ItemState State { get; set; }
            public DbObject Orginal { get; set; }
        }

        /// <summary>
        /// Entries created by GetItem start as Unmodified, the enum's default value.
        /// </summary>
        public readonly Dictionary<ItemKey, Item> Items = new Dictionary<ItemKey, Item>();

        public virtual Result Commit()
        {
            var failes = new HashSet<ItemKey>();
            var result = new Result();

            foreach (var kit in Items)
            {
                var key = kit.Key;
                
                // Only deletes are deferred; saves have already run, so Modified and Added entries
                // need no work here and are dropped below.
                if (kit.Value.State == ItemState.Deleted)
                {
                    var obj = DbObject.GetOrCreate(key.Type, key.Id);
                    var r = obj.Delete();
                    if (r.Fail) failes.Add(key);
                    result += r;
                }
            }
            // The keys are copied with ToArray first, because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (var key in Items.Keys.Except(failes).ToArray())
            {
                Items.Remove(key);
            }
            return result;
        }

        public virtual Result Rollback(Action<string> setMessage = null)
        {
            return Rollback(setMessage, Items);
        }

        protected Result Rollback(Action<string> setMessage, Dictionary<ItemKey, Item> items)
        {
            var result = new Result();
            var failes = new HashSet<ItemKey>();
            int cnt = 1;
            foreach (var kit in items)
            {
                if (setMessage != null)
                {
                    // Progress is reported before each item, so 4 items give 25%, 50%, 75% and
                    // 100%; an empty set never reaches the division.
                    setMessage($"Unieważnienie zmian w obiektach {cnt / (decimal)items.Count * 100:N0}%");
                    cnt++;
                }
                // Unmodified entries, and Deleted entries with no kept original, need no action,
                // so they produce an empty result and are removed afterwards.
                result.Append(RollbackItem(kit, failes));
            }

            foreach (var key in items.Keys.Except(failes).ToArray())
            {
                items.Remove(key);
            }
            return result;
        }

        protected virtual Result RollbackItem(KeyValuePair<ItemKey, Item> kit, HashSet<ItemKey> failes)
        {
            var key = kit.Key;
            var item = kit.Value;
            var result = new Result();
            if (item.State == ItemState.Modified || (item.State == ItemState.Deleted && item.Orginal != null))
            {
                var res = Save(item);
                if (res.Fail)
                    failes.Add(key);
                result += res;
            }
            else if (item.State == ItemState.Added)
            {
                var obj = DbObject.GetOrCreate(key.Type, key.Id);
                var deletable = obj as IDeletable;
                if (deletable != null)
                {
                    // Deletion is forced and validation suppressed, so an added object can be
                    // removed even where its own rules would refuse.
                    if (!deletable.IsDeletable)
                    {
                        deletable.SetDeletable();
                    }
                    deletable.SuppressValidation();

                }
                var r = obj.Delete();
                if (r.Fail)
                    failes.Add(key);
                result += r;
            }
            return result;
        }

        /// <summary>
        /// Reached only for Modified items, or Deleted items saved earlier, whose Orginal was set in
        /// Save(IDbObject); Added items have no original.
        /// </summary>
        protected static Result Save(Item item)
        {
            var result = new Result();

            item.Orginal.SaveInternal(result);
            return result;
        }

        public Result Save(IDbObject obj)
        {
            var newly = obj.IsNew;
            DbObject orginal = null;
            // GetOrCreate runs before obj.Save, and only for stored objects, since a new object
            // has nothing to restore.
            if (!newly)
                orginal = DbObject.GetOrCreate(obj.GetAdapter().ObjectType, obj.Id);
            var r = obj.Save();
            if (r.Succeed)
            {
                var item = GetItem(obj);
                // Only the first save is recorded, so later saves keep the first original, and an
                // object first marked Added stays Added.
                if (item.State == ItemState.Unmodified)
                {
                    item.State = newly ? ItemState.Added : ItemState.Modified;
                    item.Orginal = orginal;
                }
            }
            return r;
        }

        public Result Delete(DbObject obj)
        {
            var item = GetItem(obj);
            // An object added in this unit is deleted at once and its entry removed, leaving
            // rollback nothing to undo for it.
            if (item.State == ItemState.Added)
            {
                var res = obj.Delete();
                if (res.Succeed)
                    this.RemoveItem(obj);
                return res;
            }
            // Other objects are only validated here; the delete itself runs in Commit. A failed
            // validation still leaves an Unmodified entry, which Commit and Rollback then drop.
            var r = obj.ValidateOnDelete();
            if (r.Succeed)
                SetItem(obj, ItemState.Deleted);
            return r;
        }

        protected bool RemoveItem(DbObject obj) => Items.Remove(new ItemKey(obj));

        protected internal Item SetItem(IDbObject obj, ItemState state)
        {
            var item = GetItem(obj);
            item.State = state;
            return item;
        }

        protected internal Item GetItem(IDbObject obj)
        {
            var key = new ItemKey(obj);
            if (Items.TryGetValue(key, out var item))
                return item;

            item = new Item();
            Items.Add(key, item);
            return item;
        }
    }
}
