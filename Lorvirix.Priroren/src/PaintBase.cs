/*
 * Finds the paint, activator, thinner and material input lines in the bill of materials of a
 * work-order line and caches each one after it is first found. GetIngredient returns the first
 * input line whose article group feature, with backslashes trimmed from both ends, ends with the
 * given group value, ignoring case. The static feature-definition properties look up a
 * WorkOrderIssue feature definition by name, and create and save it when it is absent, so reading
 * one can write to the store.
 */
using System;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using Enova = Hydra.Enova;

namespace Lorvirix.Priroren;
public abstract class PaintBase<T> : Worm.Authentication.AuthorizedObject<T>, IFeaturable where T : PaintBase<T>, new()
{
    public const string PaintFeatValue = "Farba";
    public const string ActivFeatValue = "Utwardzacz";
    public const string ThinnerFeatValue = "Rozcieńczalnik";

    BOMLine _paint, _activator, _thinner, _material;    
    FeatureSet _features;

    public abstract WorkOrderLine WorkOrderLine { get; set; }     

    /// <summary>
    /// The ??= operator caches only results that are not null, so when no line matches, or
    /// WorkOrderLine is null or new, the search runs again on every read. A cached line is kept
    /// even if WorkOrderLine is replaced later.
    /// </summary>
    public BOMLine Paint => _paint ??= GetIngredient(PaintFeatValue, WorkOrderLine);

    public BOMLine Activator => _activator ??= GetIngredient(ActivFeatValue, WorkOrderLine);

    public BOMLine Thinner => _thinner ??= GetIngredient(ThinnerFeatValue,  WorkOrderLine);

    /// <summary>
    /// Unlike GetIngredient, this does not check IsNew. A null feature value becomes an empty
    /// string, so lines whose articles lack a RodzajSzkła value are skipped.
    /// </summary>
    public BOMLine Material => _material ??= WorkOrderLine?.BOM.ItemLines.FirstOrDefault(it => it.Input && !string.IsNullOrEmpty((string)(it.Item.Article.NativeFeatures["RodzajSzkła"].Value ?? string.Empty)));

    public static FeatureDef IssueFeatDef
    {
        get
        {
            // The first read with no stored definition creates and saves it, and later reads find
            // the saved one.
            var featDef = FeatureDef.Get(typeof(WorkOrderIssue), "IssueNumber");
            if (featDef is null)
            {
                featDef = new FeatureDef(FeatureDefKind.String, typeof(WorkOrderIssue), typeof(string), "IssueNumber");
                featDef.Save();
            };
            return featDef;
        }
    }
    public static FeatureDef PaintLineIdFeatDef
    {
        get
        {
            var featDef = FeatureDef.Get(typeof(WorkOrderIssue), "PaintLineId");
            if (featDef is null)
            {
                featDef = new FeatureDef(FeatureDefKind.String, typeof(WorkOrderIssue), typeof(int), "PaintLineId");
                featDef.Save();
            };
            return featDef;
        }
    }
    public static FeatureDef CategoryFeatDef
    {
        get
        {
            var featDef = FeatureDef.Get(typeof(WorkOrderIssue), "Category");
            if (featDef is null)
            {
                featDef = new FeatureDef(FeatureDefKind.String, typeof(WorkOrderIssue), typeof(int), "Category");
                featDef.Save();
            };
            return featDef;
        }
    }
    public static FeatureDef CompleteFeatDef
    {
        get
        {
            var featDef = FeatureDef.Get(typeof(WorkOrderIssue), "Complete");
            if (featDef is null)
            {
                featDef = new FeatureDef(FeatureDefKind.String, typeof(WorkOrderIssue), typeof(bool), "Complete");
                featDef.Save();
            };
            return featDef;
        }
    }

    /// <summary>
    /// The set is created on first access, bound to this object, and reused after that.
    /// </summary>
    public FeatureSet Features => _features ??= new FeatureSet(this);

    public static BOMLine GetIngredient(string group, WorkOrderLine wol)
    {
        if (wol is null || wol.IsNew) return null;
        // For example, a group value of "X\Farba\" is trimmed to "X\Farba", which ends with
        // "Farba" and so matches PaintFeatValue.
        return wol.BOM.ItemLines.FirstOrDefault(il => il.Input && (il.Item.Article.NativeFeatures[PaintCampaign.ArticleGroupFeature].Value ?? string.Empty).ToString().Trim('\\').EndsWith(group, StringComparison.InvariantCultureIgnoreCase));
    }
}
