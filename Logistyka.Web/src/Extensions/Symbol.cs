/*
 * Symbols in fixed order: Zero–Nine hold values 0–9 and letters A–Z hold 10–35. Punctuation, four
 * shift symbols, StartStop and TerminationBar follow, so reordering shifts every later value.
 */
namespace Logistyka.Web.Extensions
{
    internal enum Symbol
    {
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        Minus,
        Dot,
        Space,
        Dollar,
        Slash,
        Plus,
        Percent,
        ShiftDollar,
        ShiftPercent,
        ShiftSlash,
        ShiftPlus,
        StartStop,
        TerminationBar
    }
}
