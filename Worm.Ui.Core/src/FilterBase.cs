/*
 * Common base for list filters. The constructor copies settings from a UiFilter and splits the
 * stored argument string into Arguments. Subclasses turn these into a LINQ expression, cached in
 * FilterExpression, and into a SQL fragment.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.Reflection;
using Worm.Core;
using Worm.Ui.Core.Reports;
using Worm.Provider;

namespace Worm.Ui.Core
{
	public abstract class FilterBase
	{
		/// <summary>
		/// Each match is either text between a quote and a closing quote followed by a comma or the
		/// end, or an unquoted run between commas: "'a,b',c" gives "a,b" and "c".
		/// </summary>
		static readonly Regex parseRegex = new Regex(@"((?<=')([^']|'')*(?='(,|$)+)|(?<=,|^)[^,']*(?=,|$))", RegexOptions.Compiled);

		protected FilterBase(string arguments, UiFilter uiFilter) {
			var type = uiFilter.IsReport ? typeof(System.Data.DataTable) : uiFilter.Container.ObjectType;

			Arguments = ParseArguments(arguments);
			Text = uiFilter.Text;
			HideOperatorInLabel = uiFilter.HideOperatorInLabel;
			Binding = uiFilter.Binding;

			IsEnabled = uiFilter.IsEnabled;
			IsHidden = uiFilter.IsHidden;
			UiFilter = uiFilter;
			BaseObjectType = type;
			Type = uiFilter.Type;
			Name = uiFilter.Name;
		}


		public string[] Arguments { get; set; }

		public bool IsHidden { get; set; }

		[UsedImplicitly]
		public string Name { get; set; }
		[UsedImplicitly]
		public string Binding { get; set; }
		public UiFilterType Type { get; set; }

		public readonly string Text;
		public readonly UiFilter UiFilter;
		public bool IsValid;
		public bool IsEnabled = true;
		public bool HideOperatorInLabel { get; }


		public Type BaseObjectType;

		Expression _filterExpression;
		public Expression FilterExpression {
			get {
				// Built on first read and then kept, so later changes to Arguments do not rebuild
				// it.
				return _filterExpression ?? (_filterExpression = CreateFilterExpression());
			}
		}
		public abstract string SqlOperator { get; }
		public abstract string OperatorName { get; }
		public abstract string Expression { get; }

		public virtual bool AllowItemsSource {
			get {
				return FieldType != typeof(bool);
			}
		}

		public virtual bool IsBarFilter {
			get {
				return true;
			}
		}

		protected abstract Expression CreateFilterExpression();

		public virtual MemberExpression Field {
			get {
				try {
					var parameter = PreFilterParser.Parameter;
					// Only Field-type filters whose Binding names a member of the parameter type
					// get an access expression; any exception, such as from a null Binding, also
					// yields null.
					return Type == UiFilterType.Field && parameter.Type.GetMember(Binding).FirstOrDefault() != null
							? System.Linq.Expressions.Expression.PropertyOrField(parameter, Binding) : null; ;
				} catch {
					return null; ;
				}
			}
		}

		public virtual Type FieldType {
			get {
				if(UiFilter.IsReport ||
					Type == UiFilterType.Script) {
					// Report and script filters have no bound member, so the stored type name is
					// resolved instead, defaulting to string.
					return UiFilter.FieldType == null ? typeof(string) : TypeResolver.ResolveType(UiFilter.FieldType);
				}
				return Field != null ? Field.Type : null;
			}
			set {
				UiFilter.FieldType = TypeResolver.ResolveName(value);
			}
		}

		public virtual string DisplayText {
			get {
				return Arguments == null ? "" : string.Join(", ", Arguments);
			}
		}

		public static string[] ParseArguments(string joinedArguments) {
			if(joinedArguments == null)
				joinedArguments = "";
			return parseRegex.Matches(joinedArguments).Cast<Match>().Select(m => m.Value.Replace("''", "'")).Where(arg => !string.IsNullOrEmpty(arg)).ToArray();
		}

		public static string Join(params string[] arguments) {
			if(arguments == null || !arguments.Any())
				return "";
			// The reverse of ParseArguments: Join("a,b","c") gives "'a,b','c'", which parses back
			// to the same two values; an apostrophe in a value is doubled.
			return string.Join(",", arguments.Select(arg => "'" + arg?.Replace("'", "''") + "'"));
		}

		public abstract string GetSqlExpression(DbProvider provider);
	}
}
