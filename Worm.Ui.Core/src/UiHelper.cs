/*
 * Static helpers for the user interface layer. Filters chosen by the user become LINQ expression
 * predicates through CreatePredicate, or script conditions with typed parameters. SelectDbObjects
 * resolves the object type by name and applies both kinds to a selector from that type's table
 * adapter. Other helpers map CLR types to column kinds and labels, and parse binding strings of
 * the forms "(Type)member", "Name[index].member" and "Features[...].Value". They also keep the
 * password rules as XML in a setting, hash names into integer ids and find add-in control types in
 * files or loaded plugin assemblies. The only state kept between calls is the cached object type
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DevExpress.Data;
using Worm.Attachments;
using Worm.Authentication;
using Worm.Core;
using Worm.Expressions;
using Worm.Features;
using Worm.Settings;

namespace Worm.Ui.Core
{
    public static class UiHelper
    {
        /// <summary>
        /// Setting key under which the serialized password rules are stored; the getter and the
        /// setter of PasswordRequirement both read and write this one key.
        /// </summary>
        internal const string PasswordRequirementKey = "System.PasswordRequirement";
        /// <summary>Dictionary[data type, name]</summary>
        public static Dictionary<Type, string> BaseDataTypes { get; } = new Dictionary<Type, string>
        {
            {typeof(string), "Tekst"},
            {typeof(int), "Liczba całkowita"},
            {typeof(decimal), "Liczba rzeczywista"},
            {typeof(bool), "Logiczna"},
            {typeof(DateTime), "DataCzas"}
        };

        /// <summary>Dictionary[data type, name]</summary>
        public static Dictionary<Type, string> DictionaryItemDataTypes { get; } = BaseDataTypes
            .Concat(new [] {new KeyValuePair<Type, string>(typeof(MultiValueItem), "Wielowartościowy")})
            .ToDictionary(d => d.Key, d => d.Value);

        /// <summary>Dictionary[name, name]</summary>
        public static Dictionary<string, string> UnboundColumnTypes { get; } = new Dictionary
            <string, string> {
            {nameof(UnboundColumnType.String), "Tekst"},
            {nameof(UnboundColumnType.Integer), "Liczba całkowita"},
            {nameof(UnboundColumnType.Decimal), "Liczba rzeczywista"},
            {nameof(UnboundColumnType.Boolean), "Logiczna"},
            {nameof(UnboundColumnType.DateTime), "DataCzas"}
        };

        /// <summary>Dictionary[save mode, name]</summary>
        public static Dictionary<SaveParamMode, string> SaveParamModes { get; } = new Dictionary<SaveParamMode, string>
        {
            {SaveParamMode.OnChanged, "Zmiana wartości"},
            {SaveParamMode.WithView, "Zapis widoku"}
        };
        /// <summary>
        /// Holds the sorted type query after the first read of AllDbObjectsTypes and stays null
        /// until then.
        /// </summary>
        private static IEnumerable<Type> _allDbObjectsTypes;
        /// <summary>
        /// TypeHelper is called only on the first read and the query is cached. OrderBy is
        /// deferred, so the stored sequence is sorted by simple type name again each time it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<Type> AllDbObjectsTypes => _allDbObjectsTypes ?? (_allDbObjectsTypes = TypeHelper.GetAllDbObjectTypes().OrderBy(a => a.Name));
        /// <summary>
        /// Everything between the first '(' and the last ')' becomes the cast and the rest becomes
        /// the property: "(Core.Order)CustomProperty" gives cast "Core.Order" and property
        /// "CustomProperty". The pattern is not anchored, so GetCastTypeName checks the leading '('
        /// itself.
        /// </summary>
        private static readonly Regex __castPropertyRegex = new Regex(@"\((?<cast>.*)\)(?<property>.*)", RegexOptions.Compiled);
        /// <summary>
        /// The pattern is not anchored, so it also matches inside a "NativeFeatures[x].Value"
        /// binding.
        /// </summary>
        private static readonly Regex __featureRegex = new Regex(@"Features\[(.+?)\].Value", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex __nativeFeatureRegex = new Regex(@"NativeFeatures\[(.+?)\].Value", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Both groups are greedy. "Items[2].Name" gives property "Items", index "2" and
        /// indexMember "Name", while "A[1].B[2]" gives property "A[1].B" and index "2". When
        /// nothing follows the ']' the indexMember group is empty.
        /// </summary>
        private static readonly Regex __indexedPropertyRegex = new Regex(@"(?<property>.*)\[(?<index>.*)\](([.](?<indexMember>.*))|)", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Shared by the getter and the setter of PasswordRequirement, so the rules are written and
        /// read with the same XML shape.
        /// </summary>
        private static readonly XmlSerializer __passReqSerializer = new XmlSerializer(typeof(PasswordRequirement));

        /// <summary>User password requirements</summary>
        public static PasswordRequirement PasswordRequirement
        {
            get {
                // When the settings table does not exist yet, default rules are returned instead
                // of querying it.
                if(!DbObject<Setting>.Adapter.TableExists())
                    return new PasswordRequirement();

                // A missing or empty setting gives the default rules; otherwise the stored XML
                // text is turned back into UTF-8 bytes for the serializer.
                var requirementXml = Setting.GetValue(PasswordRequirementKey, "");
                if(!String.IsNullOrEmpty(requirementXml))
                    using(var stream = new MemoryStream(Encoding.UTF8.GetBytes(requirementXml))) {
                        if(stream.Length > 0)
                            return (PasswordRequirement)__passReqSerializer.Deserialize(stream);
                        stream.Close();
                    }

                return new PasswordRequirement();
            }
            set {
                using(var stream = new MemoryStream()) {
                    // The rules are serialized into memory and stored as a UTF-8 string, the
                    // encoding the getter uses to read them back.
                    __passReqSerializer.Serialize(stream, value);
                    Setting.SetValue(PasswordRequirementKey, Encoding.UTF8.GetString(stream.ToArray()));
                }
            }
        }

        /// <summary>
        /// Zwraca nazwę typu poprzedzoną ostatnim członem przestrzeni nazw
        /// </summary>
        /// <param name="type">Typ</param>
        /// <returns>Nazwa</returns>
        public static string GetName(Type type)
        {
            // Only the last namespace segment is kept. Type D in namespace "A.B.C" gives "C.D", a
            // namespace without a dot such as "Sys" gives just "D", and a type with no namespace
            // returns its bare name.
            var nameSpace = type.Namespace;
            if(nameSpace == null)
                return type.Name;
            var lastDot = nameSpace.LastIndexOf('.');
            return (lastDot > 0 ? nameSpace.Substring(lastDot + 1) + "." : "") + type.Name;
        }

        /// <summary>
        /// Tworzy predykat z listy filtrów
        /// </summary>
        /// <param name="filters">Lista filtrów</param>
        /// <returns></returns>
        public static Expression CreatePredicate(IEnumerable<FilterBase> filters)
        {
            // Filters without an expression are dropped first. Of the rest, only enabled and valid
            // ones are combined, and if none remain the result is null.
            var predicate = CreateFilterExpression(filters.Where(f => f.FilterExpression != null), out var objectType);
            return CreateLambda(predicate, objectType);
        }

        /// <summary>
        /// Tworzy predykat z wyrażenia
        /// </summary>
        /// <param name="expression">wyrażenie boolowskie</param>
        /// <param name="objectType">Object type</param>
        /// <returns>Predykat</returns>
        private static Expression CreateLambda(Expression expression, Type objectType)
        {
            if(expression == null)
                return null;
            // Builds Func<objectType, bool> whose only parameter is PreFilterParser.Parameter, so
            // every filter expression has to refer to that same parameter object for the lambda to
            // compile.
            return Expression.Lambda(typeof(Func<,>).MakeGenericType(objectType, typeof(bool)), expression, PreFilterParser.Parameter);
        }

        /// <summary>
        /// Tworzy wyrażenia boolowskie z listy filtrów
        /// </summary>
        /// <param name="filters">Lista filtrów</param>
        /// <returns>Wyrażenia boolowskie</returns>
        private static Expression CreateFilterExpression(IEnumerable<FilterBase> filters, out Type objectType)
        {
            objectType = null;
            Expression filterExpression = null;
            foreach(var filter in filters.Where(filter => filter.IsEnabled && filter.IsValid))
                try {
                    // The object type comes from the first filter that contributes; the
                    // BaseObjectType of later filters is not compared with it.
                    if(objectType == null)
                        objectType = filter.BaseObjectType;
                    // Filters are joined with a left-nested AND: A, B, C give (A && B) && C,
                    // evaluated with short-circuit in filter order.
                    filterExpression = filterExpression == null ? filter.FilterExpression : Expression.AndAlso(filterExpression, filter.FilterExpression);
                }
                catch(Exception ex) {
                    // A failure in BaseObjectType or FilterExpression is rethrown as a plain
                    // Exception whose message names the filter's Text and the original message.
                    throw new Exception($"Błąd przy pobieraniu wartości filtru '{filter.Text}'. {ex.Message}");
                }
            return filterExpression;
        }

        public static Result ReportExists(string viewName)
        {
            // The name is cleaned before the lookup, so "Q1 sales" and "Q1_sales" count as the
            // same report. When the name is free, the cleaned name is returned in Data.
            var name = CleanViewName(viewName);
            return UserView.LoadAll(name).Any()
                ? new Result().AddError("Raport o podanej nazwie już istnieje")
                : new Result { Data = name };
        }

        public static string CleanViewName(string viewName)
        {
            // Spaces become underscores first, then every character that is not a letter, digit or
            // underscore is removed: "Q1 sales-ok!" becomes "Q1_salesok". Non-ASCII letters are
            // kept because char.IsLetter accepts them.
            return new string(viewName.Replace(' ', '_').Where(v => char.IsLetter(v) || Char.IsDigit(v) || v == '_').ToArray());
        }

        public static UnboundColumnType GetUnboundType(Type type)
        {
            // Nullable types map like their underlying type, so int? gives Integer. Enums also
            // give Integer because Type.GetTypeCode reports their underlying integer code. Char
            // and every other unmatched type fall back to String.
            type = UnwrapNullable(type);
            if(type == typeof(bool))
                return UnboundColumnType.Boolean;
            if(type == typeof(DateTime))
                return UnboundColumnType.DateTime;
            if(IsIntegerType(type))
                return UnboundColumnType.Integer;
            if(IsFloatType(type))
                return UnboundColumnType.Decimal;
            return UnboundColumnType.String;
        }

        public static Type UnwrapNullable(Type type)
        {
            if(type == null)
                return null;
            // Only Nullable<T> is unwrapped to T; other generic and plain types come back
            // unchanged, and null stays null.
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)) ? type.GetGenericArguments()[0] : type;
        }

        public static Type GetColumnDataType(UnboundColumnType unboundType)
        {
            // The reverse of GetUnboundType, but not a round trip: every integer kind comes back
            // as int and every floating kind as decimal, so long becomes int and double becomes
            // decimal. Unlisted enum values give object.
            switch(unboundType) {
                case UnboundColumnType.Boolean:
                    return typeof(bool);
                case UnboundColumnType.DateTime:
                    return typeof(DateTime);
                case UnboundColumnType.Integer:
                    return typeof(int);
                case UnboundColumnType.Decimal:
                    return typeof(decimal);
                case UnboundColumnType.String:
                    return typeof(string);
                default:
                    return typeof(object);
            }
        }

        public static bool IsNumericType(Type type)
        {
            // Enums are excluded here because IsIntegerType alone accepts them through their
            // underlying type code.
            return !type.IsEnum && (IsIntegerType(type) || IsFloatType(type));
        }

        public static bool IsIntegerType(Type type)
        {
            type = UnwrapNullable(type);
            var code = Type.GetTypeCode(type);
            // The range SByte through UInt64 covers the eight signed and unsigned integer types;
            // Boolean and Char lie below it and are not counted.
            if(code >= TypeCode.SByte && code <= TypeCode.UInt64)
                return true;
            return false;
        }

        public static bool IsFloatType(Type type)
        {
            type = UnwrapNullable(type);
            var code = Type.GetTypeCode(type);
            if(code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal)
                return true;
            return false;
        }

        /// <summary>
        /// Zwraca typ obiektu na podstawie nazwy typu.
        /// Głownie używane w funkcji Ui.GetDbObjects
        /// W przypadku braku podania przestrzeni nazw, używana jest domyślna w bieżącym assemblu
        /// </summary>
        /// <param name="typeName">Nazwa typu</param>
        /// <param name="assembly">Plik DLL (dodatek lub assembly z GlobalSettings.** assemblies)</param>
        /// <returns>Typ obiektu</returns>
        public static Type ResolveType(this string typeName, string assembly = null)
        {
            // With an assembly name, the lookup key becomes "assembly.typeName", e.g. assembly
            // "Core" and type "Order" give "Core.Order".
            return TypeResolver.ResolveType(String.IsNullOrEmpty(assembly) ? typeName : $"{assembly}.{typeName}");
        }

        /// <summary>
        /// Zwraca typ obiektu na podstawie nazwy typu.
        /// Głownie używane w funkcji Ui.GetDbObjects
        /// W przypadku braku podania przestrzeni nazw, używana jest domyślna w bieżącym assemblu
        /// Może być również podana nazwa właściwości w ogólnym obiekcie -> OrderPart.Order.(Core.Order)CustomProperty
        /// </summary>
        /// <param name="typeName">Nazwa typu</param>
        /// <param name="assembly">Plik DLL (dodatek lub assembly z GlobalSettings.** assemblies)</param>
        /// <returns>Typ obiektu</returns>
        public static Type ResolveTypeOrCast(string typeName, string assembly = null)
        {
            // For "(Core.Order)CustomProperty" only the cast part "Core.Order" is resolved; a name
            // without a cast is resolved as given.
            return ResolveType(GetCastTypeName(typeName, out _) ?? typeName, assembly);
        }

        public static DbObject GetDbObject(Type dbObjectType, int dbObjectId)
        {
            // A new object is created by the type's table adapter and loaded by id; if the load
            // fails, null is returned instead of an empty object.
            var dbObject = (IDbObject) Factory.GetTableAdapter(dbObjectType).CreateObject();
            return dbObject.Load(dbObjectId, false).Succeed ? (DbObject) dbObject : null;
        }

        /// <summary>
        /// Returns cast type and true name, attribute format: "(Type)name"
        /// </summary>
        /// <param name="castMemberName">"(Type)name"</param>
        /// <param name="memberName">returns name</param>
        /// <returns>returns Type or null</returns>
        public static string GetCastTypeName(string castMemberName, out string memberName)
        {
            // Only input that starts with '(' and matches the cast pattern is split; any other
            // input is returned whole as the member name, with null as the cast.
            if(castMemberName[0] != '(' || !__castPropertyRegex.Match(castMemberName).Success) {
                memberName = castMemberName;
                return null;
            }
            var match = __castPropertyRegex.Match(castMemberName);
            memberName = match.Groups["property"].Value;
            return match.Groups["cast"].Value;
        }

        /// <summary>
        /// Metody zwracające void, bez paramwetrów (dla przycisków) i o jednym parametrze danego typu (dla reguł walidacji)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="paramType"></param>
        /// <returns></returns>
        public static IEnumerable<MethodInfo> GetVoidMethods(Type type, Type paramType = null)
        {
            return GetMethods(type).Where(m => {
                var parms = m.GetParameters();
                // Without paramType, methods must take no parameters, have no special name and
                // return void or Result. With paramType, there must be at least one parameter and
                // every parameter must be of that type; the return type is not checked.
                return paramType == null
                    ? !parms.Any() && !m.IsSpecialName && (m.ReturnType == typeof(void) || m.ReturnType == typeof(Result))
                    : parms.Any() && parms.All(pr => pr.ParameterType == paramType);
            });
        }

        private static IEnumerable<MethodInfo> GetMethods(Type type)
        {
            // DeclaredOnly leaves out inherited methods, and non-public methods are excluded as
            // well.
            return type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        }

        public static Type GetPropertyType(string memberName, Type type)
        {
            // For "(Cast)Name" the property is found by Name on the given type, but the type
            // reported is the resolved cast type rather than the declared property type.
            var castType = GetCastTypeName(memberName, out var propertyName);
            Type castPropertyType = null;
            if(castType != null)
                castPropertyType = ResolveTypeOrCast(castType);
            // Lookup is by exact, case-sensitive name; if no property matches, the result is null
            // even when a cast was given.
            PropertyInfo propertyInfo = GetPublicProperties(type).FirstOrDefault(pr => pr.Name == propertyName);
            if(propertyInfo == null)
                return null;
            var type1 = castPropertyType ?? propertyInfo.PropertyType;
            // string is checked first because it implements IEnumerable and would otherwise be
            // treated as a collection of char.
            if(type1 == typeof(string))
                return type1;
            // For a collection the first generic argument is returned, e.g. List<Order> gives
            // Order. Arrays and non-generic collections have no generic arguments and give null.
            if(typeof(System.Collections.IEnumerable).IsAssignableFrom(type1))
                return type1.GetGenericArguments().FirstOrDefault();
            return type1;
        }

        public static IEnumerable<PropertyInfo> GetPublicProperties(Type type, Type attribute = null)
        {
            // The interface branch takes its members from TypeHelper and removes duplicates; the
            // attribute filter is not applied here.
            if(type.IsInterface)
                return TypeHelper.GetInterfaceMemebers(type).Distinct().OfType<PropertyInfo>();
            var propertyInfos = type.GetProperties();
            // Attributes are searched with inherit set to true, so an attribute declared on an
            // overridden base property also counts.
            return attribute == null
                ? propertyInfos
                : propertyInfos.Where(info => Attribute.GetCustomAttributes(info, attribute, true).Any());
        }

        public static Type GetGenericObjectType(this object objectOrCollection)
        {
            // A non-collection reports its runtime type. A string counts as a collection, so a
            // non-empty string gives char.
            if(!(objectOrCollection is IEnumerable))
                return objectOrCollection.GetType();
            var collection = (IEnumerable) objectOrCollection;
            var enumerator = collection.GetEnumerator();
            // An empty collection falls back to the first generic argument of its own type, or
            // null. Otherwise the runtime type of the first element is returned, which can be a
            // subclass of the declared element type.
            if(!enumerator.MoveNext())
                return collection.GetType().GetGenericArguments().FirstOrDefault();
            return enumerator.Current.GetType();
        }

        public static Type GetGenericObjectType(this Type type)
        {
            // A non-generic type is returned unchanged; for Dictionary<K,V> only K is returned.
            return type.GetGenericArguments().FirstOrDefault() ?? type;
        }

        public static string GetValueFromScript(this string script, string regexPattern)
        {
            // A null or empty script gives empty text, and so does a pattern that does not match,
            // because a failed Match has an empty Value.
            if(string.IsNullOrEmpty(script))
                return "";
            var re = new Regex(regexPattern, RegexOptions.Singleline);
            var m = re.Match(script);
            return m.Value;
        }

        public static IDbObjectCommand GetSelector(Type type, Expression predicate)
        {
            // The selector is built from the adapter of DbObject<type>, as in SelectDbObjects, and
            // is filtered only by the given expression.
            return ((ISelectorFactory) Factory.GetTableAdapter(typeof(DbObject<>).MakeGenericType(type))).CreateSelector().Where(predicate);
        }

        /// <summary>
        /// Pobierz zserializowaną wartość z DB
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Deserialize<T>(byte[] value)
        {
            // The bytes must hold XML written for the same T, as Serialize<T> produces.
            var ser = new XmlSerializer(typeof(T));
            using(var stream = new MemoryStream(value)) {
                var result = (T) ser.Deserialize(stream);
                stream.Close();
                return result;
            }
        }

        /// <summary>
        /// Serializuj wartość do DB
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value">Opis</param>
        /// <returns></returns>
        public static byte[] Serialize<T>(T value)
        {
            using(var stream = new MemoryStream())
            {
                // The serializer is built for the static type T, so Deserialize<T> needs that same
                // T to read the bytes back.
                XmlSerializer ser = new XmlSerializer(typeof(T));
                ser.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static IEnumerable<Enum> GetFlags(Enum input)
        {
            // Returns every defined value whose bits are all set in input: with A=1, B=2, C=4 and
            // input A|C it yields A and C. A member equal to 0 is always included, because HasFlag
            // of 0 is true.
            return Enum.GetValues(input.GetType()).Cast<Enum>().Where(input.HasFlag);
        }

        public static bool IsFileLocked(this FileInfo file)
        {
            FileStream stream = null;

            // Any IOException counts as locked, including FileNotFoundException for a missing
            // file; other exceptions, such as UnauthorizedAccessException, are not caught.
            try {
                // Opening for read-write with FileShare.None succeeds only when no other handle is
                // open, and the stream is closed again at once in the finally block.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch(IOException) {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally {
                if(stream != null)
                    stream.Close();
            }
            //file is not locked
            return false;
        }

        /// <summary>
        /// Generate uniquue permition id from name using SHA1.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int GetUniquePermitionId(string text)
        {
            using(var sha = new SHA1Managed()) {
                // Hashes the ASCII bytes of the text with SHA-1 and reads the first four digest
                // bytes as an Int32 in the machine's byte order. The same text always gives the
                // same id, which may be negative, and null is hashed like an empty string.
                return BitConverter.ToInt32(sha.ComputeHash(Encoding.ASCII.GetBytes(text ?? "")), 0);
            }
        }

        public static int GetUniqueId(string name)
        {
            // Uses the same id scheme as GetUniquePermitionId, so equal text gives equal ids in
            // both.
            return GetUniquePermitionId(name);
        }

        public static string GetMd5Hash(string input)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = md5.ComputeHash(inputBytes);
            // The 16-byte MD5 digest becomes a 32-character lowercase hex string, two digits per
            // byte.
            string result = string.Concat(hash.Select(b => b.ToString("x2"))).ToLower();
            return result;
        }

        /// <summary>
        /// Załaduj pliki dodatków
        /// </summary>
        /// <param name="assemblyName">Nazwa pliku</param>
        /// <param name="controlName">Nazwa kontrolki</param>
        /// <param name="result">Result</param>
        /// <returns>Typ kontrolki</returns>
        public static Type LoadCustomControlType(string assemblyName, string controlName, Result result)
        {
            // Without a Result from the caller, the error message goes to a local object, so the
            // caller only sees the null return.
            if(result == null)
                result = new Result();
            // A file named after the assembly in the custom controls folder takes precedence over
            // plugin assemblies already loaded.
            string path = Path.Combine(GlobalSettings.CustomControlsPath, $"{assemblyName}.dll");
            Assembly assembly;
            if (!File.Exists(path))
            {
                // A plugin assembly matches by its full display name or by its simple name.
                assembly = PluginModule.Assemblies.FirstOrDefault(a => a.GetName().FullName == assemblyName || a.GetName().Name == assemblyName);
                if (assembly == null)
                {
                    result.AddError($"Nie można odnaleźć pliku '{path}' lub dodatku {assemblyName}.");
                    return null;
                }
            }
            else
            {
                assembly = Assembly.LoadFrom(path);
            }               
            // Returns the first exported type whose simple or full name matches; a missing control
            // gives null without adding an error.
            return assembly.GetExportedTypes().FirstOrDefault(t => t.Name == controlName || t.FullName == controlName);
        }

        /// <summary>
        /// Pobierz selektor na podstawie listy filtrów
        /// </summary>
        /// <param name="dboTypeName">Nazwa typu obiektu</param>
        /// <param name="uiFilters">Lista obiektów filtrów</param>
        /// <param name="assembly">Nazwa assembly z pool'u</param>
        /// <returns></returns>
        public static IDbObjectCommand SelectDbObjects(string dboTypeName, ICollection<UiFilter> uiFilters, string assembly)
        {
            // Without filters, every object of the type is selected.
            if(uiFilters == null)
                return SelectDbObjects(dboTypeName, (Expression)null, assembly);
            // Only enabled database-type filters form the expression predicate. Every enabled
            // filter that PreFilterParser turns into a QueryFilter adds its script filter, and the
            // main overload applies both.
            var dbFilter = CreateDbPredicate(uiFilters);
            var filters = uiFilters.Where(f => f.IsEnabled).Select(PreFilterParser.CreateFilter).OfType<QueryFilter>().Select(ql => ql.Filter);
            return SelectDbObjects(dboTypeName, dbFilter, assembly, null, filters);
        }

        /// <summary>
        /// Pobiera selektor na podstawie predykatu i warunków dodatkowych
        /// </summary>
        /// <param name="dboTypeName">Nazwa typu obiektu</param>
        /// <param name="whereString">Predykat</param>
        /// <param name="assembly"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public static IDbObjectCommand SelectDbObjects(string dboTypeName, string whereString, string assembly = null, string orderBy = null)
        {
            Type dboType = ResolveTypeOrCast(dboTypeName, assembly);
            // An empty where string means no predicate, so all objects are selected; otherwise the
            // string is parsed into a lambda against the resolved type.
            LambdaExpression predicate = string.IsNullOrEmpty(whereString) ? null :((IParser) WhereParser.Create(dboType)).Parse(whereString);
            return SelectDbObjects(dboTypeName, predicate, assembly, orderBy);
        }

        /// <summary>
        /// Pobiera selektor na podstawie predykatu i warunków dodatkowych
        /// </summary>
        /// <param name="dboTypeName">Nazwa typu DboObject</param>
        /// <param name="predicate">Predykat</param>
        /// <param name="assembly">Nazwa assembly z PluginModule</param>
        /// <param name="orderBy">Sortowanie</param>
        /// <param name="filters">Dodatkowe filtry</param>
        /// <returns>Selektor</returns>
        public static IDbObjectCommand SelectDbObjects(string dboTypeName, Expression predicate = null, string assembly = null, string orderBy = null, IEnumerable<FilterValues> filters = null)
        {
            // An unknown type name gives null rather than an exception.
            var dboType = ResolveTypeOrCast(dboTypeName, assembly);
            if(dboType == null)
                return null;
            var dnObject = ((ISelectorFactory) Factory.GetTableAdapter(typeof(DbObject<>).MakeGenericType(dboType))).CreateSelector();
            // The selector always starts with either All() or Where(predicate), so each script
            // below has a condition to be joined to.
            if(predicate == null)
                dnObject.All();
            else
                dnObject.Where(predicate);
            if(filters != null)
                foreach(var filter in filters.Where(qf => !string.IsNullOrWhiteSpace(qf.Script))) {
                    dnObject.And();
                    dnObject.Where(filter.Script);
                    if(filter.Value.Type == typeof(DatePeriod)) {
                        var rangeValue = filter.Value.Value as DatePeriod;
                        if (rangeValue == null)
                            rangeValue = new DatePeriod(DateTime.Now.AddMonths(-1), DateTime.Now);
                        // Parameter holds two names separated by a comma: "@from,@to" receives
                        // DateFrom and DateTo. Without a period value, the range runs from one
                        // month ago until now.
                        var dates = filter.Parameter.Split(',');
                        dnObject.Parameters.Add(dates[0], new TypedValue(typeof(DateTime), rangeValue.DateFrom));
                        dnObject.Parameters.Add(dates[1], new TypedValue(typeof(DateTime), rangeValue.DateTo));
                    }
                    else if(filter.Value.Type == typeof(MultiValueItem)) {
                        if(filter.Value.Value != null) {
                            // Names and values are paired by position: Parameter "@a,@b" with
                            // value "3,7" gives @a = "3" and @b = "7", all passed as strings.
                            string[] names = filter.Parameter.Split(',');
                            string[] keys = filter.Value.Value.ToString().Split(',');
                            for(int i = 0; i < names.Length; i++)
                                dnObject.Parameters.Add(names[i], new TypedValue(typeof(string), i < keys.Length ? keys[i] : null));
                        }
                        else
                            dnObject.Parameters.Add(filter.Parameter, new TypedValue(typeof(string), null));
                    }
                    else
                        dnObject.Parameters.Add(filter.Parameter, filter.Value);
                }
            // Sorting is applied last, after all conditions.
            if(!string.IsNullOrEmpty(orderBy))
                dnObject.OrderBy(orderBy);
            return dnObject;
        }

        private static Expression CreateDbPredicate(IEnumerable<UiFilter> uiFilters)
        {
            if(uiFilters == null)
                return null;
            // Only enabled filters of type Database become expression predicates; a null list or
            // no such filters gives null, so the caller selects all.
            var filters = uiFilters.Where(f => f.IsEnabled && f.Type == UiFilterType.Database).ToArray();
            return !filters.Any() ? null : CreatePredicate(filters.Select(PreFilterParser.CreateFilter));
        }

        public static IEnumerable<KeyValuePair<Type, string>> ResolveNames(IEnumerable<Type> itemTypes)
        {
            // Each type maps to the first line of its XML summary, trimmed, or to null when it has
            // none. Passing the same type twice makes ToDictionary throw.
            return itemTypes.ToDictionary(t => t, t => XmlSummary.Instance.Get(t).Lines("\r\n").FirstOrDefault()?.Trim());
        }

        public static bool IsSubjectIface(Type type)
        {
            // True only for interface types assignable to ISubject; null and class types give
            // false.
            return type != null && type.IsInterface && typeof(ISubject).IsAssignableFrom(type);
        }

        public static bool IsFeatureBinding(string binding)
        {
            return __featureRegex.IsMatch(binding);
        }

        public static bool IsNativeFeatureBinding(string binding)
        {
            return __nativeFeatureRegex.IsMatch(binding);
        }

        public static bool IsIndexed(string binding)
        {
            // Any text with a '[' followed later by ']' counts as indexed, including feature
            // bindings.
            return __indexedPropertyRegex.IsMatch(binding);
        }

        public static string GetIndexedProperty(string binding)
        {
            var match = __indexedPropertyRegex.Match(binding);
            if(!match.Success)
                return null;
            // Gives "Items" for "Items[2].Name", and null when the binding is not indexed.
            return match.Groups["property"].Value;
        }

        public static string GetIndexMemeber(string binding)
        {
            var match = __indexedPropertyRegex.Match(binding);
            if(!match.Success)
                return null;
            // Gives "Name" for "Items[2].Name", and empty text when nothing follows the ']'.
            return match.Groups["indexMember"].Value;
        }

        public static string GetFeatureBindingIndex(string binding)
        {
            // Uses the text "Features" as the prefix, so it also finds the index inside a
            // "NativeFeatures[...]" binding.
            return GetBindingIndex(binding, nameof(Features));
        }

        public static string GetBindingIndex(string binding, string prefix)
        {
            // The prefix goes into the pattern unescaped, so it must not contain regex special
            // characters.
            var regex = new Regex(prefix + @"\[(?<index>.*?)\]", RegexOptions.Singleline);
            // The last occurrence wins: "Features[a].X.Features[b].Value" gives "b"; no occurrence
            // gives null.
            var matches = (from Match match in regex.Matches(binding) select match).LastOrDefault();
            var index = matches?.Groups["index"].Value;
            return index;
        }
    }
}
