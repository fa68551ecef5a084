/*
 * Supplies the current paint campaign's not-issued lines to a view, optionally only finished ones,
 * together with quantity and flag values passed through from the request.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Priroren;

namespace Logistyka.Web.Models.Campaign
{
  public class LinesList
  {
    public double? Qty;
    public bool? End;

    #region constructors

    public LinesList()
    { }

    public LinesList(double? qty, bool? end, bool? onlyDone, bool? isUnload)
    {
      Qty = qty;
      End = end;
      OnlyDone = onlyDone;
      IsUnload = isUnload;
    }

    #endregion

    #region properties

    public IEnumerable<PaintLine> Lines
    {
      get
      {
        // The campaign is fetched on every read, so the list reflects its current lines.
        var paintCampaign = (PaintCampaign)CampaignBase.GetCampaign();
        // Null and false OnlyDone both return all not-issued lines.
        return OnlyDone == true
          ? paintCampaign.NotIssuedLines.Where(pl => pl.IsDone)
          : paintCampaign.NotIssuedLines;
      }
    }

    public bool? OnlyDone;
    public bool? IsUnload;

    #endregion
  }
}
