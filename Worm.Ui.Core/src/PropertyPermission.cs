/*
 * Stores access rights on a property of a type for exactly one user or one role, and computes the
 * rights that apply to a user. A row for the user overrides role rows; otherwise the highest right
 * among the user's roles applies, with Full where nothing is stored. Rows stored on a parent path
 * also match its nested properties. The feature is active only if the table exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm.Authentication;
using Worm.Resource;

namespace Worm.Ui.Core
{
  [InvisibleInBusinessObjectList]
  public class PropertyPermission : AuthorizedObject<PropertyPermission>
  {
    [DbField("ObjectType", 100, FieldFlags.Protected)]
    public string ObjectTypeName { get; set; }

    [DbField(FieldFlags.Protected)]
    public string PropertyName { get; set; }

    [DbField(FieldFlags.Protected | FieldFlags.ReadOnly)]
    public int? UserId { get; set; }

    [DbField(FieldFlags.Protected | FieldFlags.ReadOnly)]
    public int? RoleId { get; set; }

    [DbField]
    public PropertyRights Rights { get; set; }

    static bool? _usePropertyPermission;
    public static bool UsePropertyPermission
    {
      get
      {
        // Checked once and cached, so a table created afterwards is not noticed by this value.
        return _usePropertyPermission ?? (_usePropertyPermission = Adapter.TableExists()).Value;
      }
    }

    public Type ObjectType
    {
      get { return ObjectTypeName.ResolveType(); }
      set { ObjectTypeName = TypeResolver.ResolveName(value); }
    }

    bool IsUser
    {
      get { return UserId.HasValue; }
    }

    public static PropertyRights Get(Type type, string propertyName)
    {
      if (UsePropertyPermission)
      {
        return AggregateRights(type, propertyName);
      }

      return PropertyRights.Full;
    }

    static PropertyRights AggregateRights(Type type, string propertyName)
    {
      var user = Session.LoggedUser;
      // Users in the system role get Full without any lookup.
      if (user.IsInSystemRole)
      {
        return PropertyRights.Full;
      }

      return AggregateRights(type, propertyName, user, false);
    }

    public static PropertyRights AggregateRights(Type type, string propertyName, IUser user, bool rolesOnly)
    {
      // Load matches the property and each of its parent paths, so the row returned here can
      // belong to a parent path.
      var pRight = Load(type, propertyName).Where(pp => pp.UserId == user.Id).Get();
      if (pRight != null && !rolesOnly)
        return pRight.Rights;

      var orderedRoles = user.Roles.Select(r =>
      {
        var role =
          Load(type, propertyName)
          .Where(pp => pp.RoleId == r.Id).Get();
        if (role == null)
        {
          // A role with no stored row counts as Full, so it takes part in the maximum like an
          // explicit Full.
          role = new PropertyPermission();
          role.ObjectType = type;
          role.PropertyName = propertyName;
          role.RoleId = r?.Id;
          role.Rights = PropertyRights.Full;
        }
        return role;
      }).ToArray();

      if (orderedRoles.Any() == false)
      {
        return PropertyRights.Full;
      }

      // Max compares the enum's underlying values, so the highest-valued right among the roles
      // wins; a user with no roles gets Full.
      return orderedRoles.Max(rp => rp.Rights);
    }

    public static Result Set(Type type, string propertyName, PropertyRights rights, Role role)
    {
      return
        Set(type, propertyName, rights, null, role);
    }

    public static Result Set(Type type, string propertyName, PropertyRights rights, IUser user)
    {
      return
        Set(type, propertyName, rights, user, null);
    }

    static Result Set(Type type, string propertyName, PropertyRights rights, IUser user, Role role)
    {
      // An existing row for the user or role is reused; otherwise a new one is prepared with only
      // one of UserId and RoleId set.
      var pp = Get(type, propertyName, user, role) ?? new PropertyPermission { ObjectType = type, PropertyName = propertyName, UserId = user?.Id, RoleId = role?.Id };
      if (user != null)
      {
        // A user row equal to what the roles alone give adds nothing, so it is deleted or never
        // written; in the same way a role row set back to Full, the default for roles, is deleted.
        if (rights == AggregateRights(type, propertyName, user, true))
        {
          return pp.IsNew ? new Result() : pp.Delete();
        }
      }
      else if (pp.IsNew == false && rights == PropertyRights.Full)
      {
        return pp.Delete();
      }

      pp.Rights = rights;
      return pp.Save();
    }

    public static PropertyPermission Get(Type type, string propertyName, IUser user, Role role)
    {
      return user == null ?
            Load(type, propertyName).Where(pp => pp.RoleId == role.Id && pp.PropertyName == propertyName).Get() :
            Load(type, propertyName).Where(pp => pp.UserId == user.Id && pp.PropertyName == propertyName).Get();
    }

    static IDbObjectCommand<PropertyPermission> Load(Type type, string propertyName)
    {
      return DbObject<PropertyPermission>.Where(pp => pp.ObjectTypeName == type.FullName).And()
        .WhereIn<string>(pr => pr.PropertyName, GetProperties(propertyName));
    }

    public static IEnumerable<string> GetProperties(string propertyName)
    {
      var parentProperties = propertyName.Split('.').ToList();
      for (int indx = 0; indx < parentProperties.Count; indx++)
      {
        // For "Customer.Address.City" the prefix lengths are 8, 16 and 21, yielding "Customer",
        // "Customer.Address" and "Customer.Address.City".
        yield return
          new string(
            propertyName.Take(
                  parentProperties.Take(indx + 1).Sum(pp => pp.Length) + indx)
              .ToArray());
      }
    }

    protected override void OnBeforeSave(Result result)
    {
      base.OnBeforeSave(result);
      // Exactly one of UserId and RoleId must be set.
      if ((UserId.HasValue && RoleId.HasValue) || (!UserId.HasValue && !RoleId.HasValue))
        result.AddError(Strings.MustBeSetRoleOrUser);
    }

    public static void Clear(Type type, string propertyName, IUser user)
    {
      Clear(type, propertyName, user, null);
    }

    static void Clear(Type type, string propertyName, IUser user, Role role)
    {
      var pr = Get(type, propertyName, user, role);
      pr?.Delete();
    }

    public static void Clear(Type type, string propertyName, Role role)
    {
      Clear(type, propertyName, null, role);
    }
  }
}
