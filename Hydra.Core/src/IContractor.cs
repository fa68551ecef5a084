/*
 * Business partner contract with a VAT number, a money Limit switched on by HasLimit, and its
 * addresses including a default one.
 */
using System;
using System.Collections.Generic;
using Worm;

namespace Hydra.Core
{
  public interface IContractor : INamedObject, ICloneable, IEquatable<IDbObject>
  {
    string VatRegNo { get; set; }

    bool HasLimit { get; set; }

    CurrencyValue Limit { get; set; }

    IEnumerable<IAddress> Addresses { get; }

    IAddress DefaultAddress { get; }
  }
}
