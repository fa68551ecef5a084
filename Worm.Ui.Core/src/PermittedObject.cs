/*
 * Base for persisted objects guarded by a per-object PermissionId. Loading filters out objects the
 * logged user cannot read. Deleting and saving record errors in the Result instead of throwing.
 * When no user is logged in, none of these checks apply.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Worm.Authentication;

namespace Worm.Ui.Core
{
    public abstract class PermittedObject<T> : TimestampedObject<T> where T : PermittedObject<T>, new()
    {
        public abstract int PermissionId { get; }

        public static T GetObject(Expression<Func<T, bool>> predicate)
        {
            var po = DbObject<T>.Get(predicate);
            // A missing row and a row the user may not read both give default(T), so the caller
            // cannot tell them apart.
            if (po == null)
                return default(T);
            var user = Session.LoggedUser;
            if (user != null)
                if (!user.HasTemplateAccess(po.PermissionId, AccessRights.Read))
                    return default(T);
            return po;
        }

        public static T[] LoadAll(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>> orderBy = null)
        {
            var cmd = (predicate == null ? DbObject<T>.All() : DbObject<T>.Where(predicate));
            if (orderBy != null)
                cmd.OrderBy(orderBy);
            var user = Session.LoggedUser;
            // PermissionId is an abstract property evaluated on each loaded object. The read
            // filter therefore runs in memory after every matching row has been fetched.
            return user == null ? cmd.AsEnumerable().ToArray() : cmd.AsEnumerable().Where(po => user.HasTemplateAccess(po.PermissionId, AccessRights.Read)).ToArray();
        }

        protected override void OnBeforeDelete(Result result)
        {
            var loggedUser = Session.LoggedUser;
            // The delete check calls HasAccess, whereas the read and write checks call
            // HasTemplateAccess.
            if (loggedUser != null && !loggedUser.HasAccess(PermissionId, AccessRights.Delete))
                result.AddError("Brak prawa do usunięcia szablonu");
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            var loggedUser = Session.LoggedUser;
            // Creating an object is never blocked here. Only updates made by a logged user are
            // checked for write access.
            if (IsNew || loggedUser == null)
                return;
            if (loggedUser.HasTemplateAccess(PermissionId, AccessRights.Write))
                return;
            result.AddError("Brak prawa do modyfikacji szablonu");
        }
    }
}
