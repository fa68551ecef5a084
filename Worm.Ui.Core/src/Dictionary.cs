/*
 * Wraps a Worm.Features.Dictionary as a UI-facing DbObject and forwards name, shortcut, value
 * type, items, save, load and delete to that base object. The base is created empty when none is
 * given. Item column definitions are stored as a feature value: ItemsValues parses "name;type"
 * pairs separated by '|', and Save writes the list back in the same form before saving the base.
 * ItemColumns builds grid columns from these pairs for multi-value item types; otherwise it takes
 * them from the Dictionary form template, falling back to a single Value column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Worm.Features;

namespace Worm.Ui.Core
{
    public sealed class Dictionary : DbObject<Dictionary>, IFeaturable
    {
        /// <summary>
        /// Pseudo pole, jest używane w RadForm-sie, bez niego występuje wyjątek
        /// </summary>
        [DbField]
        private bool _fakeField;

        private Features.Dictionary _baseDictionary;

        public Dictionary() { }

        public Dictionary(Features.Dictionary dictionary)
        {
            _baseDictionary = dictionary;
            // Copies the base Id so the wrapper and its base refer to the same record.
            Id = dictionary.Id;
        }

        public string Name
        {
            get => Base.Name;
            set => Base.Name = value;
        }

        public string Shortcut
        {
            get => Base.Shortcut;
            set => Base.Shortcut = value;
        }

        public string ValueTypeName
        {
            get => Base.ValueTypeName;
            set => Base.ValueTypeName = value;
        }

        public Type ValueType
        {
            get => Base.ValueType;
            set => Base.ValueType = value;
        }

        public DbSet<DictionaryItem> Items => Base.Items;

        /// <summary>
        /// Creates an empty base on first use, so the parameterless constructor gives a new,
        /// unsaved dictionary.
        /// </summary>
        public Features.Dictionary Base => _baseDictionary ??= new Features.Dictionary();

        private FeatureDef _itemsTypesFDef;
        private FeatureDef ItemsValuesFDef
        {
            get
            {
                if (_itemsTypesFDef != null)
                    return _itemsTypesFDef;

                // Looks up the definition by owner type and name and creates a constant string
                // definition when it is absent. A new definition is saved at once so later lookups
                // find it, and the result is cached per instance.
                _itemsTypesFDef = FeatureDef.Get(typeof(Dictionary), "ItemsTypes") ?? FeatureDef.Create(FeatureDefKind.Constant, typeof(Dictionary), typeof(string), "ItemsTypes");
                if (_itemsTypesFDef.IsNew)
                    _itemsTypesFDef.Save();
                return _itemsTypesFDef;
            }
        }

        private List<Tuple<string, string>> _itemsValues;
        public List<Tuple<string, string>> ItemsValues
        {
            get
            {
                if (_itemsValues != null)
                    return _itemsValues;

                _itemsValues = new List<Tuple<string, string>>();

                // Example: "Color;String|Size;Int32" gives two pairs; segments without exactly one
                // ';' are dropped. The list is cached, so edits made to it are what Save writes
                // back.
                var value = (string)(Features[ItemsValuesFDef].Value ?? "");
                if (string.IsNullOrEmpty(value))
                    return _itemsValues;

                foreach (var valueType in value.Split('|').Select(val => val.Split(';')).Where(valueType => valueType.Length == 2))
                {
                    _itemsValues.Add(new Tuple<string, string>(valueType[0], valueType[1]));
                }
                return _itemsValues;
            }
        }

        private IEnumerable<Column> _itemColumns;
        /// <summary>
        /// Cached on first access. Multi-value item types get generated key and value columns;
        /// otherwise the template grid's columns are used or, when there are none, a single Value
        /// column 120 wide.
        /// </summary>
        public IEnumerable<Column> ItemColumns => _itemColumns ??= ValueType.IsTypeOrDerivedFromType<MultiValueItem>() ? GetColumns() : GetColumnsFromTemplate() ?? (new List<Column>() { new() { Binding = "Value", Text = "Wartość", Width = 120, UnboundType = ValueName } });

        public string ValueName
        {
            get
            {
                if (ValueType == null)
                    return null;

                // Prefers the display name mapped to the type in UiHelper, otherwise the stored
                // type name; null when there is no value type.
                return UiHelper.DictionaryItemDataTypes.TryGetValue(ValueType, out var val) ? val : ValueTypeName;
            }
        }

        /// <summary>
        /// Each access loads all base dictionaries again and wraps each one.
        /// </summary>
        public static DbSet<Dictionary> Dictionaries => new DbSet<Dictionary>(Worm.Features.Dictionary.All().Load().Select(fd => new Dictionary(fd)));

        private FeatureSet _features;
        public FeatureSet Features
        {
            get
            {
                if (_features == null)
                    _features = new FeatureSet(this);
                // The context is reset to this instance on every access, even when the set is
                // cached.
                _features.SetContext(this);
                return _features;
            }
        }

        private IEnumerable<Column> GetColumnsFromTemplate()
        {
            // Takes the first form-type user view for "Dictionary" and searches its top-level
            // panels for a grid bound to Items; any missing step yields null.
            var uiPanels = UserView.LoadUserViews("Dictionary").FirstOrDefault(uv => uv.ViewType == TemplateViewType.Form)?.Container?.Items.OfType<UiPanel>();
            var dataGrid = uiPanels?.SelectMany(pan => pan.Items).OfType<UiDataGrid>().FirstOrDefault(gr => gr.Binding == "Items");
            if (dataGrid == null)
                return null;
            // An empty column list also returns null, so the caller falls back to its default
            // column.
            if (!dataGrid.Columns.Any())
                return null;
            return dataGrid.Columns;
        }

        private IEnumerable<Column> GetColumns()
        {
            // The key column comes first, then one column per ItemsValues pair bound by index:
            // pairs (Color, String) and (Size, Int32) bind Value[0] and Value[1].
            yield return new Column { Binding = "Value.Key", Text = "Klucz", Width = 120 };

            var itemsValues = ItemsValues.ToList();
            for (var i = 0; i < itemsValues.Count; i++)
            {
                var iv = itemsValues[i];

                yield return new Column
                {
                    Binding = "Value[" + i + "]",
                    Text = iv.Item1,
                    Width = 120,
                    UnboundType = iv.Item2
                };
            }
        }

        public override Result Save()
        {
            var result = new Result();
            OnBeforeSave(result);

            if (result.Succeed)
            {
                // Writes the pairs back in the "name;type|name;type" form that ItemsValues parses,
                // saving the feature before the base dictionary. Nothing is saved when
                // OnBeforeSave marks the result as failed.
                Features[ItemsValuesFDef].SetValue(string.Join("|", ItemsValues.Select(iv => iv.Item1 + ";" + iv.Item2))).Save();
                result.Append(Base.Save());
            }
            return result;
        }

        public override Result Delete()
        {
            var result = new Result();
            OnBeforeDelete(result);

            if (result.Succeed)
                result.Append(Base.Delete());
            return result;
        }

        /// <summary>
        /// Reload and Load act on the base only; the cached ItemsValues, ItemColumns and feature
        /// definition are not cleared.
        /// </summary>
        public override Result Reload(bool bypassCache) => Base.Reload(bypassCache);

        public override Result Load(int id, bool bypassCache) => Base.Load(id, bypassCache);

        public static Dictionary Get(string dictShortcut)
        {
            var baseDictionary = Worm.Features.Dictionary.Get(dictShortcut);
            // Returns null when no base dictionary has the shortcut.
            return baseDictionary == null ? null : new Dictionary(baseDictionary);
        }

    }
}
