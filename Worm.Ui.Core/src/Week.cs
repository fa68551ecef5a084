/*
 * Picks a week relative to the current one, using the signed values -1, 0 and 1.
 */
namespace Worm.Ui.Core
{
    public enum Week
    {
        /// <summary>
        /// Poprzedni
        /// </summary>
        Previous = -1,
        /// <summary>
        /// Obecny
        /// </summary>
        Current = 0,
        /// <summary>
        /// Następny
        /// </summary>
        Next = 1,
    }
}
