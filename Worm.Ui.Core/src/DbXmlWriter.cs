/*
 * Builds an XML document with an Items root holding one element per IDbObject in the input. Each
 * element is shaped by a PropertyTreeNode. AddTags writes the class name, the key fields as
 * attributes and each non-identity adapter field as a child element. It then follows the node's
 * children recursively into nested objects, object sets and feature sets. Clear turns values into
 * XML-safe text, and AddFeaturesTags writes feature values and, on request, their definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.DataAccess.Native;
using Worm.Features;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Generates XML containing data base objects state with properties tree represented by 
    /// the PropertyTreeNode
    /// </summary>
    public class DbXmlWriter
    {
        private readonly IEnumerable<Object> _objects;
        private readonly PropertyTreeNode _treeNode;

        public DbXmlWriter(IEnumerable<Object> objects, PropertyTreeNode treeNode)
        {
            _objects = objects;
            _treeNode = treeNode;
        }

        public XDocument CreateContent()
        {
            var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "no"));
            var items = new XElement("Items");
            // Items that are not IDbObject are silently left out.
            foreach (IDbObject obj in _objects.OfType<IDbObject>())
            {
                items.Add(AddTags(_treeNode, obj));
            }
            xDoc.Add(items);
            return xDoc;
        }

        /// <summary>
        /// Zrobienie tagów
        /// </summary>        
        private static XElement AddTags(PropertyTreeNode node, IDbObject obj, bool isList = false)
        {
            var type = obj.GetType();

            // dodajemy parę atrybutów do elementu. tworzymy odpowiednie 
            //dla listy obiektów objekt nie zawiera atrybutu - jest kopią elementu drzewa
            var element = new XElement(isList ? type.Name : node.Name);
            // dodajemy nazwę klasy 
            element.Add(new XAttribute("class", type.FullName));

            // key fields.
            foreach (var field in ExportKeyAttribute.KeyFields.Get(type))
            {
                var value = field.GetValue(obj);
                var attributes = new XAttribute(field.ClrName, value ?? "");
                element.Add(attributes);
                if (value == null)
                    XmlHelperBase.AddAttribute(element, "true", "IsNull" + field.ClrName);
            } 

            // Właściwości obiektu.

            var properties = obj.GetAdapter().Fields.Where(f => !f.IsIdentity);
            foreach (var fieldDef in properties)
            {
                var value = fieldDef.GetValue(obj);

                // Both a null reference and DBNull count as no value.
                var isDbNull = DBNull.Value.Equals(value) || value == null;
                // Strings of unlimited size go into CDATA. A null value gives an empty element if
                // the field is nullable and an empty CDATA section if not; "abc" gives
                // <![CDATA[abc]]>.
                if (fieldDef.Type == typeof(string) && fieldDef.Size == int.MaxValue)
                {
                    var text = isDbNull 
                        ? fieldDef.IsNullable 
                            ? null
                            : new XCData("")
                        : new XCData(Clear(value));
                    element.Add(new XElement(fieldDef.ClrName, text));
                }
                else
                    element.Add(new XElement(fieldDef.ClrName, isDbNull ? null : Clear(value)));
            }

            // object or list child properties write           
            foreach (var childNode in node.Children)
            {
                // Each child node name is read as a member of the object, and the switch picks how
                // to write it. Nulls, unsaved (IsNew) objects, empty sets and any other value type
                // write nothing.
                var memberValue = obj.GetMemberValue(childNode.Name);
                switch (memberValue)
                {
                    case FeatureSet feature:
                        // Feature definitions are exported only when the tree node has a child
                        // named Definitions.
                        element.Add(AddFeaturesTags(feature, obj,
                            childNode.Children.Any(cl => cl.Name == "Definitions")));
                        break;
                    case IDbObject dbObject when !dbObject.IsNew:
                        // Recurses with the child node, so the nested object's own children are
                        // written too.
                        element.Add(AddTags(childNode, dbObject));
                        break;
                    case IDbSet dbSet:
                        if (dbSet.Count > 0)
                            element.Add(AddListTags(childNode, dbSet));
                        break;
                }
            }

            return element;
        }       
        
        /// <summary>
        /// Fix 72154.
        /// Bez sanitization dostaniemy wyjątek podczas ładowania pliku:
        /// "Nazwa '..ałe' nie jest prawidłowa. Linia 8, pozycja 124796." 
        /// </summary>
        private static string Clear(object value)
        {
            // Byte arrays become Base64 text instead of the type name that ToString would give.
            if (value is byte[] init)
                return Convert.ToBase64String(init);

            return new string(value.ToString().Where(c => c > 0x1F || c == 0x0009 || c == 0x000A || c == 0x000D).ToArray());
        }
        
        /// <summary>
        /// ElementNames tagi dla 'list' obiektów
        /// </summary>        
        private static XElement AddListTags(PropertyTreeNode node, IDbSet objects)
        {
            var element = new XElement(node.Name);
            // Assumes node.Type is generic; its first type argument is written into the class
            // attribute, e.g. DbSet<Namespace.Order>.
            element.Add(new XAttribute("class", $"DbSet<{node.Type.GetGenericArguments()[0]}>"));

            // zapisujemy poszczególne objekty jako dzieci elementu
            foreach (IDbObject obj in objects)
            {
                // isList makes each member element take its own type name, and each member is
                // written with the same child node's subtree.
                element.Add(AddTags(node, obj, true));
            }
            return element;
        }

        /// <summary>
        /// Dodajemy elementy cech
        /// </summary>
        private static XElement AddFeaturesTags(FeatureSet featureSet, IDbObject obj, bool exportDefs)
        {
            // tworzymy element
            var element = new XElement("Features");
            // dodajemy atrybut z nazwą klasy 
            element.Add(new XAttribute("class", typeof(FeatureSet).FullName));
            // Definitions are written before values, so a reader meets them first.
            if (exportDefs)
            {
                var defs = new XElement("Definitions");
                foreach (var featureDef in featureSet.Definitions)
                {
                    defs.Add(AddFeatureTag(featureDef));
                }
                element.Add(defs);
            }

            // zapisujemy cechy obiektu
            foreach (var featureDef in featureSet.Definitions)
            {
                // sprawdzamy czy obiekt posiada daną cechę
                // jeżeli tak to element zawiera wartość cechy.
                var featureElement = new XElement(Clear(featureDef.Shortcut).RemoveWhiteSpaces(), Feature.GetOrCreate(featureDef, obj).Value);
                featureElement.Add(new XAttribute("Shortcut", featureDef.Shortcut));
                element.Add(featureElement);
            }
            return element;
        }

        private static XElement AddFeatureTag(FeatureDef def)
        {
            var element = new XElement("FeatureDef");
            element.Add(new XElement("Shortcut", def.Shortcut));
            element.Add(new XElement("Kind", def.Kind));
            element.Add(new XElement("ValueType", def.ValueTypeName));  
            // An empty or null script gives an empty Script element; any other script is wrapped
            // in CDATA.
            element.Add(new XElement("Script", string.IsNullOrEmpty(def.Script) ? null : new XCData(def.Script)));
            return element;  
        }
    }
}
