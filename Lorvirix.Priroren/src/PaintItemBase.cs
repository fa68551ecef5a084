/*
 * Links a paint item to its campaign by id and stores an issue number and an ordinal. The Campaign
 * getter loads the campaign from PaintCampaignId on first read and caches it. The setter updates
 * both the campaign and the id, writing ZeroId for null.
 */
using Lorvirix.Manufacture.Business;
using Worm;

namespace Lorvirix.Priroren;
public abstract class PaintItemBase<T> : PaintBase<T> where T : PaintItemBase<T>, new()
{
    PaintCampaign _campaign;

    [DbField(FieldFlags.NRU)]
    public virtual int PaintCampaignId { get; set; }

    [DbField(FieldFlags.Nullable | FieldFlags.Protected)]
    public int? Issue { get; set; }

    [DbField]
    public int OrdinalNo { get; set; }
        
    protected PaintItemBase() { }
        
    protected PaintItemBase(PaintCampaign campaign) 
    { 
        Campaign = campaign; 
    }
        
    protected PaintItemBase(PaintCampaign campaign, int ordinalNo) : this(campaign) => OrdinalNo = ordinalNo;

    public override WorkOrderLine WorkOrderLine { get; set; }

    public PaintCampaign Campaign
    {
        get => _campaign ??= DbObject<PaintCampaign>.Get(PaintCampaignId);
        set
        {
            _campaign = value;
            PaintCampaignId = _campaign == null ? DbObject.ZeroId : _campaign.Id;
        }
    }

    public void SetIssued(int? currnetIssueNo)
    {
        // The issue number is saved at once, together with any other pending changes.
        Issue = currnetIssueNo;
        Save();
    }
}
