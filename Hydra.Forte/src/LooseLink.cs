/*
 * Represents rows of a link table restricted by a type filter and turns the far end of a link into
 * a document object. LinkDocument reads SecondBase to pick which document class to fetch by
 * SecondId. The same link class can therefore point at sales, purchase, store or order documents.
 */
namespace Hydra.Forte
{
    using global::Forte.Api;
    using Worm;

    [DbTable("HM.ZZ", "typ=155", TableFlags.TempStorageFake | TableFlags.LocalStorage)]
    public sealed class LooseLink : LinkBase<LooseLink>
    {
        IHmDocument _linkDocument;
        public IHmDocument LinkDocument
        {
            get
            {
                if (_linkDocument == null)
                {
                    // Any other base leaves the field null, so the property returns null and the
                    // switch runs again on each read.
                    switch (SecondBase)
                    {
                        case HmBase.SalesDocument:
                            _linkDocument = DbObject<SalesDocument>.Get(SecondId);
                            break;

                        case HmBase.PurchaseDocument:
                            _linkDocument = DbObject<PurchaseDocument>.Get(SecondId);
                            break;

                        case HmBase.StoreDocument:
                            _linkDocument = DbObject<StoreDocument>.Get(SecondId);
                            break;

                        case HmBase.SalesOrderDocument:
                            _linkDocument = DbObject<SalesOrderDocument>.Get(SecondId);
                            break;

                        case HmBase.PurchaseOrderDocument:
                            _linkDocument = DbObject<PurchaseOrderDocument>.Get(SecondId);
                            break;
                    }
                }
                // A document that was found stays cached, so later reads skip the lookup.
                return _linkDocument;
            }
        }
    }
}
