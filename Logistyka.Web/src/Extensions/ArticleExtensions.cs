/*
 * Translates an article's Um value into an English or Russian label using two fixed lookup tables,
 * and returns "?" when the value has no entry. Any language other than EN uses the Russian table.
 */
using System.Collections.Generic;
using Hydra.Core;

namespace Logistyka.Web.Extensions
{
    public static class ArticleExtensions
    {
        private static readonly Dictionary<string, string> UmEN = new Dictionary<string, string> { { "g", "g" }, { "tys. szt", "th of pcs" }, { "t", "t" }, { "rol.", "r" }, { "pcs", "pcs" }, { "pak", "pkg" }, { "opak", "pack" }, { "m3", "m3" }, { "m2", "m2" }, { "km", "km" }, { "godz.", "h" }, { "2 szt", "2 pcs" }, { "100 kg", "100 kg" }, { "szt", "pc" }, { "m", "m" }, { "l", "l" }, { "kg", "kg" } };
        private static readonly Dictionary<string, string> UmRU = new Dictionary<string, string> { { "g", "г" }, { "tys. szt", "тыс. штук" }, { "t", "т" }, { "pcs", "шт." }, { "opak", "упак." }, { "m3", "m3" }, { "m2", "m2" }, { "km", "км" }, { "godz.", "ч." }, { "2 szt", "2 шт." }, { "100 kg", "100 кг" }, { "szt", "шт." }, { "m", "м" }, { "l", "л" }, { "kg", "кг" } };

        public static string GetUmTranslated(this IArticle article, Language language)
        {
            var translated = language == Language.EN ? UmEN : UmRU;

            // The lookup is exact and case-sensitive, so "SZT" misses. "rol." and "pak" exist only
            // in the English table, so they give "?" for Russian.
            if (!translated.ContainsKey(article.Um))
            {
                return "?";
            }

            return translated[article.Um];
        }
    }
}
