/*
 * Numer seryjny of a definition (e.g. MAC, BASE), given to a product of a work order line; a
 * device's serial holds the serials of its parts (Children).
 */
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Serial", TableFlags.SaveUnchanged)]
    public class Serial : ManufactureObject<Serial>
    {
        /// <summary>
        /// Cached on first read of Definition and dropped by Clear.
        /// </summary>
        private SerialDefinition _definition;
        /// <summary>
        /// Stays null until Children is read; OnAfterSave uses that null to skip child handling.
        /// </summary>
        private DbSet<Serial> _children;

        [DbField(100, FieldFlags.Indexed)]
        public string Number { get; set; }

        [DbField]
        public int DefinitionId { get; set; }

        [DbField]
        public int ParentId { get; set; }

        /// <summary>
        /// The work order line whose product has the serial.
        /// </summary>
        [DbField(FieldFlags.Indexed)]
        public int DocumentLineId { get; set; }

        [DbField]
        public int DocumentLineNr { get; set; }

        /// <summary>
        /// The getter loads by DefinitionId once and caches the result; the setter keeps the id and
        /// the cache in step, with null giving ZeroId.
        /// </summary>
        public SerialDefinition Definition
        {
            get => _definition ?? (_definition = DbObject<SerialDefinition>.Get(DefinitionId));
            set { DefinitionId = value?.Id ?? ZeroId; _definition = value; }
        }

        /// <summary>
        /// The serials of the parts; saved with the serial, and those removed from the list are
        /// detached from it.
        /// </summary>
        public DbSet<Serial> Children => _children ?? (_children = LoadChildren());

        /// <summary>
        /// A new serial has no Id yet, so it starts with an empty set instead of querying by
        /// ParentId.
        /// </summary>
        private DbSet<Serial> LoadChildren()
        {
            return IsNew ? new DbSet<Serial>() : DbObject<Serial>.Where(s => s.ParentId == Id).Load();
        }

        public static Serial Get(SerialDefinition definition, string number)
        {
            // An unsaved definition has no stored Id to match, so no lookup is made.
            if (definition == null || definition.IsNew)
                return null;
            var definitionId = definition.Id;
            return DbObject<Serial>.Get(s => s.DefinitionId == definitionId && s.Number == number);
        }

        public override void Clear()
        {
            base.Clear();
            _definition = null;
            _children = null;
        }

        /// <summary>
        /// Fails when the number is blank or whitespace, or when there is neither a DefinitionId
        /// nor a saved definition object. Example: a definition assigned while still new leaves
        /// DefinitionId at ZeroId; once that definition is saved, no error is added and its Id is
        /// copied in.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrWhiteSpace(Number))
                result.AddError(nameof(Number), "Numer seryjny nie może być pusty.");
            if (DefinitionId == ZeroId && (_definition == null || _definition.IsNew))
                result.AddError(nameof(Definition), "Numer seryjny musi mieć definicję.");
            if (_definition != null && DefinitionId == ZeroId)
                DefinitionId = _definition.Id;
        }

        /// <summary>
        /// Runs after the serial's own save, so a new parent already has the Id its children need.
        /// </summary>
        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            // Only a list that has been read can have been changed, so an untouched one is left
            // alone.
            if (_children == null)
                return;
            var kept = _children.Select(c => c.Id).ToArray();
            // Stored children missing from the list are detached by clearing their ParentId.
            foreach (var removed in DbObject<Serial>.Where(s => s.ParentId == Id).Load().Where(s => !kept.Contains(s.Id)))
            {
                removed.ParentId = ZeroId;
                result.Append(removed.Save());
            }
            foreach (var child in _children)
            {
                child.ParentId = Id;
                // A child with no document line inherits the parent's.
                if (child.DocumentLineId == ZeroId)
                    child.DocumentLineId = DocumentLineId;
                result.Append(child.Save());
            }
        }

        public override string ToString()
        {
            return Number;
        }
    }
}
