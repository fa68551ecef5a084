/*
 * Reads an article from the HM tables together with the rows it references: kind, catalog path,
 * long name, barcode and unit. The rows are inserted directly through ForteDb, and Article.Get
 * resolves the references by the ids that Insert returns.
 */
using System.Linq;
using Hydra.Forte;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.HydraForte
{
    [Collection("Worm")]
    public sealed class ArticleTests
    {
        [Fact]
        public void ReadsArticleWithKindCatalogLongNameAndBarcode()
        {
            ForteDb.Open();
            // A kind is itself a row of HM.TW, told apart by typ 110, while the article uses typ
            // 0.
            int kindId = ForteDb.Insert("HM.TW", new { typ = 110, kod = "PROFIL" });
            // The catalog root gets a fixed Id so that its own root and the child's root and super
            // can refer to it.
            ForteDb.Insert("HM.XT", new { Id = 2200, root = 2200, kod = "Towary" });
            int catalogId = ForteDb.Insert("HM.XT", new { root = 2200, super = 2200, kod = "Aluminium" });
            int longNameId = ForteDb.Insert("HM.TX", new { typ = 16, opis = "Profil aluminiowy 40x40 anodowany\0" });
            ForteDb.Insert("HM.TW", new { typ = 0, kod = "AL-40", nazwa = "Profil 40", kodpaskowy = "5901234123457", jm = "mb",
                rodzaj = kindId, katalog = catalogId, idlongname = longNameId, aktywny = 1 });

            var article = Article.Get("AL-40");

            // Name comes from the long-name row with its trailing NUL removed, not from nazwa.
            Assert.Equal("Profil aluminiowy 40x40 anodowany", article.Name);
            Assert.Equal("5901234123457", article.Barcode);
            Assert.Equal("mb", article.Um);
            Assert.Equal("PROFIL", article.Kind.Shortcut);
            // Path joins catalog codes from the root down, each preceded by a backslash.
            Assert.Equal(@"\Towary\Aluminium", article.Catalog.Path);
            // Kind.Articles lists the articles whose rodzaj points at the kind, here only AL-40.
            Assert.Equal(new[] { "AL-40" }, article.Kind.Articles.Select(a => a.Shortcut));
        }
    }
}
