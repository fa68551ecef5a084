/*
 * Base for scripted event records: a nullable Product plus unlimited-size Usings and Source
 * fields, which derived types wrap into FullScript.
 */
using System;

namespace Worm.Ui.Core
{
    public abstract class Events<T> : TimestampedObject<T> where T : Events<T>, new()
    {
        public abstract string FullScript { get; }

        [DbField(FieldFlags.Nullable)]
        public string Product { get; set; }

        [DbField("Usings", int.MaxValue)]
        public string Usings { get; set; }

        [DbField("Source", int.MaxValue)]
        public string Source { get; set; }

        /// <summary>
        /// Concatenates with no separator between Usings and Source.
        /// </summary>
        public string Script => Usings + Source;
    }
}
