using System.Collections.Generic;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Receptura produktu.
    /// </summary>
    [DbTable("HM.RN", "aktywny=1", TableFlags.Cached)]
    public class Recipe : HmObject<Recipe>
    {
        private Article _article;
        private DbSet<RecipeLine> _lines;

		/// <summary>
		/// Identyfikator produktu receptury.
		/// </summary>
		[DbField("idtw")]
        public int ArticleId;

        /// <summary>
        /// Pobiera lub ustawia nazwę receptury.
        /// </summary>
        [DbField("nazwa", 100)]
        public string Name { get; set; }

        /// <summary>
        /// Pobiera produkt receptury.
        /// </summary>
        public IArticle Article => _article ?? (_article = DbObject<Article>.Get(ArticleId));

        /// <summary>
        /// Pobiera linie receptury.
        /// </summary>
        public IEnumerable<RecipeLine> Lines => _lines ?? (_lines = RecipeLine.Load(this));

        /// <summary>
        /// Pobiera receptury dla określonego produktu.
        /// </summary>
        /// <param name="article">Produkt receptur.</param>
        public static DbSet<Recipe> Load(Article article)
        {
            return Where(recipe => recipe.ArticleId == article.Id).Load();
        }
    }

    /// <summary>
    /// Linia receptury produktu.
    /// </summary>
    [DbTable("HM.RE", TableFlags.Cached)]
    public class RecipeLine : DbObject<RecipeLine>
    {
        private Recipe _recipe;
        private Article _article;

        /// <summary>
        /// Identyfikator receptury.
        /// </summary>
        [DbField("super")]
        public int RecipeId;

        /// <summary>
        /// Identyfikator produktu receptury.
        /// </summary>
        [DbField("idtw")]
        public int ArticleId;

        /// <summary>
        /// Pobiera lub ustawia ilość produktu.
        /// </summary>
        [DbField("ilosc")]
        public double Quantity { get; set; }

        /// <summary>
        /// Pobiera receptura.
        /// </summary>
        public Recipe Recipe => _recipe ?? (_recipe = Recipe.Get(RecipeId));

        /// <summary>
        /// Pobiera produkt receptury.
        /// </summary>
        public IArticle Article => _article ?? (_article = DbObject<Article>.Get(ArticleId));

        /// <summary>
        /// Pobiera linie receptur dla określonej receptury.
        /// </summary>
        /// <param name="recipe">Receptura, dla której można pobrać linie.</param>
        public static DbSet<RecipeLine> Load(Recipe recipe)
        {
            return Where(rline => rline.RecipeId == recipe.Id).Load();
        }
    }
}
