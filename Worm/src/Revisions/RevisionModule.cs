/*
 * Registers the Revision table adapter as the only adapter this module exposes.
 */
using System.Collections.Generic;

namespace Worm.Revisions
{ 
    public sealed class RevisionModule : WormModule
    {
        #region Overrides of WormModule
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get { yield return Revision.Adapter; }
        }
        #endregion
    }
}
