/*
 * Extension forms of the DbObject lookups: an object by its id and the null-or-new test.
 */
namespace Worm
{
    public static class DbObjectExtensions
    {
        public static T Get<T>(this int id) where T : DbObject<T>, new()
        {
            return DbObject<T>.Get(id);
        }

        public static bool IsNullOrNew(this IDbObject dbObject)
        {
            return DbObject.IsNullOrNew(dbObject);
        }
    }
}
