/*
 * Runs a two-step wizard that collects scanned external stands for one employee and then issues
 * them. In step one a scanned EAN is validated, and an accepted stand's id is appended to a
 * semicolon-separated list stored in UserData under owner "EM{EmployeeId}Stands", key "List". Save
 * turns that list back into stands. Issue then groups their stocks by sales order and saves one WZ
 * document per order, with relation lines and stand links. It also saves a WO document for
 * Storage3 stands and calls StandOperation.Dump on each target stand. The stored list is deleted
 * only when the whole issue succeeds, so a failed save keeps the scanned stands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using DbFactory = Worm.Factory;
using Logistyka.Web.Extensions;

namespace Logistyka.Web.Models
{
  public class IssueStandData : StepData
  {
    /// <summary>
    /// StepInfo and Valid switch on these step numbers, and MoveNext adds one, so step 1 leads to
    /// step 2.
    /// </summary>
    public const int LinesStepNo = 1;
    public const int LastStepNo = 2;

    public IssueStandData()
      : base(LinesStepNo)
    {
    }

    /// <summary>
    /// EmployeeId keys the stored list; with the parameterless constructor it stays 0 and the owner
    /// becomes "EM0Stands".
    /// </summary>
    public IssueStandData(int employeeId)
      : base(LinesStepNo)
    {
      EmployeeId = employeeId;
    }

    public int EmployeeId { get; set; }

    public string CurrentStandEan { get; set; }

    public override string StepError
    {
      // Validation is rerun on every read, so this reflects the current EAN and stored list.
      get { return Valid().ToString(); }
    }

    public override string StepInfo
    {
      get
      {
        switch (CurrentStep)
        {
          case LinesStepNo:
            return "Odczytaj stojak lub Zakończ";
          case LastStepNo:
            return "Zapisz i dalej";
          default:
            return base.StepInfo;
        }
      }
    }

    public IEnumerable<Stand> Lines
    {
      get
      {
        // Ids are joined by ';', so "12;40" yields stands 12 and 40. The Select is lazy: each
        // enumeration reloads every stand, and a non-numeric piece makes Convert.ToInt32 throw.
        var grData = UserData.GetValue<string>("EM" + EmployeeId + "Stands", "List");
        if (!string.IsNullOrEmpty(grData))
        {
          return grData.Split(';').Select(id => DbObject<Stand>.Get(Convert.ToInt32(id)));
        }
        else
        {
          return Enumerable.Empty<Stand>();
        }
      }
    }

    public Stand CurrentStand
    {
      // Returns an unsaved Stand instead of null when no stand matches, and Valid uses IsNew to
      // report that case.
      get { return Stand.GetByEan(CurrentStandEan) ?? new Stand(); }
    }

    private Result Valid()
    {
      var result = new Result();
      switch (CurrentStep)
      {
        case LinesStepNo:
          var stand = CurrentStand;
          if (stand.IsNew) result.AddError("Nie znaleziono stojaka o EAN=" + ScanedCode);
          else
          {
            // The checks are not exclusive, so one stand can add several errors.
            if (!stand.Definition.IsExternal)
              result.AddError("Stojak '" + stand.Shortcut + "' nie jest stojakiem zewnętrznym.");
            if (Lines.Contains(stand))
              result.AddError("Stojak już dodany do listy.");
            // For Storage3 stands the article must have stock available in the trading program; an
            // Available of 0 or less rejects the stand.
            if (stand.Definition.Ai == StandAi.Storage3 && stand.Article.GetStock().Available <= 0)
              result.AddError("Brak stojaka '" + stand.Article.Shortcut + "' na magazynie w programie handlowym.");
          }
          break;
        // The last step has no checks, so moving on from it always succeeds.
        case LastStepNo:
          break;
      }
      return result;
    }

    public override void MoveNext()
    {
      // IsValid is updated on every call, and the step advances only when no error was recorded.
      IsValid = Valid().Succeed;
      if (IsValid)
        CurrentStep++;
    }

    public Result Save()
    {
      var result = new Result();
      // The connection is set before Issue loads and saves documents.
      Extensions.HmSystemExtensions.SetConnection();
      result.Append(Issue(Lines.ToArray()));

      // Clearing the owner's UserData rows empties the scanned list, but only after every document
      // in Issue succeeded.
      if (result.Succeed)
      {
        var owner = "EM" + EmployeeId + "Stands";
        result.Append(DbObject<UserData>.Where(ud => ud.Owner == owner).Load().Delete());
      }
      return result;
    }

    /// <summary>
    /// Appends CurrentStand's id to the stored list: the first id is stored alone and later ones
    /// follow a ';', so "12" becomes "12;40". Duplicates are not checked here; Valid rejects a
    /// stand already in Lines.
    /// </summary>
    public Result SaveLine(int employeeId)
    {
      var owner = "EM" + EmployeeId + "Stands";
      var objects = UserData.GetValue<string>(owner, "List");
      if (string.IsNullOrEmpty(objects))
        objects = CurrentStand.Id.ToString();
      else
        objects += ";" + CurrentStand.Id.ToString();

      return UserData.SetValue<string>(owner, "List", objects);
    }

    public static Result Issue(Stand[] stands)
    {
      var result = new Result();
      // Stocks from all stands are grouped by the sales order of their work order line, giving one
      // WZ document per order.
      foreach (var stockByOrder in stands.SelectMany(s => s.Stocks).GroupBy(s => s.WorkOrderLine.SalesOrderLine.MainDocument))
      {
        var salesOrder = stockByOrder.Key;
        var storeDoc = CreateWzDoc(result, salesOrder, stockByOrder.Select(l => l).ToArray());
        // result accumulates across orders, so an error from any earlier order also makes this
        // check skip each later order.
        if (result.Fail)
          continue;

        var saveResult = storeDoc.Save();
        if (!saveResult.Succeed)
        {
          result.Append(saveResult);
          continue;
        }
        // The save result's Data carries the new document's id, which is used to reload it with
        // its shortcut and relations.
        var newDoc = DbObject<StoreDocument>.Get((int)saveResult.Data);
        result.AddInfo("Wystawiono dokument '" + newDoc.Shortcut + "'");
        result.Append(CreateStandLinks(newDoc, stockByOrder));

        // Distinct target stands of this order receive links and a dump, and only the Storage3
        // ones get WO lines.
        var targetStands = stockByOrder.Select(so => so.Target).Distinct().ToArray();
        var woStands = targetStands.Where(st => st.Definition.Ai == StandAi.Storage3).ToArray();
        if (woStands.Any())
        {
          var woDoc = CreateWoDoc(result, newDoc, woStands);
          // This cumulative check also covers errors CreateWoDoc added, which happen when the
          // definition, the relation or an article is missing.
          if (result.Succeed)
          {
            var woResult = woDoc.Save();
            if (woResult.Succeed)
            {
              var newWoDoc = DbObject<StoreDocument>.Get((int)woResult.Data);
              result.AddInfo("Wystawiono dokument '" + newWoDoc.Shortcut + "'");
            }
            else
              result.Append(woResult);
          }
        }
        // Runs for every target stand of the order, whether or not the WO document was saved.
        foreach (var stand in targetStands)
        {
          result.Append(StandOperation.Dump(stand));
        }
      }
      return result;
    }

    /// <summary>
    /// Each relation line of the saved document pairs a sales order line with a store document
    /// line. Every stand whose operation belongs to that sales order line is linked to the store
    /// line, with its quantity cast to int.
    /// </summary>
    private static Result CreateStandLinks(StoreDocument issuedDoc, IGrouping<SalesOrder, StandOperation> stockByOrder)
    {
      var result = new Result();
      foreach (var relationLine in issuedDoc.ParentRelations.SelectMany(cr => cr.Lines))
      {
        var salesOrderLine = DbObject<SalesOrderLine>.Get(sol => sol.DocumentId == relationLine.ParentId && sol.LineNr == relationLine.ParentLineNr);
        var storeDocLine = DbObject<StoreDocumentLine>.Get(sol => sol.DocumentId == relationLine.ChildId && sol.LineNr == relationLine.ChildLineNr);

        var stands = stockByOrder.Where(so => so.WorkOrderLine.SalesOrderLine.Id == salesOrderLine.Id).Select(so => so.Target).Distinct();
        foreach (var stand in stands)
        {
          result.Append(stand.AddAssignedLink(storeDocLine, (int)storeDocLine.Quantity));
        }
      }
      return result;
    }

    /// <summary>
    /// Builds an unsaved WO document related to the issued WZ, with one line per Storage3 stand at
    /// quantity 1 and the net "Podstawowa" price. It returns null after recording an error when the
    /// definition or relation is missing, and skips stands whose article is absent.
    /// </summary>
    private static StoreDocument CreateWoDoc(Result result, StoreDocument issuedDoc, Stand[] stands)
    {
      var defShortcut = "WO";
      var def = DocumentDef.Get(defShortcut);
      if (def == null)
      {
        result.AddError("Brak definicji dokumentu '" + defShortcut + "'");
        return null;
      }

      var doc = CreateDoc(result, def, issuedDoc.Store, issuedDoc.Contractor, null);
      var relationDef = ChildRelationDef.GetRelation(doc.DocumentDefId, issuedDoc.DocumentDefId);
      if (relationDef == null)
      {
        result.AddError(string.Format("Nie znaleziono definicji relacji dokumentu {0}-{1}", issuedDoc.DocumentDef.Shortcut, doc.DocumentDef.Shortcut));
        return null;
      }
      var documentRelation = DocumentRelation.Create(relationDef, issuedDoc, doc);
      foreach (var stand in stands.Where(stand => stand.Definition.Ai == StandAi.Storage3))
      {
        if (!stand.ArticleExists())
        {
          result.AddError("Brak towaru o kodzie EAN=" + stand.Ean + " w programie handlowym.");
          continue;
        }
        doc.Lines.Add(CreateLine(doc, stand.Article, 1, price: stand.Article.GetPrice(PriceDef.Get("Podstawowa")).Net));
      }

      doc.ChildRelations.Add(documentRelation);
      return doc;
    }

    public static StoreDocument CreateWzDoc(Result result, SalesOrder salesOrder, StandOperation[] operations)
    {
      var defShortcut = "WZ";
      var def = DocumentDef.Get(defShortcut);
      if (def == null)
      {
        result.AddError("Brak definicji dokumentu '" + defShortcut + "'");
        return null;
      }
      var store = salesOrder.Store;
      var doc = CreateDoc(result, def, store, salesOrder.Contractor, null);

      var relationDef = ChildRelationDef.GetRelation(doc.DocumentDefId, salesOrder.DocumentDefId);
      // A missing relation definition only records an error here; building continues, and Issue
      // skips the save because result then fails.
      if (relationDef == null)
        result.AddError(string.Format("Nie znaleziono definicji relacji dokumentu {0}-{1}", doc.DocumentDef.Shortcut, salesOrder.DocumentDef.Shortcut));
      var documentRelation = DocumentRelation.Create(relationDef, salesOrder, doc);
      // GetLines is a lazy iterator, so its AddLine calls on the relation run while AddRange
      // enumerates it.
      doc.Lines.AddRange(GetLines(documentRelation, doc, operations));
      doc.ChildRelations.Add(documentRelation);
      return doc;
    }

    private static IEnumerable<StoreDocumentLine> GetLines(DocumentRelation documentRelation, StoreDocument storeDocument, StandOperation[] operations)
    {
      // Operations sharing a work order line merge into one line: quantities 3 and 2 give a single
      // line of 5. It takes the sales order line's price and unit.
      foreach (var operationByOrderLine in operations.GroupBy(op => op.WorkOrderLine))
      {
        var workOrderLine = operationByOrderLine.Key;
        var soldArticle = workOrderLine.Product.Article;
        var salesOrderLine = workOrderLine.SalesOrderLine;
        var um = salesOrderLine.Um;
        var qty = operationByOrderLine.Sum(op => op.Quantity);

        var line = CreateLine(storeDocument, soldArticle, qty,
          price: salesOrderLine.Price, um: um);
        // Adds a relation line tied to the sales order line number for each document line yielded.
        documentRelation.AddLine(salesOrderLine.LineNr);

        yield return line;
      }
    }

    internal static StoreDocumentLine CreateLine(StoreDocument storeDocument, Article article,
      double qty,
      string lotShortcut = null,
      CurrencyValue? price = null,
      int? lotId = null,
      string um = null)
    {
      // A negative quantity is stored positive, so -4 becomes 4.
      var docQuantity = Convert.ToDouble(Math.Abs(qty));
      // Falls back to a new PriceDef when the document definition has none, and that price
      // definition is used only when no price is passed.
      var priceDef = ((DocumentDef)storeDocument.DocumentDef).PriceDef ?? new PriceDef();
      var line = new StoreDocumentLine
      {
        Article = article,
        Description = article.Name,
        Quantity = docQuantity,
        Um = string.IsNullOrEmpty(um) ? article.Um : um,
        Date = Factory.DbNow,
        Price = price ?? article.GetPrice(priceDef).Net
      };
      // A lot group is created only for a non-blank shortcut.
      if (!string.IsNullOrWhiteSpace(lotShortcut))
      {
        line.LotGroup = new LotGroup { Shortcut = lotShortcut };
      }
      if (lotId.HasValue)
      {
        line.LotId = lotId.Value;
      }
      return line;
    }

    /// <summary>
    /// Date and OperationDate share one database timestamp, and the description is its short date.
    /// Contractor and StoreTo are assigned only when given.
    /// </summary>
    public static StoreDocument CreateDoc(Result result, DocumentDef def, IStore store, IContractor contractor, Store storeTo)
    {
      var now = Factory.DbNow;
      var doc = new StoreDocument
      {
        Date = now,
        OperationDate = now,
        DocumentDef = def,
        Store = store,
        Description = now.ToShortDateString()
      };
      if (contractor != null)
        doc.Contractor = contractor;
      if (storeTo != null)
        doc.StoreTo = storeTo;
      return doc;
    }
  }
}
