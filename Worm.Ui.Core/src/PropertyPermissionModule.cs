/*
 * Declares the property permission table as the module's only registered adapter.
 */
using System.Collections.Generic;

namespace Worm.Ui.Core
{
  public class PropertyPermissionModule : WormModule
  {
    public override IEnumerable<TableAdapter> RegisteredAdapters
    {
      get
      {
        yield return DbObject<PropertyPermission>.Adapter;
      }
    }
  }
}
