/*
 * Base for enova entities identified by a shortcut code, adding Guid, Shortcut, Name, attachments
 * and a save/delete pipeline. Lookups try the object cache before querying. Save and Delete
 * delegate the actual write to the virtual Action. After a successful write they notify the
 * adapter, and Save also calls OnAfterSave.
 */
using System;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Enova
{
    public abstract class NamedEnovaObject<T> : EnovaObject<T>, IGuidedEnovaObject
        where T : NamedEnovaObject<T>, new()
    {
        private DbSet<Attachment> _attachements;
        /// <summary>
        /// globalny GUID obiektu, wykorzystywany przy synchronizacji urządzeń offline
        /// </summary>
        [DbField("Guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// skrótowz opis obiektu (np. "Zasobnik PTR 36E")
        /// </summary>
        [DbField("Kod", 100, FieldFlags.Unique)]
        public virtual string Shortcut { get; set; }

        /// <summary>
        /// pełen opis obiektu (np. "dzwonek drzwi")
        /// </summary>
        [DbField("Nazwa", 200)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Attachments are loaded on first access and then kept for the life of the object.
        /// </summary>
        public DbSet<Attachment> Attachments { get { return _attachements ?? (_attachements = Attachment.Load(this)); } }

        public static T Create(string shortcut)
        {
            return new T
            {
                Shortcut = shortcut
            };
        }

        /// <summary>
        /// The cache lookup compares shortcuts case-insensitively with invariant culture. On a
        /// miss, the fallback query uses a plain equality expression on Shortcut.
        /// </summary>
        public static T Get(string shortcut)
        {
            var obj = GetCached(o =>
                string.Equals(o.Shortcut, shortcut, StringComparison.InvariantCultureIgnoreCase));

            if (obj == null)
                obj = Get((Expression<Func<T, bool>>)(o => o.Shortcut == shortcut));

            return obj;
        }

        /// <summary>
        /// A created object is not saved: it has only Shortcut set and stays IsNew until Save.
        /// </summary>
        public static T GetOrCreate(string shortcut)
        {
            var obj = Get(shortcut);

            if (obj == null)
                obj = Create(shortcut);

            return obj;
        }

        public Result Save(SessionCredential credential)
        {
            Result result;

            if (IsNew)
            {
                result = Action(credential, OperationType.Insert);
#pragma warning disable HAA0102 // Runtime measured as hot path: Write access to a 'value type' instance field
                // If the insert returns an int in Data, it becomes the new Id; this happens before
                // Succeed is checked.
                if (result.Data is int)
                    Id = (int)result.Data;
#pragma warning restore HAA0102 // Runtime measured as hot path: Write access to a 'value type' instance field

                if (result.Succeed)
                    Adapter.OnObjectChanged(OperationType.Insert, this);
            }
            else
            {
                result = Action(credential, OperationType.Update);

                if (result.Succeed)
                    Adapter.OnObjectChanged(OperationType.Update, this);
            }
            if (result.Succeed)
                OnAfterSave(result);

            return result;
        }

        public Result Delete(SessionCredential credential)
        {
            var result = Action(credential, OperationType.Delete);
            if (result.Succeed)
                Adapter.OnObjectChanged(OperationType.Delete, this);

            return result;
        }

        /// <summary>
        /// The base version writes nothing and returns a fresh Result. Derived types override it to
        /// perform the insert, update or delete.
        /// </summary>
        protected virtual Result Action(SessionCredential credential, OperationType action)
        {
            return new Result();
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
