/*
 * Numeration choices for a document series: Countinuos is 0, then Year, Month, Day.
 */
namespace Hydra.Core
{
  public enum DocumentNumeration
  {
    Countinuos = 0,
    Year,
    Month,
    Day
  }
}
