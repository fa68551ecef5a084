/*
 * Definicja numeru seryjnego: the kind of the number (MAC, BASE, ...).
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("SerialDefinition")]
    public class SerialDefinition : ManufactureObject<SerialDefinition>
    {
        public SerialDefinition()
        {
        }

        /// <summary>
        /// Builds an unsaved definition; Shortcut is checked only when it is saved.
        /// </summary>
        public SerialDefinition(string shortcut)
        {
            Shortcut = shortcut;
        }

        [DbField(50, FieldFlags.Indexed)]
        public string Shortcut { get; set; }

        /// <summary>
        /// Matches the shortcut exactly, with no trimming.
        /// </summary>
        public static SerialDefinition Get(string shortcut)
        {
            return DbObject<SerialDefinition>.Get(d => d.Shortcut == shortcut);
        }

        /// <summary>
        /// Base checks run first, then a blank or whitespace shortcut adds an error on Shortcut.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (string.IsNullOrWhiteSpace(Shortcut))
                result.AddError(nameof(Shortcut), "Definicja numeru seryjnego musi mieć symbol.");
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
