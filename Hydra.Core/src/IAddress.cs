/*
 * Contract for a seven-part postal address, the shape that AddressFormatter formats, serializes
 * and fills back in.
 */
using System;

namespace Hydra.Core
{
  public interface IAddress : IFormattable
  {
    string Name { get; set; }

    string Country { get; set; }

    string PostCode { get; set; }

    string Place { get; set; }

    string Street { get; set; }

    string HouseNo { get; set; }

    string ApartmentNo { get; set; }

    new string ToString();

    string ToString(string format);
  }
}
