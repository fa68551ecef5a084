/*
 * Maps tables of extra data to Worm DbObject classes, all declared with the caching table flag.
 * Attachments are read through Worm but created and deleted through a Soneta session, after which
 * the Worm object reloads or drops its cached row. Features get an Id computed from parent id,
 * parent type and name, so a lookup tries the cache by that Id before querying. Entitle lookups
 * also try the cache first. Navigation properties load a related object or list on first access
 * and keep it in a private field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Xml.Schema;
using System.Xml.Serialization;
using Hydra.Core;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Zadania;
using Worm;
using Worm.Attachments;
using Worm.Features;

namespace Hydra.Enova
{
  #region Attachments
  /// <summary>
  /// Rows belong to a parent identified by ParentType and ParentId together; Load fills ParentType
  /// with the adapter's table name without schema.
  /// </summary>
  [DbTable("Attachments", Flags = TableFlags.Caching)]
  public sealed class Attachment : DbObject<Attachment>
  {

    #region Properties
    [DbField("Parent")]
    public int ParentId
    {
      get;
      set;
    }

    [DbField("ParentType")]
    public string ParentType
    {
      get;
      set;
    }

    [DbField("Name")]
    public string Name
    {
      get;
      set;
    }

    [DbField("Lp")]
    public int Ordinal
    {
      get;
      set;
    }

    /// <summary>
    /// A public field rather than a property; IsDb is true only when this column holds content. The
    /// length of Int32.MaxValue lets it hold large blobs.
    /// </summary>
    [DbField("Data", Length = Int32.MaxValue, Flags = FieldFlags.NullValue)]
    public byte[] DbData;

    public bool IsDb
    {
      get
      {
        return DbData != null;
      }
    }

    [DbField("Icon", Flags = FieldFlags.NullValue)]
    public byte[] IconBytes
    {
      get;
      set;
    }

    [DbField("MimeType")]
    public string MimeType
    {
      get;
      set;
    }
    #endregion

    #region Load
    public static DbSet<Attachment> Load(IEnovaObject eobj)
    {
      string parentType = eobj.GetAdapter().TableNameWithoutSchema;
      return Where(at => at.ParentType == parentType && at.ParentId == eobj.Id).OrderBy(at => at.Ordinal).Load();
    }
    #endregion

    #region Icon
    public Icon Icon
    {
      get
      {
        // Null bytes give a null Icon instead of an exception.
        if (IconBytes == null)
          return null;
        using (MemoryStream ms = new MemoryStream(IconBytes))
        {
          return new Icon(ms);
        }
      }
      set
      {
        if (value == null)
        {
          IconBytes = null;
          return;
        }
        // The icon is written with Icon.Save and the whole stream is kept as bytes.
        using (MemoryStream ms = new MemoryStream())
        {
          value.Save(ms);
          IconBytes = ms.ToArray();
        }
      }
    }
    #endregion

    #region GetFilePath
    public string GetFilePath(IGuidedEnovaObject eobj)
    {
      string folder = ConfigAttribute.GetValue<string>("Folder", "");
      string extid = eobj.Guid.ToString();
      // The path is Folder/Attachments/object name/first two Guid characters/Guid/Name; for a Guid
      // starting "3f25..." the fourth segment is "3f".
      return Path.Combine(folder, "Attachments", eobj.EnovaObjectName, extid.Substring(0, 2), extid, Name);
    }
    #endregion

    #region GetFileSize
    public long GetFileSize(IGuidedEnovaObject eobj)
    {
      string path = GetFilePath(eobj);
      try
      {
        // Any exception, such as a missing file or an invalid path, is caught and gives -1.
        return new FileInfo(path).Length;
      }
      catch
      {
        return -1;
      }
    }
    #endregion

    #region Save

    /// <summary>
    /// This attribute lets the catch below also receive corrupted-state exceptions raised inside
    /// the Soneta calls, so they end up in the returned Result.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    public Worm.Result Save(SessionCredential credential, IEnovaObject parent, Stream data)
    {
      // Failures are reported through the Result and are not thrown.
      Worm.Result result = new Worm.Result();

      try
      {
        // Runs before any session is created.
        EnovaLoader.Load();
        Soneta.Business.Db.Attachment soAtt;
        using (Session session = EnovaLoader.CreateSession(credential))
        {
          // The transaction is committed inside the using block, and session.Save runs only after
          // it is disposed; this order holds in both Save and Delete.
          using (ITransaction tran = session.Logout(true))
          {
            Soneta.Business.Db.BusinessModule module = Soneta.Business.Db.BusinessModule.GetInstance(session);
            // The parent is always looked up among the Zadania by parent.Id and linked with
            // AttachmentType.Zadanie, whatever the parent's own type.
            soAtt = new Soneta.Business.Db.Attachment(
              Soneta.Zadania.ZadaniaModule.GetInstance(session).Zadania[parent.Id], Soneta.Business.Db.AttachmentType.Zadanie);
            module.Attachments.AddRow(soAtt);
            soAtt.Name = Name;
            soAtt.Icon = Icon;
            soAtt.MimeType = MimeType;
            // Must follow the MimeType assignment, because SetSubType reads MimeType and may
            // replace it.
            SetSubType(soAtt);
            soAtt.LoadFromStream(data);
            session.ServerEvents.Remove(soAtt);
            tran.Commit();
          }
          session.Save();
        }
        // Runs only if the session saved without error; it adopts the Soneta row ID, and
        // Reload(true) then refreshes this object from the table.
        Id = soAtt.ID;
        Reload(true);
      }
      catch (Exception ex)
      {
        result.AddError(ex);
      }

      return result;
    }

    [HandleProcessCorruptedStateExceptions]
    public Worm.Result Delete(SessionCredential credential)
    {
      Worm.Result result = new Worm.Result();  
      try
      {
        EnovaLoader.Load();
        using (Session session = EnovaLoader.CreateSession(credential))
        {
          using (ITransaction tran = session.Logout(true))
          {
            Soneta.Business.Db.BusinessModule module = Soneta.Business.Db.BusinessModule.GetInstance(session);
            Soneta.Business.Db.Attachment soAtt = module.Attachments[Id];
            soAtt.Delete();
            tran.Commit();
          }
          session.Save();
        }
      }
      catch (Exception ex)
      {
        result.AddError(ex);
      }
      // Clear cache
      Adapter.Cache.Remove(Id);
      return result;
    }

    /// <summary>
    /// Prefixes are checked in order. Any other type, such as "application/zip", takes both SubType
    /// and MimeType from the mapping of the file extension. MimeType must not be null, since
    /// StartsWith is called on it.
    /// </summary>
    private static void SetSubType(Soneta.Business.Db.Attachment att)
    {
      if (att.MimeType.StartsWith("image/"))
        att.SubType = Soneta.Business.Db.SubTypeType.Obraz;
      else if (att.MimeType.StartsWith("text/"))
        att.SubType = Soneta.Business.Db.SubTypeType.Tekst;
      else if (att.MimeType.StartsWith("audio/"))
        att.SubType = Soneta.Business.Db.SubTypeType.Dźwięk;
      else if (att.MimeType.StartsWith("video/"))
        att.SubType = Soneta.Business.Db.SubTypeType.Wideo;
      else if (att.MimeType.StartsWith("application/pdf"))
        att.SubType = Soneta.Business.Db.SubTypeType.PdfDocument;
      else
      {
        var mime = Soneta.Business.Mime.ExtensionToSpecialMime(att.Extension);
        att.SubType = mime.SubType;
        att.MimeType = mime.MimeType;
      }
    }
    #endregion
  }
  #endregion

  #region Dictionaries
  /// <summary>
  /// Self-referencing generic base: every derived type maps to the Dictionary table, is told apart
  /// by Category and forms a tree through ParentId.
  /// </summary>
  [DbTable("Dictionary", Flags = TableFlags.Caching)]
  public abstract class DictionaryBase<T> : DbObject<T> where T : DictionaryBase<T>, new()
  {
    #region Properties
    [DbField("Parent", Flags = FieldFlags.NullValue)]
    public int? ParentId
    {
      get;
      set;
    }

    [DbField]
    public string Category
    {
      get;
      set;
    }

    [DbField("Lp")]
    public int Ordinal
    {
      get;
      set;
    }

    [DbField]
    public string Value
    {
      get;
      set;
    }

    private T _parent;
    public virtual T Parent
    {
      get
      {
        // Fetched once and kept; a later change to ParentId does not refresh it.
        return _parent ?? (_parent = Get(ParentId));
      }
    }

    private IList<T> _children;
    public virtual IList<T> Children
    {
      get
      {
        // Loaded once; the setter only replaces the kept list and writes nothing to the database.
        return _children ?? (_children = Where(d => d.ParentId == Id).Load());
      }
      set
      {
        _children = value;
      }
    }
    #endregion

    public static DbSet<T> Load(string category)
    {
      return Where(dict => dict.Category == category).OrderBy(dict => dict.Ordinal).OrderBy(dict => dict.Value).Load();
    }
  }
  #endregion

  #region EnovaDictionary
  /// <summary>
  /// Concrete dictionary type that adds nothing to the base.
  /// </summary>
  public class EnovaDictionary : DictionaryBase<EnovaDictionary>
  {

  }
  #endregion

  #region Features
  [DbTable("Features", Flags = TableFlags.Caching)]
  public sealed class EnovaFeature : TypedValueObject<EnovaFeature>, IFeature
  {
    #region Properties
    /// <summary>
    /// The Id is never stored in a field; it is recomputed from ParentId, ParentType and Name on
    /// each read.
    /// </summary>
    [DbField(Flags = FieldFlags.PrimaryIndex, DefaultValue = "-1")]
    public override int Id
    {
      get
      {
        return GetId(ParentId, ParentType, Name);
      }
    }

    [DbField("Parent")]
    public int ParentId
    {
      get;
      set;
    }

    [DbField("ParentType")]
    public string ParentType
    {
      get;
      set;
    }

    [DbField("Name")]
    public string Name
    {
      get;
      set;
    }

    [DbField("DataKey", Flags = FieldFlags.NullValue)]
    public string DataKey
    {
      get;
      set;
    }

    [DbField("Data", Flags = FieldFlags.NullValue)]
    public string Data
    {
      get;
      set;
    }

    public override string ValueText
    {
      get
      {
        // For Bool features only "1" reads as "true", and every other value, null included, reads
        // as "false"; other types return Data unchanged.
        return Definition.TypeNumber == FeatureTypeNumber.Bool ? (Data == "1" ? "true" : "false") : Data;
      }
      set
      {
        Data = value;
      }
    }

    private EnovaFeatureDef _definition;

    public EnovaFeatureDef Definition
    {
      get
      {
        // Resolved on first use from Name and ParentType, then kept until replaced through the
        // setter.
        _definition = _definition ?? EnovaFeatureDef.GetDef(Name, ParentType);
        return _definition;
      }
      set
      {
        _definition = value;
      }
    }

    public override Type Type
    {
      get
      {
        return Definition.ValueType;
      }
      // Writes are ignored, so Type always comes from the definition.
      set
      {
        // ignore
      }
    }
    #endregion

    #region Load
    /// <summary>
    /// XOR of the three hash codes; an int's hash is its own value, so the same triple gives the
    /// same Id within a process, which is what lets GetCached find the feature.
    /// </summary>
    internal static int GetId(int parentId, string parentType, string featureName)
    {
      return parentId.GetHashCode() ^ parentType.GetHashCode() ^ featureName.GetHashCode();
    }

    private static EnovaFeature Get(int parentId, string parentType, string featureName)
    {
      // Cache lookup by computed Id first, then a database query on all three columns on a miss.
      return GetCached(GetId(parentId, parentType, featureName))
             ?? DbObject<EnovaFeature>.Get(f => f.ParentId == parentId && f.ParentType == parentType && f.Name == featureName);
    }

    public static EnovaFeature Get(EnovaFeatureDef definition, IEnovaObject dbObject)
    {
      // Uses the object's EnovaObjectName as parent type and the definition's Shortcut as feature
      // name.
      return Get(dbObject.Id, dbObject.EnovaObjectName, definition.Shortcut);
    }
    #endregion

    #region GetValue
    public static TData GetValue<TData>(int parentId, string parentType, string featureName, TData defaultValue = default(TData))
    {
      EnovaFeature feature = EnovaFeature.Get(parentId, parentType, featureName);
      // A missing feature returns defaultValue; otherwise Data is converted to TData with the
      // invariant culture.
      return feature == null ? defaultValue : (TData)TypeHelper.ChangeType(feature.Data, typeof(TData), CultureInfo.InvariantCulture);
    }
    #endregion

    #region LoadFeatures
    public static DbSet<EnovaFeature> Load(IFeaturable dbObject, string parentType)
    {
      // The parent type is passed in by the caller rather than taken from dbObject.
      return Where(ef => ef.ParentId == dbObject.Id && ef.ParentType == parentType).Load();
    }
    #endregion

    #region IFeature
    /// <summary>
    /// The explicit interface member forwards to the inherited Value property.
    /// </summary>
    object IFeature.Value
    {
      get
      {
        return Value;
      }
      set
      {
        Value = value;
      }
    }
    #endregion
  }
  #endregion

  #region ContractorManager
  /// <summary>
  /// Links a contractor to an operator with a type and an active flag; both related objects are
  /// loaded lazily.
  /// </summary>
  [DbTable("Opiekunowie", Flags=TableFlags.Caching)]
  public sealed class ContractorManager : DbObject<ContractorManager>
  {
    #region Properties
    [DbField("Kontrahent")]
    public int ContractorId
    {
      get;
      set;
    }

    private Contractor _contractor;
    public Contractor Contractor
    {
      get
      {
        // Fetched once by ContractorId and kept; changing ContractorId afterwards does not refresh
        // it. Operator below behaves the same way.
        return _contractor ?? (_contractor = DbObject<Contractor>.Get(ContractorId));
      }
    }

    [DbField("Operator")]
    public int OperatorId
    {
      get;
      set;
    }

    private Operator _operator;
    public Operator Operator
    {
      get
      {
        return _operator ?? (_operator = DbObject<Operator>.Get(OperatorId));
      }
    }

    [DbField("Typ")]
    public ManagerType Type
    {
      get;
      set;
    }

    [DbField("Aktywny")]
    public bool IsActive
    {
      get;
      set;
    }
    #endregion
  }

  #endregion

  #region Entitles
  [DbTable("Entitles", Flags = TableFlags.Caching)]
  public sealed class Entitle : DbObject<Entitle>
  {
    [DbField("Guid")]
    public Guid Guid
    {
      get;
      set;
    }

    private DbSet<EntitleRole> _entitleRole;
    public DbSet<EntitleRole> EntitleRoles
    {
      get
      {
        // Loaded once and kept; roles added later are not seen through this property.
        return _entitleRole ?? (_entitleRole = DbObject<EntitleRole>.Where(role => role.EntitleId == Id).Load());
      }
    }

    public bool IsInRole(Guid roleGuid)
    {
      // Checks the cache first and queries the database only when the cache has no match.
      return DbObject<EntitleRole>.GetCached(role => role.EntitleId == Id && role.RoleGuid == roleGuid) != null
             || DbObject<EntitleRole>.Get(role => role.EntitleId == Id && role.RoleGuid == roleGuid) != null;
    }

    /// <summary>
    /// A new Entitle is only constructed with the Guid, not saved; the caller has to persist it.
    /// </summary>
    public static Entitle GetOrCreate(Guid guid)
    {
      Entitle e = Get(guid);
      if (e == null)
      {
        e = new Entitle();
        e.Guid = guid;
      }
      return e;
    }

    public static Entitle Get(Guid guid)
    {
      return DbObject<Entitle>.GetCached(e => e.Guid == guid) ?? DbObject<Entitle>.Get(e => e.Guid == guid);
    }
  }

  [DbTable("EntitleRoles", Flags = TableFlags.Caching)]
  public sealed class EntitleRole : DbObject<EntitleRole>
  {
    [DbField("Entitle")]
    public int EntitleId
    {
      get;
      set;
    }

    [DbField("RoleGuid")]
    public Guid RoleGuid
    {
      get;
      set;
    }
  }
  #endregion

  #region OperatorExt
  [DbTable("OperatorsEx", Flags = TableFlags.Caching)]
  public sealed class OperatorExt : DbObject<OperatorExt>
  {
    /// <summary>
    /// The operator's id is the required primary index, so each operator has at most one row.
    /// </summary>
    [DbField(Flags = FieldFlags.Required | FieldFlags.PrimaryIndex)]
    public int Operator
    {
      get;
      set;
    }

    #region Licence
    [DbField]
    public bool AllowConversion
    {
      get;
      set;
    }

    [DbField]
    public bool AllowOperatorsManagment
    {
      get;
      set;
    }

    [DbField]
    public bool AllowDevelopment
    {
      get;
      set;
    }

    [DbField]
    public bool AllowEnova365
    {
      get;
      set;
    }

    [DbField]
    public string ClientLicenceNumber
    {
      get;
      set;
    }
    #endregion
  }
  #endregion
}
