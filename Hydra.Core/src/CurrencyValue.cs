/*
 * Holds an amount together with the Currency it is expressed in, and converts it to a common base
 * through Value, which multiplies the amount by the rate. Equality and hashing use the currency
 * and the raw amount, while ordering uses the converted Value. Arithmetic keeps the currency of
 * the CurrencyValue operand, and every constructor without a Currency argument creates a rate of
 * 1.
 */
using System;

namespace Hydra.Core
{
  public struct CurrencyValue : IComparable<CurrencyValue>, IEquatable<CurrencyValue>
  {
    /// <summary>
    /// Built from Currency.DefaultName as it stands when this type is first initialised; later
    /// changes to DefaultName do not alter Zero.
    /// </summary>
    public static readonly CurrencyValue Zero = (CurrencyValue)0;

    public readonly Currency Currency;
    public readonly decimal Amount;

    public CurrencyValue(decimal amount) : this(amount, Currency.DefaultName)
    {
    }

    public CurrencyValue(decimal amount, string currencyName) : this(amount, new Currency(currencyName))
    {
    }

    public CurrencyValue(int amount) : this((decimal) amount)
    {
    }

    /// <summary>
    /// Casting a double to decimal throws OverflowException for NaN or out-of-range values and may
    /// round away digits.
    /// </summary>
    public CurrencyValue(double amount) : this((decimal) amount)
    {
    }

    public CurrencyValue(double amount, string currency) : this((decimal) amount, currency)
    {
    }

    public CurrencyValue(int amount, string currency) : this((decimal) amount, currency)
    {
    }

    public CurrencyValue(decimal amount, Currency currency)
    {
      Amount = amount;
      Currency = currency;
    }

    /// <summary>
    /// Amount 10 at rate 4.5 gives Value 45; amounts in different currencies are only comparable
    /// through this value.
    /// </summary>
    public decimal Value
    {
      get { return Amount*Currency.Rate; }
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      return obj is CurrencyValue && Equals((CurrencyValue)obj);
    }

    public override int GetHashCode()
    {
      return (Currency.GetHashCode()*397) ^ Amount.GetHashCode();
    }

    public int CompareTo(CurrencyValue other)
    {
      // Identical values give 0; otherwise the sign follows the converted Value, so 10 at rate 4.5
      // (45) ranks above 40 at rate 1, and equal converted Values give 0.
      return Equals(other) ? 0 : Value.CompareTo(other.Value);
    }

    public bool Equals(CurrencyValue other)
    {
      return Currency.Equals(other.Currency) && Amount == other.Amount;
    }

    public CurrencyValue Round(int decimals)
    {
      return new CurrencyValue(Math.Round(Amount, decimals), Currency);
    }

    public CurrencyValue Round(int decimals, MidpointRounding mode)
    {
      return new CurrencyValue(Math.Round(Amount, decimals, mode), Currency);
    }

    public static explicit operator CurrencyValue(int amount)
    {
      return new CurrencyValue(amount);
    }

    public static explicit operator CurrencyValue(decimal amount)
    {
      return new CurrencyValue(amount);
    }

    public static explicit operator CurrencyValue(double amount)
    {
      return new CurrencyValue(amount);
    }

    /// <summary>
    /// Returns the rated Value, not Amount, so 10 at rate 2 converts to 20.
    /// </summary>
    public static explicit operator decimal(CurrencyValue value)
    {
      return value.Value;
    }

    public static bool operator ==(CurrencyValue a, CurrencyValue b)
    {
      return a.Equals(b);
    }

    public static bool operator !=(CurrencyValue a, CurrencyValue b)
    {
      return !(a == b);
    }

    public static bool operator <(CurrencyValue a, decimal b)
    {
      return a.Value < b;
    }

    public static bool operator >(CurrencyValue a, decimal b)
    {
      return a.Value > b;
    }

    public static bool operator <=(CurrencyValue a, decimal b)
    {
      return a.Value <= b;
    }

    public static bool operator >=(CurrencyValue a, decimal b)
    {
      return a.Value >= b;
    }

    public static CurrencyValue operator +(CurrencyValue a, CurrencyValue b)
    {
      // Both Name and Rate must match, so the same name at two different rates throws
      // ArgumentException.
      if (a.Currency != b.Currency)
      {
        throw new ArgumentException("Subtracted values must have the same currency");
      }

      return new CurrencyValue(a.Amount + b.Amount, a.Currency);
    }

    /// <summary>
    /// A decimal operand is taken as a plain amount in the value's own currency, with no rate
    /// applied.
    /// </summary>
    public static CurrencyValue operator +(CurrencyValue a, decimal b)
    {
      return new CurrencyValue(a.Amount + b, a.Currency);
    }

    public static CurrencyValue operator +(decimal a, CurrencyValue b)
    {
      return new CurrencyValue(a + b.Amount, b.Currency);
    }

    public static CurrencyValue operator -(CurrencyValue a, CurrencyValue b)
    {
      if (a.Currency != b.Currency)
      {
        throw new ArgumentException("Subtracted values must have the same currency");
      }

      return new CurrencyValue(a.Amount - b.Amount, a.Currency);
    }

    public static CurrencyValue operator -(CurrencyValue a, decimal b)
    {
      return new CurrencyValue(a.Amount - b, a.Currency);
    }

    public static CurrencyValue operator -(decimal a, CurrencyValue b)
    {
      return new CurrencyValue(a - b.Amount, b.Currency);
    }

    public static CurrencyValue operator *(CurrencyValue a, decimal b)
    {
      return new CurrencyValue(a.Amount*b, a.Currency);
    }

    public static CurrencyValue operator *(decimal a, CurrencyValue b)
    {
      return new CurrencyValue(a*b.Amount, b.Currency);
    }

    public static CurrencyValue operator /(CurrencyValue a, decimal b)
    {
      // A zero divisor throws DivideByZeroException, and so does a zero Amount in the
      // decimal-over-value form below.
      return new CurrencyValue(a.Amount/b, a.Currency);
    }

    public static CurrencyValue operator /(decimal a, CurrencyValue b)
    {
      return new CurrencyValue(a/b.Amount, b.Currency);
    }

    public override string ToString()
    {
      // The "n" format adds group separators and uses the current culture's number decimal digits,
      // followed by the currency name.
      return string.Format("{0:n} {1}", Amount, Currency);
    }
  }
}
