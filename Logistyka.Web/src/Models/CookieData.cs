/*
 * Saves and reads one cookie value per item under the name prefix[Id].Value, and finds existing
 * ones by matching that pattern, exposing each item's id as the "id" group.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Logistyka.Web.Models
{
    public abstract class CookieData
    {
        public abstract int Id { get; }
        public abstract string Name { get; }

        public static IEnumerable<Match> GetMatches(string cookiePrefix)
        {
            return CookieHelper.GetMatches(cookiePrefix, $@"{cookiePrefix}\[(?<id>\w+)\].Value");
        }

        public void SaveToCookie(string cookiePrefix, string value)
        {
            CookieHelper.SetValue($"{cookiePrefix}[{Id}].Value", value);
        }

        public T GetValue<T>(string cookiePrefix)
        {
            return CookieHelper.GetValue<T>($"{cookiePrefix}[{Id}].Value");
        }
    }
}
