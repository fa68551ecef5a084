/*
 * Defines a named list of predefined values, called items, that share one value type; it is stored
 * as a database object and found by its shortcut. Items load lazily on first access and are
 * deduplicated by their stored text when added. They are saved after the dictionary so they can
 * take its id, and they are deleted with it. A feature definition gets its dictionary through
 * GetOrCreate, which names a new dictionary after the definition and its object type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Worm.Resource;

namespace Worm.Features
{
    public class Dictionary : DbObject<Dictionary>
    {
        private DbSet<DictionaryItem> _items;

        [DbField(FieldFlags.NotNull)]
        public string Shortcut { get; set; }

        [DbField(100)]
        public string Name { get; set; }

        [DbField("ValueType", 100)]
        public string ValueTypeName { get; set; }

        public Type ValueType
        {
            get { return TypeResolver.ResolveType(ValueTypeName); }
            set { ValueTypeName = TypeResolver.ResolveName(value); }
        }

        public DbSet<DictionaryItem> Items
        {
            get
            {
                // Loaded from the database once, on first access, and then kept; OnAfterSave saves
                // only this set, so items never touched are not saved again.
                return _items ??
                    (_items = Where<DictionaryItem>(item => item.DictionaryId == Id).Load());
            }
        }

        public static Dictionary GetOrCreate(FeatureDef featureDef)
        {
            var dict = GetOrCreate(featureDef.DictionaryId);
            if (dict.IsNew)
            {
                dict.ValueTypeName = featureDef.ValueTypeName;
                // A new dictionary is named from the definition shortcut and the last
                // dot-separated part of its object type name, cut to the Shortcut column size; for
                // example "Color" and "Shop.Product" give "Color_Product".
                dict.Shortcut = (featureDef.Shortcut + "_" + featureDef.ObjectTypeName.Split('.').Last())
                    .Truncate(Adapter.GetFieldDef<string>(f => f.Shortcut).Size);
            }
            return dict;
        }

        public static Dictionary Get(string shortcut)
        {
            // The cache is searched ignoring case; only on a miss is the database queried, with a
            // plain equality comparison.
            return GetCached(d => string.Equals(d.Shortcut, shortcut, StringComparison.OrdinalIgnoreCase)) ??
                   Get<Dictionary>(d => d.Shortcut == shortcut);
        }

        public static Dictionary GetOrCreate(string shortcut)
        {
            var feat = Get(shortcut);
            if (feat == null)
            {
                feat = new Dictionary();
                feat.Shortcut = shortcut;
            }
            return feat;
        }

        public DictionaryItem AddItem()
        {
            return AddItem(null);
        }

        public DictionaryItem AddItem(object value)
        {
            var newItem = new DictionaryItem(this) { Value = value };
            // Duplicates are detected by serialized text, so a value whose ValueText matches an
            // existing item returns that item and adds nothing.
            var existItem = Items.FirstOrDefault(item => item.ValueText == newItem.ValueText);

            if (existItem != null)
                return existItem;
            Items.Add(newItem);
            return newItem;
        }

        public void AddItems(IEnumerable values)
        {
            if (values == null)
                return;

            foreach (object val in values.Cast<object>())
                AddItem(val);
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (String.IsNullOrEmpty(Shortcut))
                result.AddError("Shortcut", Strings.ShortcutConnotBeEmpty);
            if (String.IsNullOrEmpty(Name))
                Name = Shortcut;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (_items == null)
                return;
            // Reassigning the dictionary copies its Id into each item's DictionaryId; a new
            // dictionary only has that Id after its own save.
            _items.ForEach(item => item.Dictionary = this);
            result.Append(_items.Save());
        }

        protected override void OnAfterDelete(Result result)
        {
            base.OnAfterDelete(result);
            Where<DictionaryItem>(item => item.DictionaryId == Id).Delete();
        }
    }
}
