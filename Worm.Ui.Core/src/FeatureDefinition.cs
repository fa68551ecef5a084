/*
 * Edits a custom attribute definition by wrapping a FeatureDef and forwarding every property,
 * along with Save, Delete, Load and Reload, to it; the wrapper itself only adds validation and
 * change notifications. The kind flags, the value type and the script are linked. Setting
 * ValueType or a kind flag can reset the kind, rewrite the script signatures, and raise
 * PropertyChanged for the dependent Can... properties that a form binds to. OnBeforeSave validates
 * and normalizes the wrapped definition before FDef.Save writes it.
 */
using System;
using System.Linq;
using Worm.Features;
using Worm.Resource;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Worm.Scripting;

namespace Worm.Ui.Core
{
	[InvisibleInBusinessObjectList]
	public sealed class FeatureDefinition:DbObject<FeatureDefinition>, IFeaturable
	{
		[DbField]
		bool _fakeField;

		FeatureDef _fdef;

		public FeatureDefinition() { }

		/// <summary>
		/// Takes the Id of the wrapped definition so the wrapper and the stored FeatureDef identify
		/// the same record.
		/// </summary>
		public FeatureDefinition(FeatureDef fdef) {
			FDef = fdef;
			Id = FDef.Id;
		}

		public FeatureDef FDef {
			get {
				// Created on first read with a string value and the Analytic kind, so every
				// forwarding property has a target.
				return _fdef ?? (_fdef = new FeatureDef {
					ValueType = typeof(string), 
					Kind = FeatureDefKind.Analytic,
				});
			}
			set {
				_fdef = value;
			}
		}

		public string Shortcut {
			get {
				return FDef.Shortcut;
			}
			set {
				FDef.Shortcut = value;
			}
		}

		public string Name {
			get {
				return FDef.Name;
			}
			set {
				FDef.Name = value;
			}
		}

		public TypeInfo ObjectType {
			get {
				return new TypeInfo(FDef.ObjectType);
			}
			set {
				FDef.ObjectType = value?.ObjectType;
			}
		}

		public string Script {
			get {
				return FDef.Script;
			}
			set {
				FDef.Script = value;
			}
		}


		/// <summary>
		/// Template for a new script: GetValue reads the stored value under this definition's
		/// Shortcut and SetValue passes the value through, both typed as string to match the
		/// default value type.
		/// </summary>
		string DefaultScript {
			get {
				return @"using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Worm;
using Worm.Features;

namespace FeatureScript {
	public static class Script {
		public static string GetValue(IFeaturable obj) {
			return (string)obj.Features[""" + Shortcut + @"""].RestoreValue();
		}
		
		public static string SetValue(IFeaturable context, string value) {
			return value;			
		}
	}
}";
			}
		}

		public string ObjectName {
			get {
				return ObjectType.Name;
			}
		}

		public TypeInfo RefObjectType {
			get {
				return new TypeInfo(FDef.ValueType);
			}
			set {
				FDef.ValueType = value?.ObjectType;
			}
		}

		public Type ValueType {
			get {
				// Every DbObject subclass reads back as DbObject, so the data-type table sees one
				// reference entry while RefObjectType keeps the concrete type.
				return typeof(DbObject).IsAssignableFrom(FDef.ValueType) ? typeof(DbObject) : FDef.ValueType;
			}
			set {
				FDef.ValueType = value;
				// Dictionary and Grouped need a string value (see CanHaveDictionary and
				// CanGrouped), so any other type drops the kind back to Analytic; _fdef is
				// non-null here because FDef was read just above.
				if(FDef.ValueType != typeof(string) && !IsScript && !IsAnalytic) {
					_fdef.Kind = FeatureDefKind.Analytic;
					OnKindChanged();
				}

				if(IsScript) {
					if(string.IsNullOrEmpty(Script)) {
						Script = DefaultScript;
					} else {
						
						//workaround na zmianę typu w istniejących skryptach
						var getValueScript = UiHelper.GetValueFromScript(Script, @"public\s*static\s*\w*\s*GetValue");
						var setValueScript =
							UiHelper.GetValueFromScript(
								Script,
								@"public\s*static?\s*(?<type>\w+)\s*SetValue\(IFeaturable context,\s*(?<type2>\w+)\s*value\)");

						// Existing script bodies are kept; only the GetValue and SetValue headers
						// found in the script are replaced using ValueType.Name, so switching to
						// int gives "public static Int32 GetValue", and a header that is not found
						// stays unchanged.
						if(!string.IsNullOrEmpty(getValueScript)) {
							Script = Script.Replace(getValueScript, "public static " + ValueType.Name + " GetValue");
						}
						if(!string.IsNullOrEmpty(setValueScript)) {
							Script = Script.Replace(setValueScript, $"public static {ValueType.Name} SetValue(IFeaturable context, {ValueType.Name} value)");
						}
					}
					OnPropertyChanged("Script");
				}

				// All three Can... flags depend on ValueType, so each is re-announced on every
				// type change.
				OnPropertyChanged("CanHaveObject");
				OnPropertyChanged("CanHaveDictionary");
				OnPropertyChanged("CanGrouped");
			}
		}

		public bool IsScript {
			get {
				return FDef.IsScript;
			}
			set {
				FDef.IsScript = value;
				// The template is seeded only when no script exists, so an earlier script survives
				// toggling.
				if(value && string.IsNullOrEmpty(Script)) {
					Script = DefaultScript;
				}
				OnKindChanged();
			}
		}

		public bool HasGetMethod {
			get {
				return FDef.HasGetMethod;
			}
			set {
				FDef.HasGetMethod = value;
			}
		}

		public bool HasSetMethod {
			get {
				return FDef.HasSetMethod;
			}
			set {
				FDef.HasSetMethod = value;
			}
		}

		public bool IsDictionary {
			get {
				// Dictionary is tested as a flag, while IsGrouped compares the whole kind;
				// clearing either flag sets the kind to Analytic.
				return FDef.Kind.HasKind(FeatureDefKind.Dictionary);
			}
			set {
				FDef.Kind = value ? FeatureDefKind.Dictionary : FeatureDefKind.Analytic;
				OnKindChanged();
			}
		}

		public bool IsMultiChoose {
			get {
				return FDef.IsMultiChoose;
			}
			set {
				FDef.IsMultiChoose = value;
			}
		}

		public bool IsGrouped {
			get {
				return FDef.Kind == FeatureDefKind.Grouped;
			}
			set {
				FDef.Kind = value ? FeatureDefKind.Grouped : FeatureDefKind.Analytic;
				OnKindChanged();
			}
		}

		bool IsAnalytic {
			get {
				return FDef.Kind.HasKind(FeatureDefKind.Analytic);
			}
		}

		public bool CanHaveDictionary {
			get {
				return ValueType == typeof(string);
			}
		}

		public bool CanHaveObject {
			get {
				return (IsAnalytic || IsScript) && typeof(DbObject).IsAssignableFrom(ValueType);
			}
		}

		public bool CanGrouped {
			get {
				return ValueType == typeof(string);
			}
		}

		public bool IsRevisable {
			get {
				return FDef.IsRevisable;
			}
			set {
				FDef.IsRevisable = value;
			}
		}

		public string ValueTypeName {
			get {
				// Because ValueType is collapsed, any reference resolves to the "Referencja"
				// entry; a type missing from the table gives null.
				if(ValueType == null)
					return null;
				string a;
				GetFeatureDataTypes().TryGetValue(ValueType, out a);
				return a;
			}
		}

		public static DbSet<FeatureDefinition> Definitions {
			get {
				// Loads all stored FeatureDef records and wraps each one, building a new set on
				// every read.
				return new DbSet<FeatureDefinition>(DbObject<FeatureDef>.All().Load().Select(fd=>new FeatureDefinition(fd)));
			}
		}

		public Features.Dictionary Dictionary {
			get {
				return FDef.Dictionary;
			}
			set {
				FDef.Dictionary = value;
				// DictionaryItems is derived from Dictionary, so bound lists are told to refresh;
				// with no dictionary it yields an empty set.
				OnPropertyChanged("DictionaryItems");
			}
		}

		public DbSet<DictionaryItem> DictionaryItems {
			get {
				return Dictionary != null ? Dictionary.Items : new DbSet<DictionaryItem>();
			}
		}

		public FeatureSet Features {
			get {
				return FDef.Features;
			}
		}

		static ObjectSet<TypeInfo> _getDbObjectsTypesDict;

		public static ObjectSet<TypeInfo> GetDbObjectsTypesDict {
			get {
				// Built once on first access, sorted by type name, and then cached for the whole
				// process.
				return _getDbObjectsTypesDict ?? (_getDbObjectsTypesDict = new ObjectSet<TypeInfo>(UiHelper.AllDbObjectsTypes.Select(t=>new TypeInfo(t)).OrderBy(ti=>ti.Name)));
			}
		}

		static ObjectSet<TypeInfo> _getFeatureableTypesDict;

		public static ObjectSet<TypeInfo> GetFeatureableTypesDict {
			get {
				return _getFeatureableTypesDict ?? (_getFeatureableTypesDict = new ObjectSet<TypeInfo>(UiHelper.AllDbObjectsTypes.Where(type=>typeof(IFeaturable).IsAssignableFrom(type)).Select(t=>new TypeInfo(t)).OrderBy(ti=>ti.Name)));
			}
		}

		public static Dictionary<Type, string> GetFeatureDataTypes() {
			return UiHelper.BaseDataTypes.Concat(new KeyValuePair<Type, string>[] {
				new KeyValuePair<Type, string>(typeof(DbObject), "Referencja"),
			}).ToDictionary(d => d.Key, d => d.Value);
		}

		void OnKindChanged() {
			OnPropertyChanged("IsDictionary");
			OnPropertyChanged("IsGrouped");
			OnPropertyChanged("IsScript");
		}

		public static Dictionary<Dictionary, string> GetDictionaries() {
			var parameter = Expression.Parameter(typeof(Dictionary), "d");

			// Builds d => d.ValueType == typeof(string) by hand from the ValueType getter, so only
			// string-valued dictionaries are offered, each mapped to its Shortcut.
			return DbObject<Dictionary>.Where(Expression.Lambda<Func<Dictionary,bool>>(Expression.Equal(Expression.Property(parameter, typeof(Dictionary).GetMethod("get_ValueType")), Expression.Constant(typeof(string), typeof(Type))),parameter)).Load()
				.ToDictionary(d => d, d => d.Shortcut);
		}

		protected override void OnBeforeSave(Result result) {
			if(Shortcut == null)
				result.AddError("Shortcut", "Pole 'Nazwa' jest wymagane");
			if(FDef.ObjectType == null)
				result.AddError("ObjectType", "Pole 'Objekt' jest wymagane");
			if(ValueType == null)
				result.AddError("ValueType", "Pole 'Typ zwracany' jest wymagane");

			// The duplicate lookup by object type name and shortcut runs only for new definitions.
			if(IsNew && FDef.ObjectType != null && FeatureDef.Get(ObjectType.Name, Shortcut) != null) {
				result.AddError("Shortcut", Strings.FeatureDefinitionWithThisShortcutAlreadyExists);
			}

			if(FDef.ValueType == typeof(DbObject)) {
				result.AddError("RefObjectType", "Pole 'Referencja' jest wymagane");
			}
		   

			// Normalization runs even after errors were added: settings belonging to another kind
			// are cleared so the record carries only what its kind uses.
			if(!IsDictionary)
				FDef.Dictionary = null;
			if(!IsScript)
				Script = null;
			if(IsScript && !string.IsNullOrEmpty(Script)) {
				ValidateScript(result);
			}
			if(IsScript && !HasSetMethod && !HasGetMethod)
				result.AddError("Wymagany przynajmniej jeden rodzaj skryptu");

			base.OnBeforeSave(result);
		}

		void ValidateScript(Result result) {
			// Renames the class to Script before compiling. A "Script@" marker is replaced if
			// present; otherwise the name from GetClassName is replaced, so "public static class
			// Foo {" becomes "public static class Script {". Replace changes every occurrence of
			// that text.
			var className = Script.Contains("Script@") ? "Script@" : GetClassName(Script);
			if(!string.IsNullOrEmpty(className))
				Script = Script.Replace(className, "Script");
			result.Append(ValidateScript(Script));
		}

		public static Result ValidateScript(string script) {
			var result = new Result();
			// Errors are joined one per line as "Linia:n Błąd:text" into a single error entry.
			var cr = ScriptExecuter.Compile(script, true);
			if(cr.Errors.HasErrors) {
				result.AddError("Bł\u0119d kompilacji skryptu:\r\n" +
					string.Join("\r\n", ScriptExecuter.GetErrors(cr).Select(ce => string.Format("Linia:{0} B\u0142\u0105d:{1}", ce.Line, ce.ErrorText))));
				
			}
			return result;
		}

		public static string GetClassName(string script) {
			if(string.IsNullOrEmpty(script))
				return "";
			// Matches the first "public [static] class Name {" declaration; when nothing matches,
			// the failed group's Value is an empty string.
			var regex = new Regex(@"(public(\s*)(static)?(\s*)class(\s*)(?<class>\w*)(\s*){)", RegexOptions.Singleline);
			return regex.Match(script).Groups["class"].Value;
		}

		public object GetScriptValue(IFeaturable context) {
			return FDef.GetScriptValue(context);
		}

		public void SetScriptValue(IFeaturable context, object value) {
			FDef.SetScriptValue(context, value);
		}

		public override Result Save() {
			var result = new Result();
			// Validation runs on this wrapper, but the record written is FDef; OnAfterSave runs
			// only if both steps succeeded.
			OnBeforeSave(result);
			if(result.Succeed)
				result.Append(FDef.Save());
			if(result.Succeed)
				OnAfterSave(result);

			return result;
		}

		public override Result Delete() {
			var result = new Result();
			OnBeforeDelete(result);
			if(result.Succeed) {
				result.Append(FDef.Delete());
			}
			return result;
		}

		public override Result Reload(bool bypassCache) {
			return FDef.Reload(bypassCache);
		}

		public override Result Load(int id, bool bypassCache) {
			return FDef.Load(id, bypassCache);
		}
		#region Utils

		/// <summary>
		/// Puts the integer's four bytes, in BitConverter's machine order, at the start of sixteen
		/// zero bytes; on a little-endian machine 1 becomes 00000001-0000-0000-0000-000000000000.
		/// </summary>
		public static Guid ToGuid(int value) {
			byte[] bytes = new byte[16];
			BitConverter.GetBytes(value).CopyTo(bytes, 0);
			return new Guid(bytes);
		}
		#endregion

	}
}
