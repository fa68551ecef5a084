using Worm;
using Worm.Attachments;

namespace Hydra.Enova
{
    /// <summary>
    /// Reprezentuje podmiot.
    /// </summary>
    public sealed class Contractor : ContractorBase<Contractor>, IAttachable
    {
        private DbSet<Worm.Attachments.Attachment> _attachments;

        /// <summary>
        /// Pobiera zestaw rejestrów zdarzeń odwołujących się do danego obiektu.
        /// </summary>
        DbSet<Worm.Attachments.Attachment> IAttachable.Attachments => _attachments ?? (_attachments = Worm.Attachments.Attachment.Load(this));
    }
}
