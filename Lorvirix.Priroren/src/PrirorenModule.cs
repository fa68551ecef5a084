using System.Collections.Generic;
using Worm;

namespace Lorvirix.Priroren;
public class PrirorenModule : WormModule
{
    protected override Result Init()
    {
        // Modify operations get notified through the adapters this module registers, before the
        // base module initialises.
        Worm.Notification.Notifier.RegisterAdapters(OperationType.Modify, RegisteredModulesAdapters);
        return base.Init();
    }

    public override IEnumerable<TableAdapter> RegisteredAdapters
    {
        get
        {
            // Adapter order follows the listing: campaign, scrap, line, fill.
            yield return DbObject<PaintCampaign>.Adapter;
            yield return DbObject<PaintScrap>.Adapter;
            yield return DbObject<PaintLine>.Adapter;
            yield return DbObject<PaintFill>.Adapter;
        }
    }
}
