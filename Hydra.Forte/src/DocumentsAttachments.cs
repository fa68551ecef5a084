using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Relacja dokumentów i załączników w zarządzaniu dokumentami.
    /// </summary>
    [DbTable("dr.DocumentsAttachments", TableFlags.Cached)]
    public sealed class DocumentsAttachments : DrBase<DocumentsAttachments>
    {
        /// <summary>
        /// Pobiera lub ustawia identyfikator dokumentu.
        /// </summary>
        [DbField]
        public int DocumentId { get; set; }

        /// <summary>
        /// Pobiera lub ustawia identyfikator załącznika.
        /// </summary>
        [DbField]
        public int AttachmentId { get; set; }

        /// <summary>
        /// Pobiera zestaw załączników dla dokumentu.
        /// </summary>
        /// <param name="document">Dokument, dla którego pobiera załączniki.</param>
        public static DbSet<DrAttachment> Load(DrDocument document)
        {
            var attachments = Where(da => da.DocumentId == document.Id)
                              .Load().GetVector<int>("AttachmentId");
            return DrAttachment.WhereIn(da => da.Id, attachments).Load();
        }
    }
}
