/*
 * Stores per-type event scripts and compiles each into a class derived from DbObjectEventBase,
 * keeping one live instance per type name in DbObjectEventInstances. InitObjectEvents compiles all
 * stored scripts together and, if that succeeds, initialises each one; InitObjectEvent replaces
 * any earlier instance for the same type. Saving, or a change reported from elsewhere, drops the
 * compiled cache entry and re-initialises, so the running instance follows the stored source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm.Scripting;

namespace Worm.Ui.Core
{
    [InvisibleInBusinessObjectList]
  public class ObjectEvents : Events<ObjectEvents>
  {
    [DbField(80, FieldFlags.Protected)]
    public string Type { get; set; }
    string _shortcut;
    string _ns;

    static ObjectEvents()
    {
      DbObject<ObjectEvents>.Adapter.ObjectChanged += AdapterOnObjectChanged;
    }

    private static void AdapterOnObjectChanged(object sender, ObjectChangedEventArgs e)
    {
      // Local saves already refresh through Save, so only changes from other sources are handled
      // here.
      if (e.IsRemote == false)
        return;

      var o = (ObjectEvents) e.DbObject ?? DbObject<ObjectEvents>.Get(e.DbObjectId);
      if (o == null)
        return;

      ClearCache(o);
    }

    public static Dictionary<string, object> DbObjectEventInstances =
      new Dictionary<string, object>();

    private Type _type => UiHelper.ResolveType(Type, null);

    /// <summary>
    /// Derived lazily from the resolved type; a null or empty value is recomputed on each read.
    /// </summary>
    public string Shortcut
    {
      get
      {
        if (!string.IsNullOrEmpty(_shortcut))
          return _shortcut;
        _shortcut = _type?.Name;
        return _shortcut;
      }
      set { _shortcut = value; }
    }

    public string Namespace
    {
      get
      {
        if (!string.IsNullOrEmpty(_ns))
          return _ns;
        _ns = _type?.Namespace;
        return _ns;
      }
      set { _ns = value; }
    }

    public override string FullScript => Usings + Environment.NewLine + FullWithoutUsings;

    public string FullWithoutUsings
    {
      get
      {
        // For Type "Shop.Order" this yields namespace Shop_Order_Namespace containing class
        // Shop_Order; InitObjectEvent looks the class up by exactly that full name.
        var shortcut = Type.Replace(".", "_");		      
        return "namespace " + shortcut + "_Namespace {" + Environment.NewLine +
                   "public class " + shortcut +
                   " : DbObjectEventBase {" + Environment.NewLine +
                   "public " + shortcut + "(TableAdapter adapter) : base(adapter) { }" + Environment.NewLine +
                   Source + Environment.NewLine + "}" +
                   Environment.NewLine + "}";
      }
    }

    public static DbSet<ObjectEvents> Load(string productName)
    {
      return
        DbObject<ObjectEvents>.Where(ev => ev.Product == productName)
          .Load();
    }

    public static ObjectEvents Get(string productName, string typeName)
    {
      var set =
        DbObject<ObjectEvents>
          .Where(ae => ae.Product == productName && ae.Type == typeName);
      return set.Get();
    }

    public static void InitObjectEvent(ObjectEvents dbObjectEvent)
    {
      var type = UiHelper.ResolveType(dbObjectEvent.Type, null);

      if (type == null)
        return;

      var tableAdapter = Factory.GetTableAdapter(type);

      // The previous instance for this type is detached through its UnloadEvents before the
      // replacement is created.
      DeinitDbObjectEvent(tableAdapter);

      // A fresh Result is passed, so compile errors here are not reported, and a missing generated
      // class leaves the type without an instance.
      var types = Scripting.Compilate
        .GetAssembly(dbObjectEvent.CacheKey, dbObjectEvent.FullScript, new Result()).GetTypes();
      var adapterName = dbObjectEvent.Type.Replace(".", "_");
      var loadedType =
        types.FirstOrDefault(t => t.FullName == adapterName + "_Namespace." + adapterName);
      if (loadedType == null)
        return;

      // The instance is keyed by the stored Type string and receives the type's registered
      // adapter.
      DbObjectEventInstances[dbObjectEvent.Type] =
        Activator.CreateInstance(loadedType, Factory.GetRegisteredAdapter(UiHelper.ResolveTypeOrCast(dbObjectEvent.Type, null)));
    }

    string CacheKey => "ObjectEvents_" + Type;

    public static Result InitObjectEvents()
    {
      var dbObjectEvents = DbObject<ObjectEvents>.All().Load();

      var rs = new Result();

      // The distinct trimmed using lines from all scripts are placed once, ahead of every script
      // body. Only the success of this combined compile is checked before each event is
      // initialised on its own.
      Worm.Scripting.Compilate
        .GetAssembly("ObjectEvents", string.Join(Environment.NewLine, 
          dbObjectEvents.SelectMany(oi => oi.Usings.Lines("\r\n").Select(l => l.Trim())).Distinct()) +
                    string.Join(Environment.NewLine, dbObjectEvents.Select(oi => oi.FullWithoutUsings)), rs);

      if (rs.Succeed)
        foreach (var dbEvents in dbObjectEvents)
        {
          InitObjectEvent(dbEvents);
        }

      return rs;
    }

    public static void DeinitDbObjectEvent(TableAdapter adapter)
    {
      // The lookup uses adapter.ObjectTypeName, so it matches only when that name equals the Type
      // string used as the key in InitObjectEvent. Instances without an UnloadEvents method stay
      // in place.
      if (DbObjectEventInstances.ContainsKey(adapter.ObjectTypeName))
      {
        var unload =
          DbObjectEventInstances[adapter.ObjectTypeName].GetType().GetMethod("UnloadEvents");
        if (unload == null)
          return;
        unload.Invoke(DbObjectEventInstances[adapter.ObjectTypeName], new object[] { adapter });
        DbObjectEventInstances[adapter.ObjectTypeName] = null;
        DbObjectEventInstances.Remove(adapter.ObjectTypeName);
      }
    }

    public static DbObjectEventBase GetInstance(DbObject dbObject)
    {
      var adapter = dbObject?.GetAdapter();
      if (adapter == null)
        return null;

      if (!DbObjectEventInstances.ContainsKey(adapter.ObjectTypeName))
        return null;

      return DbObjectEventInstances[adapter.ObjectTypeName] as DbObjectEventBase;
    }

    protected override void OnBeforeSave(Result result)
    {
      base.OnBeforeSave(result);

      // Compile errors in the full script block the save and are appended after a summary error.
      var validate = Scripting.ScriptExecuter.Validate(FullScript);
      if (validate.Fail == false) return;
      result.AddError("Wystąpiły błędy w trakcie kompilacji skryptu.");
      result.Append(validate);
    }

    public override Result Save()
    {
      var rs = base.Save();
      if (rs.Succeed)
        ClearCache(this);

      return
        rs;
    }

    public Result SaveWithoutValidate()
    {
      var rs = new Result();
      try
      {
        // Saves through the adapter directly, so the cache refresh that Save runs does not follow;
        // exceptions come back as errors in the result.
        Adapter.Save(this, rs);
      }
      catch (Exception e)
      {
        return rs.AddError(e);
      }

      return rs;
    }

    private static void ClearCache(ObjectEvents dbEvents)
    {
      Compilate.Remove(dbEvents.CacheKey);
      InitObjectEvent(dbEvents);
    }
  }
}
