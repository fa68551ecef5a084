/*
 * Finds the XML documentation element for a type or member and returns its trimmed summary text.
 * Public lookups build a documentation ID string (a prefix letter, colon, namespace, type name and
 * optional member part) and hand it to GetFromName. GetFromName searches the owning assembly's
 * embedded documentation, which is loaded once and cached per assembly. A single shared instance
 * is created on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Worm.Ui.Core
{
    public class XmlSummary
    {
        private static XmlSummary _instance;

        public static XmlSummary Instance { get { return _instance ?? (_instance = new XmlSummary()); } }

        /// <summary>
        /// Holds one document per assembly. An empty document is stored when no resource stream is
        /// found, so that assembly is never probed again.
        /// </summary>
        private readonly Dictionary<Assembly, XmlDocument> _xmlDocuments = new Dictionary<Assembly, XmlDocument>();

        /// <summary>
        /// Parameter types are joined with commas, so Foo(int, string) becomes
        /// "Foo(System.Int32,System.String)". A parameterless method is matched by its bare name.
        /// </summary>
        public XmlElement GetFromMember(MethodInfo methodInfo)
        {
            var parameters = "";
            foreach (var parameter in methodInfo.GetParameters())
            {
                if (parameters.Length > 0) { parameters += ","; }
                parameters += parameter.ParameterType.FullName;
            }
            return parameters.Length > 0
                ? GetFromName(methodInfo.DeclaringType, 'M', methodInfo.Name + "(" + parameters + ")")
                : GetFromName(methodInfo.DeclaringType, 'M', methodInfo.Name);
        }

        private XmlElement GetFromMember(MemberInfo memberInfo)
        {
            return memberInfo == null
                ? null
                : GetFromName(memberInfo.DeclaringType, memberInfo.MemberType.ToString()[0], memberInfo.Name);
        }

        private XmlElement GetFromType(Type type)
        {
            return GetFromName(type, 'T', "");
        }

        private XmlElement GetFromName(Type type, char prefix, string name)
        {
            var fullName = string.IsNullOrEmpty(name)
                ? $"{prefix}:{type.Namespace}.{type.Name}"
                : $"{prefix}:{type.Namespace}.{type.Name}.{name}";

            var xmlDocument = GetFromAssembly(type.Assembly);
            XmlElement xmlElement = null;
            // An empty document has no "doc" element, so the lookup returns null.
            var xmlDocElement = xmlDocument["doc"];
            if (xmlDocElement != null)
                foreach (var xmlElementIn in xmlDocElement["members"].OfType<XmlElement>().Where(member => member.Attributes["name"].Value.Equals(fullName)))
                    xmlElement = xmlElementIn;
            return xmlElement;
        }

        private XmlDocument GetFromAssembly(Assembly assembly)
        {
            XmlDocument xmlDocument;
            if (!_xmlDocuments.TryGetValue(assembly, out xmlDocument))
            {
                using (var stream = new AssemblyResource(assembly).GetStream(assembly.GetName().Name + ".XML"))
                {
                    xmlDocument = new XmlDocument();
                    if (stream != null)
                        xmlDocument.Load(stream);
                }
                _xmlDocuments[assembly] = xmlDocument;
            }
            return xmlDocument;
        }

        public string Get(MemberInfo member)
        {
            // Methods go to the overload that appends the parameter list; other members are
            // matched by name only.
            var methodInfo = member as MethodInfo;
            var element = methodInfo != null ? GetFromMember(methodInfo) : GetFromMember(member);
            return Get(element);
        }

        private string Get(XmlElement element)
        {
            var summary = element?["summary"];
            return summary == null ? null : summary.InnerText.Trim();
        }

        public string Get(Type type)
        {
            var element = GetFromType(type);
            return Get(element);
        }
    }
}
