/*
 * Reads typed settings from a cached key and value table, falling back to a caller-supplied
 * default.
 */
using Soneta.Business.Db;
using Worm;

namespace Hydra.Enova
{
  [DbTable("SystemInfos", Flags = TableFlags.Cached)]
  public class SystemInfo : DbObject<SystemInfo>
  {
    [DbField("Ident")] public SysInfoIdentifier Key { get; set; }
    [DbField("Value")] public string ValueText { get; set; }
    [DbField] public object Stamp { get; set; }
    [DbField] public string Data { get; set; }

    public static TVal GetValue<TVal>(SysInfoIdentifier key, TVal defaultValue = default)
    {
      // The cache is checked first, and the database is queried only on a miss.
      var record = GetCached(i => i.Key == key) ?? Get(i => i.Key == key);

      if (record != null)
      {
        try
        {
          // If the record is missing or its text fails conversion, defaultValue is returned, and
          // conversion errors are swallowed.
          return TypeHelper.ChangeType<TVal>(record.ValueText, null);
        }
        catch
        {
        }
      }
      
      return defaultValue;
    }
  }
}
