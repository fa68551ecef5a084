/*
 * Registers the event and action-script tables for the module. Install first renames tables stored
 * under older names to the current ones, then runs the base installation, and gathers the outcome
 * of every step in one Result.
 */
using System.Collections.Generic;
using Worm.Ui.Core.Events;

namespace Worm.Ui.Core
{
  public class EventModule : WormModule
  {
    public override IEnumerable<TableAdapter> RegisteredAdapters
    {
      get
      {
        yield return DbObject<ApplicationEvents>.Adapter;
        yield return DbObject<ObjectEvents>.Adapter;
        yield return DbObject<ActionScript>.Adapter;
      }
    }

    public override Result Install()
    {
      var res = new Result();

      res.Append(DbObject<ApplicationEvents>.Adapter
        .RenameTableFrom("UiApplicationEvent"));
      res.Append(DbObject<ObjectEvents>.Adapter
        .RenameTableFrom("DbObjectEvent"));

      return
        res.Append(base.Install());
    }
  }
}
