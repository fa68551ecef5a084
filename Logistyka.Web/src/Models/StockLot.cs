/*
 * Maps each row of a custom SQL query to one lot of one article in one store with its quantity
 * still free to use, and exposes the article and lot group behind it through lazy loading. The
 * query subtracts pending issue and document-lot quantities from stock and adds pending
 * document-line quantities, so the figure reflects work not yet posted.
 */
using Hydra.Enova;
using Worm;

namespace Logistyka.Web.Models
{
    [DbCustomQuery(QueryType.Select,
        @"SELECT {0} * FROM (SELECT GD.Id, GRZ.Magazyn StoreId, GD.Towar ArticleId, J.Kod Um, GD.Numer LotShortcut, GRZ.IloscValue - ISNULL(INQ.Qty, 0) -  ISNULL(RWQ.Qty, 0) + ISNULL(PWQ.Qty, 0) AS AvalQty
FROM(SELECT Z.PartiaPartiaTowaru, Z.Magazyn, SUM(Z.IloscValue) IloscValue FROM Zasoby Z  GROUP BY Z.PartiaPartiaTowaru, Z.Magazyn) AS GRZ
JOIN GrupyDostaw GD on GD.Id = GRZ.PartiaPartiaTowaru
JOIN Towary T ON T.Id = GD.Towar
JOIN Jednostki J ON J.Id = T.Jednostka
LEFT JOIN(SELECT IT.HMItemID, ISS.StoreID, LISS.LotGroupShortcut, SUM(LISS.Quantity) Qty FROM Manufacture.WorkOrderIssue ISS
    JOIN Manufacture.Item IT ON IT.Id = ISS.ItemId
JOIN Manufacture.LotIssue LISS ON LISS.WorkOrderIssueId = ISS.ID WHERE ISS.StoreDocumentId = 0 GROUP BY IT.HMItemID, ISS.StoreID, LISS.LotGroupShortcut) AS INQ ON INQ.HMItemID = T.ID AND INQ.LotGroupShortcut = GD.Numer AND INQ.StoreID = GRZ.Magazyn
LEFT JOIN(SELECT LL.Lot, L.ArticleID, SUM(LL.Quantity) Qty FROM Manufacture.HmDocumentLot LL JOIN Manufacture.HMDocumentLine L ON L.Id = LL.DocumentLineId  WHERE L.ForeignId = 0 GROUP BY LL.Lot, L.ArticleId ) AS RWQ ON RWQ.Lot = GD.Numer AND RWQ.ArticleId = T.ID
LEFT JOIN(SELECT L.Lot, L.ArticleID, SUM(L.Quantity) Qty FROM Manufacture.HMDocumentLine L WHERE L.ForeignId = 0 GROUP BY L.Lot, L.ArticleId ) AS PWQ ON PWQ.Lot = GD.Numer AND PWQ.ArticleId = T.ID
WHERE GRZ.IloscValue - ISNULL(INQ.Qty, 0) -  ISNULL(RWQ.Qty, 0) + ISNULL(PWQ.Qty, 0) > 0) AS StockLot {1}",
        null)]
    public class StockLot : DbObject<StockLot>
    {
        private Article _article;
        private LotGroup _lot;

        [DbField]
        public int StoreId { get; set; }

        [DbField]
        public int ArticleId { get; set; }

        [DbField]
        public string LotShortcut { get; set; }

        [DbField]
        public double AvalQty { get; set; }

        [DbField]
        public string Um { get; set; }

        public Article Article => _article ?? (_article = DbObject<Article>.Get(ArticleId));


        // The lot group is looked up by shortcut and article, so loading it also loads Article if
        // that has not been loaded yet.
        public LotGroup Lot => _lot ?? (_lot = LotGroup.Get(LotShortcut, Article));
    }
}
