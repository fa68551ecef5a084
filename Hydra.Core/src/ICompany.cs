/*
 * A company address extended with a shortcut and VAT registration number.
 */
namespace Hydra.Core
{
  public interface ICompany : IAddress
  {
    string Shortcut { get; set; }

    string VatRegNo { get; set; }

    ICompany Get();
  }
}
