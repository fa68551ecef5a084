/*
 * Imports objects from an XML document whose root holds one element per object, each naming its
 * type in a class attribute. Load builds a reader from a file or a document, and Save runs
 * LoadObjects. For each element, LoadObjects resolves the type, finds a stored object by its
 * export keys or creates one, sets fields, nested objects, sets and features from the child
 * elements, then validates and saves it. One Result is shared across the whole run, so after the
 * first error no later object is saved or listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Worm.Features;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Deserializes xml data to objects 
    /// </summary>
    public class DbXmlReader : DbXmlSerializer
    {
        /// <summary>
        /// Objects imported by the last Save; the list is cleared when each run starts and
        /// ObjectsCount reports its size.
        /// </summary>
        private readonly List<Object> _objects;
        /// <summary>
        /// Set only by the private constructors, so a reader meant for Save comes from one of the
        /// Load methods.
        /// </summary>
        private readonly XDocument _xDocument;

        public DbXmlReader()
        {
            _objects = new List<object>();
        }

        private DbXmlReader(XDocument xDocument): this()
        {
            _xDocument = xDocument;
        }

        /// <summary>
        /// The stream is closed once the document is parsed; a missing or malformed file throws
        /// here, and Load(string, Result) turns that into an error.
        /// </summary>
        private DbXmlReader(string fileName) : this()
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                _xDocument = XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Ilość wczytanych obiektów
        /// </summary>
        public int ObjectsCount
        {
            get { return _objects.Count; }
        }             
             
        /// <summary>
        /// Each element's class attribute sets _objectType, which GetObject uses for that element.
        /// A class that cannot be resolved ends the loop and returns a new result holding only that
        /// error; objects handled before it stay saved and listed.
        /// </summary>
        protected Result LoadObjects()
        {
            var result = new Result();            

            // pomijamy korzeń xml
            foreach (var itemElement in ((XElement)_xDocument.FirstNode).Elements())
            {
                // odczytanie klasy objektu 
                var className = itemElement.Attribute("class").Value;
                _objectType = TypeResolver.ResolveType(className);
                if (_objectType == null)
                    return new Result().AddError("Nie można odnaleźć typu '" + className + "'");

                // Null means the object was not built or the shared result already holds an error,
                // so it is left out of the list.
                var obj = GetObject(itemElement, result);
                if (obj != null)
                    _objects.Add(obj);
            }                       
            return result;
        }

        /// <summary>
        /// objType is passed for nested properties, and top-level elements use _objectType.
        /// GetSelector reads each export-key field through GetFieldValue; a selector it returns
        /// looks up the stored object, and with no selector or no match a new instance is created.
        /// If result already has a failure, such as a missing key attribute, the method returns
        /// null before any property is set.
        /// </summary>
        private IDbObject GetObject(XElement element, Result result, Type objType = null)
        {
            var type = objType ?? _objectType;

            var dbObj = ExportKeyAttribute.GetSelector(type, def => GetFieldValue(def, element, result))?.Get()
                        ?? Activator.CreateInstance(type) as IDbObject;

            if (dbObj == null || result.Fail) return null;

            SetPropertiesAndSave(dbObj, element, result);

            return dbObj;
        }

        /// <summary>
        /// Field errors and validation messages both go into the shared result, and Save runs only
        /// while that result has no failure.
        /// </summary>
        private void SetPropertiesAndSave(IDbObject dbObject, XElement element, Result result)
        {
            var res = SetProperties(dbObject, element);
            if (res.Fail)
                result.Append(res);
            result.Append(dbObject.Validate());
            if (result.Succeed)
                dbObject.Save();
        }

        /// <summary>
        /// Key values come from attributes named by the field's ClrName. A missing attribute
        /// records an error and yields null. The key is also null when the next attribute is named
        /// IsNull followed by the element name. Otherwise the text is converted to the field type.
        /// </summary>
        private static object GetFieldValue(FieldDef field, XElement element, Result result)
        {
            var xAttribute = element.Attribute(field.ClrName);
            if (xAttribute == null)
            {
                result.AddError($"Brak klucza {field.ClrName} w elemencie {element.Name}.");
                return null;
            }

            if ((xAttribute.NextAttribute?.Name == $"IsNull{element.Name}"))
                return null;

            // konwertujemy zawartość xml na typ pola
            return TypeHelper.ChangeTypeOrDefault(xAttribute.Value, field.Type);
        }

        /// <summary>
        /// Wczytanie właściwości obiektu
        /// </summary>
        private Result SetProperties(IDbObject obj, XElement element)
        {
            // A child element with a class attribute is a nested object, set or feature set
            // handled by SetChildProperty, and an empty one is skipped; any other child is a field
            // matched by its ClrName.
            var adapter = obj.GetAdapter();
            var result = new Result();

            foreach (var itemElement in element.Elements())
            {
                // element jest właściwością obiektu klasy lub obiektem klasy
                if (itemElement.Attribute("class") != null)
                {
                    if (!itemElement.IsEmpty)
                        result.Append(SetChildProperty(obj, itemElement));
                    continue;
                }

                // wartość elementu jest równa wartości właściwości
                var fieldDef = adapter.Fields.FirstOrDefault(fl => fl.ClrName == itemElement.Name);
                // An unknown field stops the element and returns only this error, dropping
                // messages from earlier nested children; fields already set stay on the object.
                if (fieldDef == null)
                    return new Result().AddError($"W tabeli '{adapter.TableName}' brak pola '{itemElement.Name}'");
                try
                {
                    // An empty element, such as <Name />, sets the field to null, and a DBNull
                    // from conversion is stored as null as well.
                    var value = itemElement.IsEmpty 
                        ? null
                        : ChangeType(itemElement, fieldDef);
                    fieldDef.SetValue(obj, value == DBNull.Value ? null : value);
                }
                catch (Exception exc)
                {
                    // A conversion exception stops the element; the returned result keeps earlier
                    // child messages and adds this one.
                    return result.AddError(exc);
                }
            }
            return result;
        }

        /// <summary>
        /// Do fixa 3397. Nie można konwertować tablicy arbitralnych bajtów na strinag a później znowu na tablię (dostaniemy wyjątek).
        /// Jeżeli typ = byte[] to wykonywamy konwersję Base64.
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private static object ChangeType(XElement xElement, FieldDef field)
        {
            // obsługa konwersji byte[] / varbinary
            if (field.Type == typeof(byte[]))
                return Convert.FromBase64String(xElement.Value);

            // konwertujemy zawartość xml na typ pola
            return TypeHelper.ChangeType(xElement.Value, field.Type);
        }

        /// <summary>
        /// Wczytuje właściwość obiektu której wartość jest równa IDbObject lub IDbSet.
        /// </summary>
        private Result SetChildProperty(IDbObject obj, XElement element)
        {
            // A property holding a single object is looked up or created through GetObject and
            // assigned, even when that gives null. A feature set goes to SetObjectFeatures, and a
            // set is filled through SetChildSet. Properties of any other type are skipped without
            // an error.
            var result = new Result();
            // szukamy właściwości w objekcie
            var propName = element.Name.ToString();
            var propertyInfo = obj.GetType().GetProperty(propName);
            if (propertyInfo == null)
                return result.AddError("Objekt '" + obj.GetType().FullName + "' nie zawiera właściwości '" + propName + "'");

            // pobieramy typ właściwości objektu
            var type = propertyInfo.PropertyType;
            // jeżeli typ właściwości objektu jest objektem to sprawdzamy czy 
            // jest to feature i jeżeli tak to wywołujemy metode SetObjectFeatures wgl. 
            // metody SetObjectProperty
            if (typeof(IDbObject).IsAssignableFrom(type))
            {
                var propObj = GetObject(element, result, type);
                propertyInfo.SetValue(obj, propObj, null);
            }
            else if (typeof(FeatureSet).IsAssignableFrom(type))
            {
                result.Append(SetObjectFeatures(obj, element));
            }
            else if (typeof(IDbSet).IsAssignableFrom(type))
            {
                // If the property holds no set, a new one is created from the table adapter of the
                // property type's first generic argument.
                var dbSet = (propertyInfo.GetValue(obj, null) as IDbSet) ??
                            GetTableAdapter(type.GetGenericArguments()[0]).CreateSet();
                result.Append(SetChildSet(dbSet, element));
            }
            return result;
        }

        /// <summary>
        /// Each non-empty child is matched by its export keys, narrowed by the set's own selector
        /// conditions, so only members of this set are updated. A match is updated and saved in
        /// place. An unmatched element becomes a new object, added to the set only while the shared
        /// result has no failure.
        /// </summary>
        private Result SetChildSet(IDbSet dbSet, XContainer element)
        {
            var result = new Result();
            var setObjType = dbSet.GetType().GetGenericArguments()[0];

            // przechodzimy przez elementy dbSetu 
            foreach (var setElement in element.Elements().Where(el => !el.IsEmpty))
            {
                var dbObject = ExportKeyAttribute.GetSelector(setObjType, def => GetFieldValue(def, setElement, result))
                    ?.And().Where(dbSet.Selector.WhereTextWithValues).Get();

                if (dbObject == null)
                {
                    // tworzymy obiekt zawarty w tej właściwości
                    var propObj = Activator.CreateInstance(setObjType) as IDbObject;
                    SetPropertiesAndSave(propObj, setElement, result);
                    if (result.Succeed)
                        dbSet.Add(propObj);
                    continue;
                }

                // update existed object
                SetPropertiesAndSave(dbObject, setElement, result);
            }
            return result;
        }

        /// <summary>
        /// Wczytuje cechy obiektu
        /// </summary>
        private Result SetObjectFeatures(IDbObject obj, XElement element)
        {
            // Definitions are created first so that shortcuts defined in the same XML can be found
            // below. Value elements other than Definitions and empty ones are matched by their
            // Shortcut attribute; the first unknown shortcut returns an error, and values set
            // before it stay set.
            var result = new Result();
            if (!(obj is IFeaturable fObj))
                return result.AddError("Objekt '" + obj.GetType().FullName + "' nie zawiera cech");

            // ładujemy definicje cechy jeżeli takowe istnieją
            foreach (var dElement in element.Descendants("FeatureDef"))
            {
                SetFeatureDef(dElement, fObj);
            }

            // Przechodzimy przez wszystkie elementy cech
            foreach (var fElement in element.Elements().Where(el => el.Name != "Definitions" && !el.IsEmpty))
            {
                var shortcut = fElement.Attribute("Shortcut").Value;
                // znajdujemy definicję cechy
                var featureDef = fObj.Features.Definitions.FirstOrDefault(fdef => fdef.Shortcut == shortcut);
                if (featureDef == null)
                    return result.AddError("Objekt '" + obj.GetType().FullName + "' nie zawiera cechy '" + shortcut + "'");

                fObj.Features[featureDef].SetValue(fElement.Value);
            }
            return result;
        }

        /// <summary>
        /// A definition missing Shortcut, Kind or ValueType is skipped silently, and one that
        /// already exists for the object's type is left as is. Otherwise Kind is parsed as an
        /// integer, and the new definition is added to the object and saved at once, whether or not
        /// the object itself is saved later.
        /// </summary>
        private void SetFeatureDef(XElement dElement, IFeaturable fObj)
        {
            // pobieramy atrybuty
            var shortcutElm = dElement.Element("Shortcut");
            var kindElm = dElement.Element("Kind");
            var valueTypeElm = dElement.Element("ValueType");
            if (shortcutElm == null || kindElm == null || valueTypeElm == null)
                return;

            var type = fObj.GetType();
            // sprawdzamy czy istnieje taka definicja
            var featureDef = FeatureDef.Get(type, shortcutElm.Value);
            // jeżeli objekt o takim skrócie istnieje to mamy pewność że tak samo skonfigurowany
            if (featureDef != null) return;

            // tworzymy definicję cechy            
            featureDef = new FeatureDef((FeatureDefKind)Convert.ToInt32(kindElm.Value),
                                        type, TypeResolver.ResolveType(valueTypeElm.Value), shortcutElm.Value);
            // dodajemy do objektu
            fObj.Features.Definitions.Add(featureDef);
            featureDef.Save();
        }

        /// <summary>
        /// Wczytuje obiekty z pliku xml.
        /// </summary>
        public override Result Save()
        {
            // Czyścimy listę wczytanych objektów.
            _objects.Clear();
            // Objects are saved as they are read; the returned result gathers every error and
            // validation message of the run.
            var result = LoadObjects();
            return result;
        }

        /// <summary>
        /// Wczytuje obiekty z pliku xml.
        /// </summary>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public static DbXmlReader Load(XDocument xDoc)
        {
            // Only creates the reader; nothing is read or saved until Save is called.
            var so = new DbXmlReader(xDoc);
            return so;
        }

        /// <summary>
        /// A file error comes back as null with the exception added to result, so callers check for
        /// null before calling Save.
        /// </summary>
        public static DbXmlReader Load(string fileName, Result result)
        {
            try
            {
                return new DbXmlReader(fileName);
            }
            catch (Exception e)
            {
                result.AddError(e);
                return null;
            }            
        }
    }
}
