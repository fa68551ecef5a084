/*
 * Stores snapshots of database objects as serialized bytes keyed by type and object id, and
 * compares snapshots to build change logs. Save, SaveOnDelete and SaveIfChanged all go through
 * Create, which builds, stamps and saves a Revision. Reading DbObject deserializes the bytes
 * lazily, and Differences, Changes and ChangeLog compare such snapshots over the fields
 * GetRevisableFields takes from the shared per-type cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Worm.Authentication;

namespace Worm.Revisions
{
    public sealed class Revision : ReferenceObject<Revision>, ICreated
    {
        /// <summary>
        /// Objects that are not IRevisable, or whose NonRevisableFields is null, get the adapter's
        /// UpdatableFields as they are; others get UpdatableFields minus NonRevisableFields, built
        /// by LoadItem for the object's type.
        /// </summary>
        private static readonly ICache<Type, FieldDef[], IDbObject> revisableTypesFields = new Cache<Type, FieldDef[], IDbObject>()
             .IfReturn(dbo =>
             {
                 IRevisable rev = dbo as IRevisable;
                 return rev == null || rev.NonRevisableFields == null;
             },
             dbo => dbo.GetAdapter().UpdatableFields)
             .LoadItem(dbo => dbo.GetAdapter().UpdatableFields.Except(((IRevisable)dbo).NonRevisableFields).ToArray());


        /// <summary>
        /// Left null by SaveOnDelete, which is what makes Operation report Deleted.
        /// </summary>
        [DbField("Data", int.MaxValue, FieldFlags.Readonly | FieldFlags.Nullable)]
        private byte[] _data;
        private IDbObject _dbObject;
        private Revision _previous;

        /// <summary>
        /// CreatedBy is set only when a user is logged in; otherwise Create may fill it from its
        /// createdBy argument.
        /// </summary>
        public Revision()
        {
            CreatedDate = Factory.DbNow;
            if (Session.IsUserLogged)
                CreatedBy = Session.LoggedUser.LoginName;
        }
        public Revision(IDbObject dbObject, bool setData)
            : this()
        {
            SetObject(dbObject, setData);
        }

        [DbField(Flags = FieldFlags.Readonly | FieldFlags.Part)]
        public DateTime? CreatedDate { get; private set; }
        [DbField]
        public string CreatedBy { get; private set; }
        [DbField(100, FieldFlags.Part | FieldFlags.Readonly)]
        public string Index { get; set; }

        public OperationType Operation
        {
            get
            {
                return _data != null ? OperationType.Added : OperationType.Deleted;
            }
        }
        /// <summary>
        /// Builds the object on first read by creating an instance of Type and deserializing _data
        /// into it; the setter ignores assigned values.
        /// </summary>
        public override IDbObject DbObject
        {
            get
            {
                if (_data != null && _dbObject == null)
                {
                    _dbObject = Worm.DbObject.Create(Type);
                    DbObjectSerializer.Deserialize(_data, _dbObject);
                }
                return _dbObject;
            }
            protected set { }
        }
        /// <summary>
        /// Type and ObjectId identify the object this revision belongs to; data is serialized only
        /// when setData is true.
        /// </summary>
        private void SetObject(IDbObject value, bool setData)
        {
            _dbObject = value;
            Type = _dbObject.GetType();
            ObjectId = _dbObject.Id;
            if (setData)
                _data = DbObjectSerializer.Serialize(_dbObject);
        }

        /// <summary>
        /// Latest revision of the same type and object created strictly before this one, fetched
        /// once and cached; one with an equal CreatedDate is not treated as previous.
        /// </summary>
        private Revision Previous
        {
            get { return _previous ?? (_previous = Where(r => r.TypeName == TypeName
                && r.ObjectId == ObjectId
                && r.CreatedDate < CreatedDate).OrderByDesc(r => r.CreatedDate).Get()); }
        }
        public string Changes
        {
            get { return Previous == null ? "" :
                string.Join("; ", Differences(Previous));
            }
        }

        #region Static methods
        /// <summary>
        /// Null or unsaved objects are refused, as ObjectId comes from the object's id. Index is
        /// cut to the Index column size, 100 from its attribute, so a 120-character index keeps its
        /// first 100. The createdBy argument applies only when no logged user already set
        /// CreatedBy.
        /// </summary>
        private static Result Create(IDbObject dbObject, bool setData = true, string createdBy = null, string index = null)
        {
            Result res = new Result();
            if (Worm.DbObject.IsNullOrNew(dbObject))
                return res.AddError("DbObject", "Object connot be null or new");
            Revision rev = new Revision(dbObject, setData)
            {
                Index = index == null ? null : index.Truncate(DbObject<Revision>.Adapter.GetFieldDef(r => r.Index).Size)
            };
            if (!string.IsNullOrEmpty(createdBy) && string.IsNullOrEmpty(rev.CreatedBy))
                rev.CreatedBy = createdBy.Truncate(DbObject<Revision>.Adapter.GetFieldDef(r => r.CreatedBy).Size);
            return res.Append(rev.Save());
            
        }
        /// <summary>
        /// True for new objects and for objects without any revision; otherwise compares the object
        /// with the last revision's deserialized copy over its revisable fields.
        /// </summary>
        public static bool Changed(IDbObject dbObject)
        {
            if (dbObject.IsNew) return true; // save revision anyway
            Revision currentRev = Last(dbObject);
            if (currentRev == null)
                return true;
            return !Worm.DbObject.FieldsEqual(dbObject, currentRev.DbObject, GetRevisableFields(dbObject));
        }
        public static Result Save(IDbObject dbObject, string createdBy = null, string index = null)
        {
            return Create(dbObject, true, createdBy, index);
        }
        public static Result SaveOnDelete(IDbObject dbObject, string createdBy = null, string index = null)
        {
            return Create(dbObject, false, createdBy, index);
        }
        /// <summary>
        /// Returns null, not an empty Result, when nothing changed, so callers must check for null.
        /// </summary>
        public static Result SaveIfChanged(IDbObject dbObject, string createdBy = null, string index = null)
        {
            if (!Changed(dbObject)) return null;
            return Save(dbObject, createdBy, index);
        }

        /// <summary>
        /// Removes every revision of the object and returns the count from the delete.
        /// </summary>
        public static int Delete(IDbObject dbObject)
        {
            string typeName = TypeResolver.ResolveName(dbObject.GetType());

            return Where(l => l.TypeName == typeName && l.ObjectId == dbObject.Id).Delete();
        }

        /// <summary>
        /// Oldest first, the order ChangeLog expects when pairing each revision with its
        /// predecessor.
        /// </summary>
        public static DbSet<Revision> Load(IDbObject dbObject)
        {
            string typeName = TypeResolver.ResolveName(dbObject.GetType());
            int objectId = dbObject.Id;
            return Where(r => r.TypeName == typeName &&
                              r.ObjectId == objectId).OrderBy(r => r.CreatedDate).Load();
        }
        public static Revision Last(IDbObject dbObject)
        {
            string typeName = TypeResolver.ResolveName(dbObject.GetType());
            int objectId = dbObject.Id;
            return Where(r => r.TypeName == typeName &&
                              r.ObjectId == objectId).OrderByDesc(r => r.CreatedDate).Get();
        }

        /// <summary>
        /// Narrows to revisions of TRev's type name, then adds the optional predicate as a further
        /// filter.
        /// </summary>
        public static IDbObjectCommand<Revision> Select<TRev>(Expression<Func<Revision, bool>> predicate = null)
            where TRev : IRevisable
        {
            string typeName = TypeResolver.ResolveName(typeof(TRev));
            var sel = Where(r => r.TypeName == typeName);
            if (predicate != null)
                return sel.Where(predicate);
            return sel;
        }
        #endregion

        #region Non static methods
        /// <summary>
        /// The field set comes from this revision's object, so fields excluded for its type are
        /// ignored on both sides.
        /// </summary>
        public IEnumerable<FieldDiff> Differences(Revision previous)
        {
            return Worm.DbObject.Differences(DbObject, previous.DbObject, GetRevisableFields(DbObject));
        }
        #endregion

        public static IEnumerable<string> ChangeLogText(IEnumerable<Revision> revisions)
        {
            return ChangeLog(revisions).Select(e => e.ToString());
        }
        /// <summary>
        /// Pairs each revision lazily with the one before it in the given order; revisions A, B, C
        /// yield (B, A) and (C, B), and fewer than two yield nothing.
        /// </summary>
        public static IEnumerable<RevisionDiffs> ChangeLog(IEnumerable<Revision> revisions)
        {
            Revision prev = null;
            foreach (Revision rev in revisions)
            {
                if (prev != null)
                    yield return new RevisionDiffs(rev, prev);
                prev = rev;
            }
            yield break;
        }

        public static FieldDef[] GetRevisableFields(IDbObject dbObject)
        {return revisableTypesFields.Get(dbObject.GetType(), dbObject); }
    }
    /// <summary>
    /// Differences is recomputed on every read, including each ToString call.
    /// </summary>
    public sealed class RevisionDiffs
    {
        public RevisionDiffs(Revision rev, Revision prev)
        {
            Revision = rev;
            Previous = prev;
        }

        public Revision Revision { get; private set; }
        public Revision Previous { get; private set; }
        public IEnumerable<FieldDiff> Differences { get { return Revision.Differences(Previous); } }

        #region Overrides of Object
        public override string ToString()
        {
            return string.Format("{0} {1}: {2}", Revision.CreatedDate, Revision.CreatedBy, string.Join("; ", Differences));
        }
        #endregion
    }
}
