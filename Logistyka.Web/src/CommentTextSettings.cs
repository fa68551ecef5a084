/*
 * Parses INI-style text into a case-insensitive key-to-value map and a parallel key-to-comment
 * map, then writes both back out grouped by section. Entries under a section header are keyed as
 * "section.key". Load creates the comment map, so it must run before ToString or SetValue touch
 * comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Worm;
using Worm.Settings;

namespace Logistyka.Web {
    public class CommentTextSettings : TextSettings {
        Dictionary<string, string> _coments;

        Dictionary<string, string> Coments {
            get { return _coments; }
        }

        public CommentTextSettings() : base(null) {
        }

        /// <summary>
        /// Rebuilds both maps from scratch on each call; empty or null text leaves them empty. A
        /// key repeated within one section keeps its last value.
        /// </summary>
        public override void Load(string text) {
            _items = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _coments = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrEmpty(text)) { return; }
            string section = null;
            string line;
            // Holds the most recent comment line; it attaches to an entry only when that line sits
            // directly above the entry, so a blank line between them drops it.
            string comment = "";
            var reader = new System.IO.StringReader(text);
            var lineN = 0;
            var commentLine = 0;
            while ((line = reader.ReadLine()) != null) {
                lineN++;
                line = line.Trim();
                // Lines are already trimmed, so indented comment markers still count. Only '#' is
                // stripped later, so "; note" keeps its semicolon.
                if (line.StartsWith(";") || line.StartsWith("#")) {
                    comment = line;
                    commentLine = lineN;
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    // "[Db]" gives "Db"; "[]" gives an empty section, so the keys that follow get
                    // no prefix.
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // Splitting into at most two parts keeps later '=' in the value: "a=b=c" gives key
                // "a" and value "b=c"; lines without '=' are ignored.
                var items = line.Split(new[] { '=' }, 2);
                if (items.Length == 2) {
                    if (!string.IsNullOrEmpty(section)) {
                        // The prefix is added before trimming: " Host = x" under [Db] becomes
                        // "Db.Host".
                        items[0] = section + "." + items[0];
                    }
                    _items[items[0].Trim()] = items[1].Trim();
                    _coments[items[0].Trim()] = commentLine == lineN - 1 ? comment.Trim('#') : "";
                }
            }
        }

        public override string ToString() {
            var textBuilder = new StringBuilder();
            // Entries are grouped by the first element of GetSectionKey and ordered by it, with
            // the second element written as the bare key.
            foreach (var group in Items.GroupBy(item => GetSectionKey(item.Key)[0])
                .OrderBy(group => group.Key)) {
                var section = group.Key;
                bool printed = false;
                foreach (var item in group) {
                    var key = GetSectionKey(item.Key);
                    if (!string.IsNullOrEmpty(section)) {
                        string value;
                        if (Items.TryGetValue(key[1], out value)) {
                            Items.Remove(key[1]);
                        }
                        if (!printed) {
                            // A blank line and the header are written once, before the first entry
                            // of each non-empty section.
                            textBuilder.AppendLine().AppendLine("[" + section + "]");
                            printed = true;
                        }
                    }

                    var comment = string.Empty;
                    // A missing key leaves comment null, which the emptiness check skips.
                    Coments.TryGetValue(item.Key, out comment);
                    if (!string.IsNullOrEmpty(comment)) {
                        // Each piece of a multi-line comment becomes its own '#' line above the
                        // entry.
                        foreach (var coment in comment.Lines("\r\n")) {
                            textBuilder.AppendLine("#" + coment);
                        }
                    }
                    textBuilder.AppendLine(key[1] + " = " + item.Value);
                }
            }

            return textBuilder.ToString();
        }

        /// <summary>
        /// Stores the value through the base overload, then adds or replaces the key's comment.
        /// </summary>
        public void SetValue<T>(string key, T value, string comment) {
            SetValue(key, value);
            if (Coments.ContainsKey(key)) {
                Coments[key] = comment;
            }
            else {
                Coments.Add(key, comment);
            }
        }
    }
}
