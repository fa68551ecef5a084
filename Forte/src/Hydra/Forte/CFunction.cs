/*
 * Wraps native calls on `_instance`, passing either an I/O record or a space-separated key=value
 * parameter string. Import picks the native import routine from the document base. Confirm,
 * CreateStoreDocument and DeleteObject send parameter strings. RelateOrderWithStoreDocument and
 * CopyAddress turn a nonzero native status into an error on a new Result.
 */
namespace Hydra.Forte
{
    using System;
    using Worm;
    using global::Forte.Api;


    [HmType("BFunkcja", HmBase.None)]
    public class CFunction : CHmObject
    {
        /// <summary>
        /// Returns the native status unchanged, and passes the same hmBase on to the chosen
        /// routine.
        /// </summary>
        public int Import(CIoRec ioRec, HmBase hmBase)
        {
            switch (hmBase)
            {
                case HmBase.StoreDocument:
                    return _instance.ImportMg(ioRec._instance, hmBase);
                case HmBase.SalesDocument:
                    return _instance.ImportSp(ioRec._instance, hmBase);
                case HmBase.PurchaseDocument:
                    return _instance.ImportZk(ioRec._instance, hmBase);
                case HmBase.SalesOrderDocument:
                    return _instance.ImportZo(ioRec._instance, hmBase);
                case HmBase.PurchaseOrderDocument:
                    return _instance.ImportZw(ioRec._instance, hmBase);
                default:
                    // Any other base, including HmBase.None, throws before native code is reached.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public int Confirm(HmBase hmBase, int bufferDocId)
        {
            // The base is sent as its integer value; bufferDocId 5 gives "idDk=5 baza=" followed
            // by that integer and " komunikaty=0".
            var s = string.Format("idDk={0} baza={1} komunikaty=0", bufferDocId, (int) hmBase);
            return _instance.WystawDokument(s);
        }

        public Result RelateOrderWithStoreDocument(int orderId, int storeDocId)
        {
            var result = new Result();
            var s = string.Format("id1={0} id2={1} utworz=1", orderId, storeDocId);
            var resultNative = _instance.PowiazanieZMdoMG(s);
            // Zero is success. Any other status adds an error quoting the parameter string, then
            // moves the factory's pending messages into the result and clears them.
            if (resultNative != 0)
            {
                result.AddError("Błąd przy tworzeniu związku ZAM-MG:" + s);
                result.Append(_factory.Messages.ToResultAndClear());
            }
            return result;
        }

        public Result CopyAddress(CDocument sourceDocument, int targetDocumentId)
        {
            var result = new Result();
            var ioRec = _factory.Create<CIoRec>();
            string sourceCode = sourceDocument._instance.DaneOd.NazwaAdresu;
            // The target id sits at the record's top level, while the address name must be written
            // between BeginSection and EndSection of DaneKh.
            ioRec.SetField("id", targetDocumentId);
            ioRec.BeginSection("DaneKh");
            ioRec.SetField("NazwaAdresu", sourceCode);
            ioRec.EndSection();
            int returnStaus = _instance.EditMg(ioRec._instance);
            // The nonzero status number is appended to the error text.
            if (returnStaus != 0)
                result.AddError("Bład przy kopiowaniu adressu " + returnStaus);
            return result;

        }

        public void CreateStoreDocument(int bufferDocId)
        {
            var s = string.Format("idDk={0} baza={1} komunikaty=0 tryb=1 kopiujDaty=1",
                bufferDocId, 33);
            // The native return value is not passed back to the caller.
            _instance.UtworzDokumentMg(s);
        }


        /// <summary>
        /// Usuwa obiektu określonego typu
        /// </summary>
        public Result DeleteObject<T>(int docId) where T : CHmObject
        {
            // The object name comes from T's HmType attribute, so DeleteObject<CFunction> sends
            // "obiekt=BFunkcja".
            var type =
               Worm.TypeHelper.GetAttribute<HmTypeAttribute>(typeof(T))
                   .Name;
            var param = string.Format("obiekt={0} id={1}", type, docId);
            int status = _instance.UsunObiekt(param);
            return GetResult("usuwanie obiektu", param, status);
        }
    }
}
