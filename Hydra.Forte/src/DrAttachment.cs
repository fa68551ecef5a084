using System.Diagnostics;
using System.IO;
using Worm;

namespace Hydra.Forte
{
    /// <summary>
    /// Pojedynczy załącznik w zarządzaniu dokumentami.
    /// </summary>
    [DbTable("dr.Attachments", TableFlags.Cached)]
    public class DrAttachment : DrBase<DrAttachment>
    {
        /// <summary>
        /// Pobiera lub ustawia nazwę załącznika.
        /// </summary>
        [DbField]
        public string Name { get; set; }

        /// <summary>
        /// Pobiera lub ustawia zawartość załącznika.
        /// </summary>
        [DbField]
        internal byte[] Content { get; set; }

        /// <summary>
        /// Pobiera lub ustawia rozmiar załącznika.
        /// </summary>
        [DbField]
        public long Size { get; set; }

        /// <summary>
        /// Pobiera lub ustawia uwagi dotyczące załącznika.
        /// </summary>
        [DbField]
        public string Comments { get; set; }

        /// <summary>
        /// Otwiera załącznik w programie domyślnym.
        /// </summary>
        public void Open()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(Name));
            File.WriteAllBytes(path, Content);
            Process.Start(path);
        }
    }
}
