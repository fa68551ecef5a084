/*
 * Captures usable scrap, given as height and width in millimetres plus a chosen article, for a
 * sales order line. It turns that scrap into an input document and a printed label. The articles
 * offered for selection come from the sales order's related RW documents.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Worm;

namespace Logistyka.Web.Models
{
    public sealed class Scrap : RegisterBase
    {
        private const string DocumentType = "RW";
        private const string MaterialFeatureName = "KartotekaOdpad";

        public Scrap(int salesOrderId) : base(salesOrderId)
        {
        }

        public Scrap()
        {
        }

        [Display(Name = "Wysokość (mm)")]
        public double Height { get; set; }

        [Display(Name = "Szerokość (mm)")]
        public double Width { get; set; }

        [Display(Name = "Kartoteka")]
        public int CurrentArticleId { get; set; }

        /// <summary>
        /// Keeps child documents with the RW definition shortcut and takes their lines whose
        /// ordinal-number feature matches this sales order line. It then reads each line article's
        /// KartotekaOdpad feature as the scrap article. A null SalesOrder yields an empty list.
        /// </summary>
        public IEnumerable<int> AvailableArticleIds =>
            SalesOrder?.ChildRelations
                .Where(cr => cr.ChildDocument.DocumentDef.Shortcut == DocumentType)
                .Select(cr => cr.ChildDocument)
                .SelectMany(cd => cd.Lines.Where(l => (int)l.NativeFeatures[OrdinaNoName].Value == SalesOrderLine.OrdinalNo)
                        .Select(l => l.Article.NativeFeatures[MaterialFeatureName]?.Value as Article)
                        .Where(a => a != null))
                .Where(a => a != null)
                .Distinct()
                .Where(a => a != null)
                .Select(a => a.Id)
            ?? new List<int>();

        public IEnumerable<Article> AvailableArticles => AvailableArticleIds.Select(DbObject<Article>.Get);

        internal Result GenerateAndPrintDocument()
        {
            var data = new UsableScrapData(Height, Width, 1)
            {
                Date = Factory.DbNow
            };
            var article = DbObject<Article>.Get(CurrentArticleId);
            var result = ValsazaLaborData.CreateUsableScrapInputDocument(SalesOrderLine, new UsableScrapData[] { data }, article);
            // A failed document returns here, so no label is printed.
            if(result.Fail)
                return result;

            result.Append(data.PrintLabel(article));
            
            return result;
        }
    }
}
