/*
 * Records one field's value before and after a change, printed as "DisplayName: prev → next".
 */
using System.CodeDom.Compiler;

namespace Worm
{
    public sealed class FieldDiff
    {
        public readonly FieldDef Field;
        public readonly object Prev;
        public readonly object Next;

        public FieldDiff(FieldDef field, object prev, object next)
        {
            Field = field;
            Prev = prev;
            Next = next;
        }

        public override string ToString()
        {
            return $"{Field.DisplayName}: {Prev} → {Next}";
        }
    }
}
