/*
 * Builds documents by writing named fields and sections into an I/O record, then hands that record
 * with a base kind to a function object for import. Both the record and the function object are
 * created on first use and reused, so field writes pile up in the same record until ClearIoRec
 * drops it and the next write starts a new one. Relation and address methods load objects by id
 * and collect failures in a Result. When something fails, they pull the factory's pending system
 * messages into that Result.
 */
using System;
using Hydra.Forte;
using Worm;

namespace Forte.Api;

public class DocumentCreator(CFactory factory)
{
    private readonly CFactory _factory = factory;

    private CIoRec? _ioRec;

    /// <summary>
    /// Created lazily; after ClearIoRec nulls the field, the next access creates a fresh record.
    /// </summary>
    private CIoRec IoRec => _ioRec ?? (_ioRec = _factory.Create<CIoRec>());
    private CFunction _cFunction;

    private CFunction CFunction => _cFunction ?? (_cFunction = _factory.Create<CFunction>());

    /// <summary>
    /// On a failed load this appends the failure to the caller's result and returns null, so
    /// callers check result.Succeed before using the object.
    /// </summary>
    private T LoadObject<T>(int id, Result result) where T : CHmObject, new()
    {
        var obj = _factory.Create<T>();
        var r = obj.LoadById(id);
        if (r.Succeed)
            return obj;

        result.Append(r);
        return default;
    }

    private void BeginSec(string name) => IoRec.BeginSection(name);

    private void EndSec() => IoRec.EndSection();

    /// <summary>
    /// The record is not cleared here; fields written so far remain until ClearIoRec is called.
    /// </summary>
    public int Import(HmBase hmBase) => CFunction.Import(IoRec, hmBase);

    private void SetField(string field, object value) => IoRec.SetField(field, value);

    public void ClearIoRec() => _ioRec = null;

    public void IssueMmp(int mmMinusId) => CFunction.CreateStoreDocument(mmMinusId);

    public Result CreateStoreRelation(int idDoc, int idDoc2)
    {
        var result = new Result();

        var storeDoc = LoadObject<CStoreDocument>(idDoc, result);
        if (result.Succeed)
            result.Append(storeDoc.CreateOtherRelation(HmBase.StoreDocument, idDoc2));

        return result;
    }

    public Result CreateOrderRelation(int storeDocId, int orderId, bool other)
    {
        var result = new Result();
        if (other)
        {
            var order = LoadObject<CSalesOrder>(orderId, result);
            if (result.Succeed)
                result.Append(order.CreateOtherRelation(HmBase.StoreDocument, storeDocId));
        }
        else
        {
            result.Append(CFunction.RelateOrderWithStoreDocument(orderId, storeDocId));
        }

        // Runs in both branches, even when the relation step failed, and its outcome is merged
        // into the same result.
        result += CopyAddress(storeDocId, orderId);

        return result;
    }

    public Result CopyAddress(int storeDocId, int orderId)
    {
        var result = new Result();

        var order = LoadObject<CSalesOrder>(orderId, result);

        if (result.Succeed)
        {
            // Uses a newly created function object rather than the cached CFunction.
            var cFunction = _factory.Create<CFunction>();
            result += cFunction.CopyAddress(order, storeDocId);
            // System messages are collected only when the copy failed.
            if (result.Fail)
                result += GetSystemMessages();
        }

        return result;
    }

    public int Confirm(HmBase hmBase, int bufferDocId)
        => CFunction.Confirm(hmBase, bufferDocId);

    /// <summary>
    /// Drains the factory's message queue, so each message is reported once.
    /// </summary>
    public Result GetSystemMessages() => _factory.Messages.ToResultAndClear();

    public void CreateLotSection(string lotShortcut, double quantity)
    {
        // Field writes between BeginSec and EndSec belong to the named section, so each Begin
        // needs its matching End.
        BeginSec("Dostawa");
        SetField("ilosc", quantity);
        SetField("nazwa_dostawy", lotShortcut);
        EndSec();
    }

    public void SetLineBaseAttr(string shortcut, double quantity, string um, string description)
    {
        SetField("kod", shortcut);
        SetField("ilosc", quantity);
        SetField("jednostkaMiary", um);
        SetField("opis", description);
    }
    
    public void SetDocumentBaseAtrr(
        string defShortcut,
        string seriesShortcut,
        string storeShortcut,
        string description = null,
        string noteText = null,
        short? marker = null)
    {
        SetField("typDk", defShortcut);
        SetField("seria", seriesShortcut);
        SetField("dzial", storeShortcut);

        if (!string.IsNullOrEmpty(description))
            SetField("opis", description);

        if (!string.IsNullOrEmpty(noteText))
            SetField("notatka", noteText);

        // Cast to int so SetField formats it as a whole number with "N0".
        if (marker != null)
            SetField("znacznik", (int)marker);
    }

    public void SetDocDates(DateTime issueData, DateTime operationDate)
    {
        SetField("dataWystawienia", issueData);
        SetField("dataOperacji", operationDate);
    }

    public void SetDocLotReservation()
    {
        //rezerwacja co wsadowe 2
        SetField("rezerwacja", 2);
    }

    public void CreateContractorSection(string contractorShortcut)
    {
        BeginSec("danekh");
        SetField("KhKod", contractorShortcut);
        EndSec();
    }

    /// <summary>
    /// The action is expected to write fields, for example through SetLineBaseAttr and
    /// SetLineValue, which then fall inside this line section.
    /// </summary>
    public void CreateLineSec(Action crateAction)
    {
        BeginSec("pozycja dokumentu");
        crateAction.Invoke();
        EndSec();
    }

    /// <summary>
    /// A null argument skips its field entirely, leaving it absent from the record.
    /// </summary>
    public void SetLineValue(double? netValue = null, double? price = null)
    {
        if (netValue != null)
            SetField("wartosc", (double)netValue);

        if (price != null)
            SetField("cena", (double)price);
    }


    public void SetLineLot(string lotShortcut) => SetField("nazwaDostawy", lotShortcut);

    /// <summary>
    /// Mutates and returns the same result passed in, adding the text and then any drained system
    /// messages.
    /// </summary>
    public Result AddSystemError(Result result, string text)
    {
        result.AddError(text);
        result.Append(GetSystemMessages());
        return result;
    }
}
