/*
 * Persists typed key/value entries in rows keyed by Owner and Key, storing the value as text
 * together with its resolved type name. Static helpers fetch a single row, read a value converted
 * to a requested type, upsert a value, and bulk-delete an owner's rows whose key starts with a
 * prefix.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Hydra.Core;
using Worm;
using Worm.Resource;

namespace Logistyka.Web.Models
{
    public class UserData : TypedValueObject<UserData>
    {
        [DbField("Owner", FieldFlags.PrimaryKey | FieldFlags.Modify)] public string Owner { get; set; }
        [DbField("Key", 100, FieldFlags.PrimaryKey)] public string Key { get; set; }
        [DbField("Type", 100)] public string TypeName { get; private set; }
        [DbField("Value", int.MaxValue, FieldFlags.Modify)] public override string ValueText { get; set; }

        private Type _type;
        public override Type Type
        {
            // The type is resolved from the stored name on first use and then cached.
            get => _type ?? (_type = TypeResolver.ResolveType(TypeName));
            set 
            {
                _type = value;
                // Setting the type also refreshes the stored name, so the two stay in step.
                TypeName = TypeResolver.ResolveName(_type);
            }
        }

        public virtual string Name => null;
        public virtual int ObjectId => 0;

        protected override void OnBeforeSave(Result result)
        {
            // Saving is refused with an error when Key is null or empty.
            if (string.IsNullOrEmpty(Key))
                result.AddError(nameof(Key), Strings.KeyConnotBeEmpty);
        }

        public static UserData Get(string owner, string key)
        {
            return DbObject<UserData>.Get(s => s.Owner == owner && s.Key == key);
        }
        public static T GetValue<T>(string owner, string key, T defaultValue = default)
        {
            var obj = Get(owner, key);
            // A missing row yields the caller's default, and an existing row's value is converted
            // with ChangeTypeOrDefault.
            return obj != null ? obj.Value.ChangeTypeOrDefault<T>() : defaultValue;
        }

        public static Result SetValue<T>(string owner, string key, T value)
        {
            // Reuses the row for this owner and key or creates one, then overwrites its type and
            // value, so the stored type follows the T of the latest call.
            var obj = Get(owner, key);
            if (obj == null)
            {
                obj = new UserData();
                obj.Owner = owner;
                obj.Key = key;
            }
            obj.Type = typeof(T);
            obj.Value = value;

            return obj.Save();
        }

        public static void ClearData(string prefix, string sessionKey)
        {
            UserData.Where(ud => ud.Key.StartsWith(prefix) && ud.Owner == sessionKey).Delete();
        }
    }
}
