/*
 * Registers the attachment table's adapter as the one adapter this module yields.
 */
using System.Collections.Generic;

namespace Worm.Attachments
{
    public sealed class AttachmentModule : WormModule
    {
        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get { yield return Attachment.Adapter; }
        }
    }
}
