/*
 * Bridges a TableAdapter's two change events to per-operation virtual hooks that subclasses
 * override. The constructor subscribes at once. Each adapter event first goes to the Insert,
 * Update or Delete hook that matches args.Operation, then to the general OnObjectChanging or
 * OnObjectChanged hook. UnloadEvents detaches both handlers again.
 */
using Worm.Core;

namespace Worm.Ui.Core
{
    public class DbObjectEventBase
    {
        private readonly TableAdapter _adapter;

        /// <summary>
        /// Subscribes immediately; the adapter is stored so that the same instance can be detached
        /// later.
        /// </summary>
        public DbObjectEventBase(TableAdapter adapter)
        {
            _adapter = adapter;
            LoadEvents();
        }

        public virtual void OnObjectChanging(object sender, ObjectChangingEventArgs args) { }
        public virtual void OnObjectChanged(object sender, ObjectChangedEventArgs args) { }
        public virtual void OnObjectDeleting(object sender, ObjectChangingEventArgs args) { }
        public virtual void OnObjectDeleted(object sender, ObjectChangedEventArgs args) { }
        public virtual void OnObjectInserting(object sender, ObjectChangingEventArgs args) { }
        public virtual void OnObjectInserted(object sender, ObjectChangedEventArgs args) { }
        public virtual void OnObjectUpdating(object sender, ObjectChangingEventArgs args) { }
        public virtual void OnObjectUpdated(object sender, ObjectChangedEventArgs args) { }
        public virtual void OnBeforeEdit(object sender, ObjectChangingEventArgs args) { }
        public virtual void OnBeforeCancelEdit(object sender, ObjectChangingEventArgs args) { }

        /// <summary>
        /// Each call adds another subscription, so calling it again without UnloadEvents makes
        /// every hook run twice per event.
        /// </summary>
        public void LoadEvents()
        {
            _adapter.ObjectChanging += AdapterObjectChanging;
            _adapter.ObjectChanged += AdapterObjectChanged;
        }

        /// <summary>
        /// Detaches from the adapter stored at construction.
        /// </summary>
        public void UnloadEvents(TableAdapter adapter)
        {
            _adapter.ObjectChanged -= AdapterObjectChanged;
            _adapter.ObjectChanging -= AdapterObjectChanging;
        }

        private void AdapterObjectChanging(object sender, ObjectChangingEventArgs args)
        {
            // Operations other than these three reach only the general hook.
            switch (args.Operation)
            {
                case OperationType.Insert:
                    OnObjectInserting(sender, args);
                    break;
                case OperationType.Update:
                    OnObjectUpdating(sender, args);
                    break;
                case OperationType.Delete:
                    OnObjectDeleting(sender, args);
                    break;
            }
            // The general hook runs after the specific one, so it sees any changes the specific
            // override made to args.
            OnObjectChanging(sender, args);
        }

        private void AdapterObjectChanged(object sender, ObjectChangedEventArgs args)
        {
            switch (args.Operation)
            {
                case OperationType.Insert:
                    OnObjectInserted(sender, args);
                    break;
                case OperationType.Update:
                    OnObjectUpdated(sender, args);
                    break;
                case OperationType.Delete:
                    OnObjectDeleted(sender, args);
                    break;
            }
            OnObjectChanged(sender, args);
        }
    }
}
