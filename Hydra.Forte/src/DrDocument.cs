using System;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Pojedynczy dokument w zarządzaniu dokumentami.
    /// </summary>
    [DbTable("dr.Documents", TableFlags.Cached)]
    public sealed class DrDocument : DrBase<DrDocument>
    {
        private DbSet<DrAttachment> _attachments;

        /// <summary>
        /// Pobiera lub ustawia numer dokumentu.
        /// </summary>
        [DbField]
        public string Number { get; set; }

        /// <summary>
        /// Pobiera lub ustawia datę wystawienia dokumentu.
        /// </summary>
        [DbField]
        public DateTime IssueDate { get; set; }

        /// <summary>
        /// Pobiera lub ustawia opis dokumentu.
        /// </summary>
        [DbField]
        public string Description { get; set; }

        /// <summary>
        /// Pobiera zestaw załączników dla dokumentu.
        /// </summary>
        public DbSet<DrAttachment> Attachments => _attachments ?? (_attachments = DocumentsAttachments.Load(this));

        /// <summary>
        /// Pobiera dokument o określonym identyfikatorze GUID.
        /// </summary>
        /// <param name="guid">Identyfikator GUID dokumentu.</param>
        public static DrDocument Get(Guid guid)
        {
            return Get(drd => drd.Guid == guid);
        }
    }
}
