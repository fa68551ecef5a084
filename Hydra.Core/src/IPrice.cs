/*
 * Read-only named price giving both net and gross money values.
 */
namespace Hydra.Core
{
  public interface IPrice
  {
    string Name { get; }

    CurrencyValue Net { get; }

    CurrencyValue Gross { get; }
  }
}
