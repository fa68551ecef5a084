/*
 * Polish button captions kept as constants, so every place that uses a caption shares one
 * spelling. Because they are const, callers in other assemblies keep the old text until they are
 * rebuilt.
 */
using Logistyka.Web.ViewModel;

namespace Logistyka.Web.Models
{
    public static class Buttons
    {
        public const string Prev = "Wstecz";
        public const string Next = "Dalej";
        public const string Back = "Powrót";
        public const string End = "Zakończ";
        public const string Save = "Zapisz";
        public const string Yes = "Tak";
        /// <summary>
        /// YesRed and NoRed are values distinct from Yes and No, so a comparison against one does
        /// not match the other.
        /// </summary>
        public const string YesRed = "TakRed";
        public const string No = "Nie";
        public const string NoRed = "NieRed";
        public const string Confirm = "Potwierdź";
        public const string Print = "Drukuj";
        public const string Choose = "Wybierz";
        public const string Delete = "Usuń";
        public const string Cancel = "Anuluj";
        public const string Ok = "OK";
        public const string Set = "Ustaw";
        /// <summary>
        /// Clear keeps the English word rather than a Polish caption.
        /// </summary>
        public const string Clear = "Clear";
        public const string Pallet = "Paleta";
        public const string Start = "Start";
        public const string New = "Nowa";
        public const string List = "Lista";
        public const string AndNew = "I nowy";
        public const string Staff = "Obsada";
        public const string Reject = "Odrzuć";
        /// <summary>
        /// Empty is a blank caption.
        /// </summary>
        public const string Empty = "";
        public const string Move = "Przenieś";
        public const string Allocate = "Wskaż";
        public const string Restart = "Restart";
        public const string Home = "Home";
        public const string Change = "Zmień";
    }
}
