/*
 * Adds gross and VAT money totals and a sales date to lined documents, with the currency kept as a
 * plain string.
 */
using System;

namespace Hydra.Core
{
  /// <summary>
  /// Document interface for all commercial documents
  /// </summary>
  public interface ICommercialDocument : ILinedDocument
  {
    CurrencyValue Gross { get; }

    CurrencyValue Vat { get; }

    string Currency { get; set; }

    DateTime SalesDate { get; }
  }
}
