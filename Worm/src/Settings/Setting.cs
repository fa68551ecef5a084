/*
 * Stores typed settings as database rows keyed by an optional owner id plus a key, with the value
 * persisted through ValueText and its type kept as a resolvable type name. The static Get
 * overloads all reduce to a single owner-and-key lookup, and GetValue reads through it and falls
 * back to a default. SetValue finds or creates the row, returns early when the value is unchanged,
 * then records the type and saves.
 */
using System;
using Worm.Resource;

namespace Worm.Settings
{
    public sealed class Setting : TypedValueObject<Setting>
    {
        [DbField("OwnerId", FieldFlags.CanBeNull | FieldFlags.Index)]
        public int? OwnerId { get; set; }

        [DbField("Key", 100, FieldFlags.Index)]
        public string Key { get; set; }

        [DbField("Description", 200, FieldFlags.CanBeNull)]
        public string Description { get; set; }

        [DbField("Type", 100)]
        public string TypeName { get; private set; }

        [DbField("Value", 1000, FieldFlags.CanBeNull)]
        public override string ValueText { get; set; }

        private Type _type;
        public override Type Type
        {
            // Resolved lazily from TypeName and cached; the setter keeps TypeName in step so the
            // stored name always matches the assigned type.
            get => _type ?? (_type = TypeResolver.ResolveType(TypeName));
            set
            {
                _type = value;
                TypeName = TypeResolver.ResolveName(_type);
            }
        }

        /// <summary>
        /// Runs on save and reports a null or empty Key as an error against the "Key" field.
        /// </summary>
        protected override void OnBeforeSave(Result result)
        {
            if (string.IsNullOrEmpty(Key))
                result.AddError("Key", Strings.KeyConnotBeEmpty);
        }

        public static Setting Get(string key)
        {
            // default(int?) is null, so this looks up a row with no owner.
            return Get(default(int?), key);
        }

        public static Setting Get(int? ownerId, string key)
        {
            return DbObject<Setting>.Get(s => s.OwnerId == ownerId && s.Key == key);
        }

        public static Setting Get(IDbObject owner, string key)
        {
            return Get(owner?.Id, key);
        }

        public static T GetValue<T>(string key, T defaultValue = default)
        {
            return GetValue(DbObject.NullId, key, defaultValue);
        }

        public static T GetValue<T>(IDbObject owner, string key, T defaultValue = default)
        {
            return GetValue(owner != null ? owner.Id : DbObject.NullId, key, defaultValue);
        }

        public static T GetValue<T>(int? ownerId, string key, T defaultValue = default)
        {
            var setting = Get(ownerId, key);
            // A missing row or a type name that fails to resolve both yield defaultValue;
            // otherwise the value is cast directly to T, not converted.
            return setting == null || setting.Type == null ? defaultValue : (T)setting.Value;
        }

        public static Result SetValue<T>(string key, T value, string description = null)
        {
            return SetValue(DbObject.NullId, key, value, description);
        }

        public static Result SetValue<T>(IDbObject owner, string key, T value, string description = null)
        {
            return SetValue(owner != null ? owner.Id : DbObject.NullId, key, value, description);
        }

        public static Result SetValue<T>(int? ownerId, string key, T value, string description = null)
        {
            // A missing row is created in memory here and only reaches the database through the
            // Save below.
            Setting setting = Get(ownerId, key) ?? Create(ownerId, key, description);
            // Comparing first lets an unchanged value return an empty Result without a database
            // write.
            if (Equals(value, setting.Value))
                return new Result();

            // Records the declared T rather than the runtime type, so SetValue<object>(key, 5)
            // stores object as the type.
            setting.Type = typeof(T);
            setting.Value = value;
            return setting.Save();
        }

        public static Setting Create(int? ownerId, string key, string description)
        {
            // Returns an unsaved instance; callers must save it themselves.
            return new Setting
            {
                OwnerId = ownerId,
                Key = key,
                Description = description
            };
        }
    }
}
