/*
 * Payment record linked to its subject and document by integer IDs, with a date, a term, an amount
 * and the amount already cleared.
 */
using System;

namespace Hydra.Core
{
  public interface IPayment
  {
    string Shortcut { get; set; }

    int SubjectId { get; set; }

    int DocumentId { get; set; }

    DateTime Date { get; set; }

    DateTime Term { get; set; }

    CurrencyValue CurrencyValue { get; set; }

    CurrencyValue ClearedCurrencyValue { get; set; }
  }
}
