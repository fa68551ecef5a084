/*
 * A message from an operation, holding its kind, site, property and text, which can be rendered
 * through a placeholder template.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Text;

namespace Worm
{
    /// <summary>
    /// Opcje formatowania wiadomości to:
    /// {T} - typ wiadomości
    /// {S} - miejsce powstania (np. nazwa akcji lub event)
    /// {P} - nazwa właściwości o czym zwiadomienie
    /// {M} - wiadomość tekstowa
    /// </summary>
    public sealed class ResultMessage : IEquatable<ResultMessage>
    {
        public DateTime Time { get; set; }
        public string Site { get; set; } 
        public ResultMessageType Type { get; set; }
        public string PropertyName { get; set; }
        public string Text { get; set; }

        public string ToString(string format)
        {
            if (format is null)
                return Text;
            var sb = new StringBuilder(format);
            sb.Replace("{T}", Type.ToString());
            // StringBuilder.Replace removes a placeholder whose value is null, so a missing Site
            // or PropertyName leaves nothing behind.
            sb.Replace("{S}", Site);
            sb.Replace("{P}", PropertyName);
            sb.Replace("{M}", Text);
            return sb.ToString();
        }
        public override string ToString() => ToString(null);

        public bool Equals(ResultMessage other)
        {
            // Time and Site are not compared, so the same message raised at another moment or
            // place counts as equal.
            return !(other is null)
                && Type == other.Type
                && PropertyName == other.PropertyName
                && Text == other.Text;
        }

        public override bool Equals(object obj) => Equals(obj as ResultMessage);

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Type.GetHashCode();
                hash = hash * 31 + (PropertyName?.GetHashCode() ?? 0);
                hash = hash * 31 + (Text?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
