/*
 * Drives a step-by-step paint filling form: each request rebuilds a Fill from posted values plus
 * the latest scan, MoveNext validates the current step and advances, and Save records the fill on
 * the campaign. Step numbers run from lot scan to confirmation, and validation can skip the EAN
 * steps when the campaign already has an activator or thinner or the quantity is zero. Paint,
 * activator and thinner items come from the shared Campaign and are set on it during Save only if
 * still empty.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Location;

namespace Logistyka.Web.Models.Campaign
{
  public class Fill : CampaignStepBase
  {
    #region constants

    public const int PaintLotStepNo = 1;
    public const int PaintQtyStepNo = 2;
    public const int ActivQtyStepNo = 3;
    public const int ActivEanStepNo = 4;
    public const int ThinnerQtyStepNo = 5;
    public const int ThinnerEanStepNo = 6;
    public const int WaterQtyStepNo = 7;
    public const int LastStepNo = 8;

    #endregion

    #region constructors

    public Fill() { }
    public Fill(int currentStep, string scanedCode, string lotShortcut,
                double paintQty, double activQty, double thinnerQty, double waterQty, string activEan, string thinnEan)
      : base(currentStep)
    {
      // A scanned code overrides the carried value only on its matching step and only when not
      // blank; on other steps the posted lot and EAN values pass through unchanged.
      LotShortcut = currentStep == PaintLotStepNo && !string.IsNullOrWhiteSpace(scanedCode) ?
                      scanedCode : lotShortcut;
      ActivatorEan = currentStep == ActivEanStepNo && !string.IsNullOrWhiteSpace(scanedCode)
                       ? scanedCode : activEan;
      ThinnerEan = currentStep == ThinnerEanStepNo && !string.IsNullOrWhiteSpace(scanedCode)
                    ? scanedCode : thinnEan;
      // The lot is looked up again on each construction, so PaintLot always follows LotShortcut as
      // chosen above.
      PaintLot = LotGroup.Get(LotShortcut);
      PaintQty = paintQty;
      ActivQty = activQty;
      ThinnerQty = thinnerQty;
      WaterQty = waterQty;
      _scanedCode = scanedCode;
    }

    #endregion

    #region properties

    public LotGroup PaintLot { get; set; }

    public Lorvirix.Manufacture.Business.Item Paint => Campaign.PaintItem;

    /// <summary>
    /// Aktualny artykuł farby.
    /// </summary>
    /// <remarks>
    /// Uwaga: Może być inny niż artykuł na zleceniu,
    /// w przypadku kiedy zleceniu jest partia a nie artykuł.
    /// W przypadku tych zleceń każde kolejne zlecenia muszą mieć artykuł.
    /// ale kolejna partia może mieć artykuł który jest podstawieniem.
    /// </remarks>
    public IArticle PaintArticle => Paint != null ? Paint.Article : PaintLot?.Article;

    /// <summary>
    /// Artykuł którym pracuje system.
    /// </summary>
    public IArticle ActivatorArticle => Activator != null ? Activator.Article : GetByEan(ActivatorEan);
    public IArticle ThinnerArticle => Thinner != null ? Thinner.Article : GetByEan(ThinnerEan);

    public Lorvirix.Manufacture.Business.Item Activator => Campaign.ActivatorItem;

    public Lorvirix.Manufacture.Business.Item Thinner => Campaign.ThinnerItem;

    public double PaintQty { get; set; }
    public string LotShortcut { get; set; }

    public string ActivatorEan { get; set; }

    public string ThinnerEan { get; set; }

    public double ActivQty { get; set; }
    public double ThinnerQty { get; set; }

    public double WaterQty { get; set; }

    public int? FillId { get; set; }

    public double TotalQty => PaintQty + ActivQty + ThinnerQty + WaterQty;

    public override string StepInfo => CurrentStep switch
    {
      PaintLotStepNo => "Zeskanuj nr partii farby",
      PaintQtyStepNo => "Wprowadź ilość farby",
      ActivEanStepNo => "Zeskanuj kod EAN aktywatora",
      ActivQtyStepNo => "Wprowadź ilość aktywatora",
      ThinnerEanStepNo => "Zeskanuj kod EAN rozcieńczalnika",
      ThinnerQtyStepNo => "Wprowadź ilość rozcieńczalnika",
      WaterQtyStepNo => "Wprowadź ilość wody",
      LastStepNo => "Zatwierdź",
      _ => base.StepInfo,
    };

    /// <summary>
    /// Evaluating this runs Valid, so it also applies Valid's changes to CurrentStep, ActivQty and
    /// WarningMsg.
    /// </summary>
    public virtual string StepError => Valid().ToString();

    public Worm.DbSet<PaintFill> Fills => Campaign.Fills;

    public string Um => Settings.Instance.LocationOperationUm;

    #endregion

    #region methods

    /// <summary>
    /// Besides returning errors, Valid changes state: it may advance CurrentStep so that MoveNext's
    /// own increment skips a step, fill ActivQty from the bill of materials, or set WarningMsg.
    /// </summary>
    private Worm.Result Valid()
    {
      Worm.Result result = new();

      switch (CurrentStep)
      {
        case PaintLotStepNo:
          if (PaintLot == null || PaintLot.IsNew)
          {
            result.AddError("Błędny nr partii " + _scanedCode);
            break;
          }

          if (Paint != null && !VerifyPaint())
            result.AddError("Partia " + PaintLot.Shortcut + " zawiera " + PaintLot.Article.Shortcut + " w kampanii występuje " + Paint.Shortcut + "  ");
          break;

        case PaintQtyStepNo:
          // Usable paint is the lot's available quantity minus what fills have not issued yet; for
          // example Available 50 and 20 not issued allow at most 30, so 35 fails.
          if (PaintQty > PaintLot.Available - PaintFill.GetNotIssuedQty(PaintLot))
            result.AddError(string.Format("Podana ilość {0} przekracza ilość dostępna w partii {1}",
                                          PaintQty, PaintLot.Shortcut));
          if (result.Succeed)
          {
            Lorvirix.Manufacture.Business.BOMLine activator = Campaign.Activator;
            if (activator != null)
              ActivQty = Math.Truncate((double)activator.Quantity * PaintQty / (double)activator.BaseBom.BatchSize * 1000) / 1000;
          }
          break;

        case ActivQtyStepNo:
          if (Activator != null)
          {
            CheckActivatorQty();
            // This increment plus the one in MoveNext jumps from step 3 to step 5, skipping the
            // activator EAN scan because the campaign already holds an activator; a zero quantity
            // skips it the same way.
            CurrentStep++;
          }
          else if (Math.Abs(ActivQty) < double.Epsilon)
            CurrentStep++;
          break;

        case ActivEanStepNo:
          Article activ = GetByEan(ActivatorEan);
          if (activ == null)
          {
            result.AddError("Błędny kod EAN " + _scanedCode);
            return result;
          }

          var group = (string)activ.NativeFeatures[PaintCampaign.ArticleGroupFeature].Value ?? string.Empty;
          // Backslashes are trimmed from both ends before the case-insensitive suffix test, so a
          // group value ending in a backslash after the name still passes.
          if (result.Succeed && !group.Trim('\\').EndsWith("Utwardzacz", StringComparison.InvariantCultureIgnoreCase))
            result.AddError("Błędna wartość cechy " + PaintCampaign.ArticleGroupFeature + "='" + group + "'");
          if (result.Succeed) CheckActivatorQty();
          break;

        case ThinnerQtyStepNo:
          // Like the activator step, this never reports an error; it only skips the thinner EAN
          // step when a thinner is already set or the quantity is zero.
          if (Thinner != null || Math.Abs(ThinnerQty) < double.Epsilon)
            CurrentStep++;
          break;

        case ThinnerEanStepNo:
          Article thinner = GetByEan(ThinnerEan);
          if (thinner == null)
          {
            result.AddError("Błędny kod EAN " + _scanedCode);
            return result;
          }

          var thinnerGroup = (string)thinner.NativeFeatures[PaintCampaign.ArticleGroupFeature].Value ?? string.Empty;
          if (result.Succeed && !thinnerGroup.Trim('\\').EndsWith("Rozcieńczalnik", StringComparison.InvariantCultureIgnoreCase))
            result.AddError("Błędna wartość cechy " + PaintCampaign.ArticleGroupFeature + "='" + thinnerGroup + "'");
          break;
      }

      return result;
    }

    private bool VerifyPaint()
    {
      int lotArticleId = PaintLot.Article.Id;
      // A lot matches when its article is the campaign paint article or appears on either side of
      // any substitute pair of that article.
      return lotArticleId == Paint.ArticleId
          || Paint.Article.AllSubstitutes.Any(s => s.ArticleId == lotArticleId || s.ArticleSubstituteId == lotArticleId);
    }

    private static Article GetByEan(string ean)
    {
      // Null or empty EANs return null without querying; otherwise the article whose barcode
      // equals the code is returned.
      return string.IsNullOrEmpty(ean) ? null : Hydra.Enova.Article.Get(article => article.Barcode == ean);
    }

    private void CheckActivatorQty()
    {
      // Only a warning, not an error: 0.3 activator to 10 paint is 3%, above the 0.02 ratio.
      if (ActivQty / PaintQty > 0.02)
        WarningMsg = "Ilość aktywatora przekracza 2% ilości farby! ";
    }

    public virtual void MoveNext()
    {
      IsValid = Valid().Succeed;
      // The last step is never passed, so repeated calls there only revalidate.
      if (CurrentStep != LastStepNo && IsValid)
        CurrentStep++;
    }

    public Worm.Result Save()
    {
      PaintCampaign campaign = Campaign;
      // Items are assigned to the campaign and the campaign saved only after AddFill succeeds; its
      // result is appended so the caller sees both outcomes.
      Worm.Result result = campaign.AddFill(PaintLot, PaintQty, ActivQty, ThinnerQty, WaterQty);
      if (result.Succeed)
      {
        var paintItem = PaintLot?.IsNew == false ? GetOrCreateItem(PaintLot.Article) : null;
        if (Paint == null && PaintLot != null && !PaintLot.IsNew)
          campaign.PaintItem = paintItem;

        Article activatorArticle = GetByEan(ActivatorEan);
        if (Activator == null && activatorArticle != null)
          campaign.ActivatorItem = GetOrCreateItem(activatorArticle);

        Article thinnerArticle = GetByEan(ThinnerEan);
        if (Thinner == null && thinnerArticle != null)
          campaign.ThinnerItem = GetOrCreateItem(thinnerArticle);

        result.Append(campaign.Save());
      }
      return result;
    }

    private static Lorvirix.Manufacture.Business.Item GetOrCreateItem(IArticle article)
    {
      // Reuses the item already linked to the article, otherwise creates an input item; the cast
      // requires the article to be an Article instance.
      var item = Lorvirix.Manufacture.Business.Item.Get(it => it.ArticleId == article.Id)
              ?? new Lorvirix.Manufacture.Business.Item
                 {
                   Type = Lorvirix.Manufacture.Business.ItemType.InputItem,
                   Article = (Article)article
                 };
      if (item.IsNew)
        item.Save();
      return item;
    }

    #endregion
  }
}
