/*
 * Reads and writes INI-style text: key = value lines under optional [section] headers, flattened
 * into a case-insensitive dictionary keyed "section.key". The dictionary loads lazily from Path on
 * first access. GetValue and SetValue apply an optional Prefix and work only in memory. ToString
 * rebuilds the text that Save writes before raising Saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Worm.Settings
{
    public class TextSettings
    {
        protected Dictionary<string, string> _items;

        public string Path { get; set; }

        /// <summary>
        /// First access loads from Path; a missing file leaves an empty dictionary.
        /// </summary>
        protected Dictionary<string, string> Items
        {
            get
            {
                if (_items == null)
                    LoadFromFile(Path);

                return _items;
            }
        }
        public string Prefix
        {
            get => _prefix;
            set
            {
                // Normalised to end with a dot, so "db" becomes "db." and combines directly with
                // keys.
                _prefix = value.Trim();
                if (!_prefix.EndsWith("."))
                    _prefix += ".";
            }
        }
        private string _prefix = "";

        public TextSettings(string path = null)
        {
            Path = path;
        }

        /// <summary>
        /// Splits at the first dot only: "a.b.c" gives ["a", "b.c"], "x" gives [null, "x"], and an
        /// empty key gives two nulls.
        /// </summary>
        protected static string[] GetSectionKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return new string[2];

            string[] halfKey = key.Split(new[] { '.' }, 2);
            if (halfKey.Length == 2)
                return halfKey;

            return new[] { null, halfKey[0] };
        }

        public void LoadFromFile(string path)
        {
            string text = null;
            if (File.Exists(path))
            {
                // Encoding detection is on, so a byte order mark in the file overrides UTF-8.
                using (var sr = new StreamReader(path, Encoding.UTF8, true))
                    text = sr.ReadToEnd();
            }

            Load(text);
        }

        public virtual void Load(string text)
        {
            // Replaces any earlier contents; with case-insensitive keys, a later duplicate line
            // overwrites an earlier one.
            _items = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrEmpty(text))
                return;

            string prefix = null;

            var sr = new StringReader(text);
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                // Comment lines are skipped here; blank lines and lines without '=' fall through
                // and are ignored below.
                if (line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                // section
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Applies to every following line until the next header; "[]" clears it.
                    prefix = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                // Splits at the first '=' only, so under [db] the line "conn = a=b" stores
                // "db.conn" as "a=b".
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    if (!string.IsNullOrEmpty(prefix))
                        pair[0] = prefix + "." + pair[0];

                    _items[pair[0].Trim()] = pair[1].Trim();
                }
            }
        }

        public void Save(string path = null)
        {
            // Overwrites the whole file and raises Saved only after the writer is closed.
            using (var sr = new StreamWriter(path ?? Path, false, Encoding.UTF8))
                sr.Write(ToString());
            OnSaved();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Groups by section; ordering on Key != null puts the unsectioned group first, since
            // false sorts before true.
            var groups = Items.GroupBy(item => GetSectionKey(item.Key)[0]);
            foreach (IGrouping<string, KeyValuePair<string, string>> group in groups
                .OrderBy(group => group.Key != null))
            {
                var prefix = group.Key;
                var needWritePrefix = true;

                foreach (KeyValuePair<string, string> item in group)
                {
                    var halfKey = GetSectionKey(item.Key);
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        // A sectioned entry that repeats an unsectioned entry with the same short
                        // key is dropped, because GetValue falls back to the unsectioned key
                        // anyway: with "timeout=5" and "db.timeout=5" only the first is written.
                        if (Items.TryGetValue(halfKey[1], out string text) && item.Value == text)
                            continue;

                        if (needWritePrefix)
                        {
                            // The header is written once per section, before its first kept entry,
                            // so a section whose entries are all dropped gets no header.
                            sb.AppendLine().AppendLine("[" + prefix + "]");
                            needWritePrefix = false;
                        }
                    }

                    sb.AppendLine(halfKey[1] + " = " + item.Value);
                }
            }

            return sb.ToString();
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            try
            {
                // With Prefix "db." and key "timeout", this tries "db.timeout", then "timeout".
                // Any exception, including a failed conversion, returns defaultValue.
                key = Prefix + key.Trim();
                if (Items.TryGetValue(key, out string text))
                    return TypeHelper.ChangeType<T>(text);

                var halfKey = GetSectionKey(key);
                if (Items.TryGetValue(halfKey[1], out text))
                    return TypeHelper.ChangeType<T>(text);
            }
            catch { }

            return defaultValue;
        }

        public void SetValue<T>(string key, T value)
        {
            // Changes memory only; Save must be called to persist them.
            key = Prefix + key.Trim();
            var text = value.ToString().Trim();

            if (Items.ContainsKey(key))
                Items[key] = text;
            else
                Items.Add(key, text);
        }

        public event SavedEventHandler Saved;

        public void OnSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }
    }
}
