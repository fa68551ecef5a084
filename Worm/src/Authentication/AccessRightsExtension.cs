/*
 * Bitwise helpers over the AccessRights flags: masking to the CRUD or scope bits, testing bits,
 * and setting or clearing them. Each method returns a new value and leaves its argument unchanged,
 * so callers must assign the result.
 */
namespace Worm.Authentication
{
    /// <summary>
    /// Extension methods for the common rights
    /// </summary>
    public static class AccessRightsExtension
    {
        public static AccessRights CrudRights(this AccessRights granted)
        {
            return granted & AccessRights.ReadWrite;
        }

        public static AccessRights ScopeRights(this AccessRights granted)
        {
            return granted & (AccessRights.GroupOnly | AccessRights.UserOnly);
        }

        public static bool HasRights(this AccessRights granted, AccessRights rights)
        {
            // True only when every requested bit is present, not just one of them; for example,
            // asking for Read|Update against Read alone gives false.
            return (granted & rights) == rights;
        }

        public static AccessRights SetRights(this AccessRights granted, AccessRights rights)
        {
            return granted | rights;
        }

        public static AccessRights ClearRights(this AccessRights granted, AccessRights rights)
        {
            return granted & ~rights;
        }

        public static AccessRights ChangeRights(this AccessRights granted, AccessRights rights, bool set)
        {
            return set ? granted.SetRights(rights) : granted.ClearRights(rights);
        }
    }
}
