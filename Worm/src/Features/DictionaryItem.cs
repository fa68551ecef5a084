/*
 * Represents one value in a dictionary, stored as text in the Value column and typed by its
 * dictionary's ValueType. When that type derives from SerializedItemValue, the value is kept as
 * UTF-8 XML written by XmlSerializer. The deserialized object is cached, so edits to it are
 * written back to the text before each save. Each item also carries its own feature set, which is
 * saved after the item with the item's id as owner and deleted with it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Worm.Features
{

    /// <summary>
    /// Represents a predefined value.
    /// </summary>
    [ExportKey("ValueText")]
    public class DictionaryItem :
        TypedValueObject<DictionaryItem>, IFeaturable
    {
        private Dictionary _dictionary;
        private FeatureSet _features;
        private SerializedItemValue _itemValue;

        public DictionaryItem()
        {
        }

        public DictionaryItem(Dictionary dictionary)
        {
            Dictionary = dictionary;
        }

        [DbField(FieldFlags.PrimaryKey)]
        public int DictionaryId { get; set; }

        [DbField]
        public string Symbol { get; set; }

        [DbField("Value", 2147483647, FieldFlags.Nullable)]
        public override string ValueText { get; set; }

        public override Type Type
        {
            get { return Dictionary.ValueType; }
            set
            {
                Dictionary.ValueType = value;
            }
        }

        public Dictionary Dictionary
        {
            get
            {
                // Loads the dictionary by DictionaryId on first access, creating a new one if none
                // exists; the setter stores the instance and its id, or ZeroId for null.
                return _dictionary ?? (_dictionary = GetOrCreate<Dictionary>(DictionaryId));
            }
            set
            {
                DictionaryId = value != null ? value.Id : ZeroId;
                _dictionary = value;
            }
        }

        public FeatureSet Features
        {
            get { return _features ?? (_features = new FeatureSet(this)); }
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            // An item must belong to a dictionary with an assigned id; otherwise the save stops
            // with an error.
            if (DictionaryId == ZeroId)
            {
                result.AddError("Dictionary", Resource.Strings.DictionaryIsNotValid);
                return;
            }
            // Re-serializes the cached object, so changes made to the instance returned by
            // GetValue reach ValueText before it is stored.
            if (_itemValue != null && typeof(SerializedItemValue).IsAssignableFrom(Type))
                SetValue(_itemValue);
        }

        protected override string GetValueText(object value)
        {
            if (!typeof(SerializedItemValue).IsAssignableFrom(Type))
                return base.GetValueText(value);
            return Serialize(value);
        }

        public override object GetValue()
        {
            if (!typeof(SerializedItemValue).IsAssignableFrom(Type))
                return base.GetValue();
            // Deserializes once and keeps the object; later calls return the same instance until
            // SetValue replaces it.
            return _itemValue ?? (_itemValue = Deserialize());
        }

        public override DictionaryItem SetValue(object value)
        {
            var res = base.SetValue(value);
            _itemValue = value as SerializedItemValue;
            return res;
        }

        private string Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer xmlSer = new XmlSerializer(Type);
                xmlSer.Serialize(stream, value);
                // MemoryStream.ToArray still returns the written bytes after Close.
                stream.Close();
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private SerializedItemValue Deserialize()
        {
            if (string.IsNullOrEmpty(ValueText))
                return Activator.CreateInstance(Type) as SerializedItemValue;
            XmlSerializer xmlSer = new XmlSerializer(Type);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(ValueText)))
            {
                SerializedItemValue ser = xmlSer.Deserialize(stream) as SerializedItemValue;
                stream.Close();
                return ser;
            }
        }

        protected override void OnAfterSave(Result result)
        {
            SaveFeatures(result);
            base.OnAfterSave(result);
        }

        protected override void OnAfterDelete(Result result)
        {
            DeleteFeatures(result);
            base.OnAfterDelete(result);
        }



        private void SaveFeatures(Result result)
        {
            if (_features == null)
                return;
            // Features are pointed at this item's Id, which a new item only has once it is saved.
            foreach (Feature feat in _features)
                feat.ObjectId = Id;
            result.Append(_features.Save());
        }

        private void DeleteFeatures(Result result)
        {
            result.Append(Features.Delete());
        }
    }

    [Serializable]
    public class SerializedItemValue
    {
        
    }
}
