/*
 * Maps a dictionary definition row in the DefSlownikow table to its GUID, name and table-list
 * text, and loads its attachments on demand.
 */
using System;
using Worm;
using Worm.Attachments;

namespace Hydra.Enova
{
    [DbTable("DefSlownikow", TableFlags.HasSQLId | TableFlags.VirtualFolders)]
    public class EnovaDictionaryDef : EnovaObject<EnovaDictionaryDef>, IGuidedEnovaObject
    {
        private DbSet<Attachment> _attachements;

        [DbField("tabele")]
        public string ObjectTypesName { get; set; }

        [DbField("Guid")]
        public Guid Guid { get; set; }

        [DbField("Nazwa", 200)]
        public string Name { get; set; }

        /// <summary>
        /// Attachments are loaded on first access and cached in the field, so later reads return
        /// the same set without loading again.
        /// </summary>
        public DbSet<Attachment> Attachments =>
            _attachements ?? (_attachements = Attachment.Load(this));
    }
}
