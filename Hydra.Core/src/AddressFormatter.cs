/*
 * Builds display text for an IAddress from a brace-token template, and writes and reads a
 * pipe-delimited seven-field form in the order Name, Country, PostCode, Place, Street, HouseNo,
 * ApartmentNo. JoinParts prepares the combined tokens that Format substitutes.
 */
namespace Hydra.Core
{
  public static class AddressFormatter
  {
    public static string Format(IAddress address, string format = null)
    {
      if (address == null)
      {
        throw new System.ArgumentNullException(nameof(address));
      }

      if (format == null)
      {
        format = "{P}, {SN}";
      }

      // House "12", apartment "3" and street "Main" give ha "12/3" and sn "Main 12/3"; an empty
      // part drops out together with its separator.
      var ha = JoinParts(address.HouseNo, '/', address.ApartmentNo);
      var sn = JoinParts(address.Street, ' ', ha);
      var cp = JoinParts(address.PostCode, ' ', address.Place);

      // {F} is replaced first because it expands to {SN} and {CP}, which later steps fill in; with
      // Place "Town" the default template then gives "Town, Main 12/3".
      return format
        .Replace("{F}", "{SN}, {CP}")
        .Replace("{N}", address.Name)
        .Replace("{K}", address.Country)
        .Replace("{C}", address.PostCode)
        .Replace("{P}", address.Place)
        .Replace("{S}", address.Street)
        .Replace("{H}", address.HouseNo)
        .Replace("{A}", address.ApartmentNo)
        .Replace("{CP}", cp)
        .Replace("{HA}", ha)
        .Replace("{SN}", sn);
    }

    private static string JoinParts(string first, char joiner, string second)
    {
      if (string.IsNullOrWhiteSpace(first))
      {
        return !string.IsNullOrWhiteSpace(second) ? second.Trim() : "";
      }

      if (string.IsNullOrWhiteSpace(second))
      {
        return first.Trim();
      }

      return first.Trim() + joiner + second.Trim();
    }

    public static string Serialize(IAddress address)
    {
      if (address == null)
      {
        return null;
      }

      return string.Join(
        "|",
        address.Name,
        address.Country,
        address.PostCode,
        address.Place,
        address.Street,
        address.HouseNo,
        address.ApartmentNo);
    }

    public static TAddr Deserialize<TAddr>(string serialized) where TAddr : IAddress, new()
    {
      if (string.IsNullOrEmpty(serialized))
      {
        return default(TAddr);
      }

      // Seven fields start with Name, while six are read as an address without Name, so Country
      // comes first; the limit of seven keeps any further '|' inside ApartmentNo.
      var parts = serialized.Split(new[] { '|' }, 7);

      if (parts.Length < 6)
      {
        throw new System.FormatException("Invalid address format");
      }

      var i = 0;

      return new TAddr
      {
        Name = parts.Length == 7 ? parts[i++] : "",
        Country = parts[i++],
        PostCode = parts[i++],
        Place = parts[i++],
        Street = parts[i++],
        HouseNo = parts[i++],
        ApartmentNo = parts[i]
      };
    }
  }
}
