/*
 * VAT definition with a shortcut and a decimal percentage.
 */
namespace Hydra.Core
{
  public interface IVatDef
  {
    string Shortcut { get; set; }

    decimal Percent { get; set; }
  }
}
