/*
 * Pairs a currency name with a conversion rate that must be above zero, for use by CurrencyValue.
 * Equality needs both name and rate to match, but ordering compares the rate alone, so two
 * different currencies with the same rate compare as 0.
 */
using System;

namespace Hydra.Core
{
  public struct Currency : IEquatable<Currency>, IComparable<Currency>
  {
    /// <summary>
    /// Mutable shared default read by the rate-only constructor and by the CurrencyValue
    /// constructors that take no currency name.
    /// </summary>
    public static string DefaultName = "";

    public readonly string Name;
    public readonly decimal Rate;

    public Currency(decimal rate) : this(DefaultName, rate)
    {
    }

    public Currency(string name, decimal rate = 1.0m)
    {
      if (rate <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(rate), rate, "Rate must be greater than zero");
      }

      Name = name;
      Rate = rate;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      return obj is Currency && Equals((Currency) obj);
    }

    public override int GetHashCode()
    {
      return ((Name != null ? Name.GetHashCode() : 0)*397) ^ Rate.GetHashCode();
    }

    public bool Equals(Currency other)
    {
      return string.Equals(Name, other.Name) && Rate == other.Rate;
    }

    public int CompareTo(Currency other)
    {
      return Rate.CompareTo(other.Rate);
    }

    public override string ToString()
    {
      return Name;
    }

    public static bool operator ==(Currency a, Currency b)
    {
      return a.Equals(b);
    }

    public static bool operator !=(Currency a, Currency b)
    {
      return !a.Equals(b);
    }
  }
}
