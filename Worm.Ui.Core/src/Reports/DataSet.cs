/*
 * Represents a stored report data set: a SQL query kept as UTF-8 bytes, the data source it runs
 * against, and a serialized list of UI filters. Before the query runs, ReplacedQuery rebuilds
 * DbParameters and swaps each named filter placeholder for a provider-parameterized condition,
 * then substitutes @@User tokens. CreateCommand depends on that order, because it reads
 * ReplacedQuery before it copies DbParameters onto the command. Filter values are saved and
 * restored per report and per user through DataSetParameter. Renaming a data set also rewrites the
 * report views that reference it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Windows.Forms;
using Worm.Authentication;
using Worm.Core;
using Worm.Provider;
using Worm.Ui.Core.Transposers;

namespace Worm.Ui.Core.Reports
{
	[DbTable("Lorvirix.DataSet", TableFlags.Preload), DbCache(CacheMode.ByCount, 100000, 1800), InvisibleInBusinessObjectList]
	public class DataSet : GuidObject<DataSet>
	{
		/// <summary>
		/// Splits an argument such as "5{Five}" into value "5" and display "Five"; an argument
		/// without a braced part does not match.
		/// </summary>
		public static readonly Regex PramValueRegEx = new Regex(@"(?<value>.*)({(?<display>.*)})");
		[DbField("DataSourceName", FieldFlags.Index | FieldFlags.Cardinal)] private string _dataSourceName;
		[DbField("Query", int.MaxValue)] private byte[] _query;
		[DbField("Filters", int.MaxValue)] private byte[] _filters;
		/// <summary>
		/// Static flag shared by every instance; when set, OnBeforeSave skips the
		/// letters-digits-underscore name check.
		/// </summary>
		public static bool DontCheckName;
		/// <summary>
		/// Lazily deserialized from _filters; Clear resets it so the next read deserializes the
		/// stored bytes again.
		/// </summary>
		private List<UiFilter> _reportFilters;
		private DataSource _dataSource;
		private DbParameters _dbParameters;
		private string _reportNames;
		[DbField(100, FieldFlags.Nullable | FieldFlags.Index | FieldFlags.Cardinal)]
		public string Name { get; set; }

		[DbField(4000, FieldFlags.Putable)]
		public string Description { get; set; }

		public List<UiFilter> ReportFilters
		{
			get
			{
				if (_reportFilters != null)
					return _reportFilters;
				// Null or empty stored bytes are first replaced by a serialized empty list, so
				// deserialization always starts from valid data and an empty data set yields an
				// empty list.
				if (_filters == null || _filters.Length == 0)
					_filters = UiHelper.Serialize(new List<UiFilter>());
				_reportFilters = UiHelper.Deserialize<List<UiFilter>>(_filters);
				// Each filter is tagged with this data set's current name at load time.
				_reportFilters.ForEach(rf => rf.DataSetName = Name);
				return _reportFilters;
			}
		}

		public string Query
		{
			get => Encoding.UTF8.GetString(_query);
			set => _query = Encoding.UTF8.GetBytes(value);
		}

		public string ReplacedQuery
		{
			get
			{
				// Parameters are cleared first so names restart at p0 on every read; each read of
				// this property rebuilds DbParameters as a side effect.
				DbParameters.Clear();
				var query = Query;
				query = CreateDbParameters(query);
				query = ParseGlobals(query);
				return query;
			}
		}

		public DataSource DataSource
		{
			get
			{
				if (_dataSource == null)
				{
					// Resolves by stored name; if the name is empty or no data source has it,
					// falls back to a new DataSource built on the default provider and connection
					// parameters.
					if (!string.IsNullOrEmpty(_dataSourceName))
					{
						_dataSource = DataSource.Get(_dataSourceName);
					}
					if (_dataSource == null)
					{
						_dataSource = new DataSource {DbProvider = Factory.Provider.CreateProvider(Factory.Provider.ConnectParams)};
					}
				}
				return _dataSource;
			}
			set
			{
				// The setter keeps only the name and drops the cached object, so the next get
				// resolves it again by name.
				_dataSourceName = value?.Name;
				_dataSource = null;
			}
		}

		private static int? LoggedUserId => Session.LoggedUser?.Id;

		public DbParameters DbParameters => _dbParameters ?? (_dbParameters = new DbParameters());

		public DataTable SchemaTable
		{
			get
			{
				using (var connection = DataSource.DbProvider.GetConnection())
				{
					var cmd = CreateCommand(connection);
					var result = new Result();

					return ReportHelper.GetSchemaTable(cmd, result, Name);
				}
			}
		}

		public IEnumerable<UiFilter> ParameterFilters
		{
			// A filter whose pre-filter is null is excluded, because null == false evaluates to
			// false.
			get { return ReportFilters.Where(f => f.CreatePreFilter()?.IsBarFilter == false); }
		}

		/// <summary>
		/// Cached comma-separated list of distinct container texts of reports that use this data
		/// set's name; Clear resets it.
		/// </summary>
		public string ReportNames => _reportNames ?? (_reportNames = string.Join(", ", GetUserViews(Name).Select(r => r.Container.Text).Distinct()));

		private static IEnumerable<UserView> GetUserViews(string name)
		{
			// Loads every user view and keeps report containers holding a queryable report whose
			// data-set names include the given name.
			return UserView.LoadAll().Where(uv => uv.Container.IsReport && uv.Container.Items.OfType<IQuerableReport>().Any(iqr => iqr.DataSetsNames.Contains(name)));
		}

		DbCommand CreateCommand(WormConnection connection)
		{
			var dbProvider = DataSource.DbProvider;
			// ReplacedQuery must be evaluated before the loop below, because reading it fills
			// DbParameters.
			DbCommand command = dbProvider.CreateCommand(connection, ReplacedQuery);
			foreach (var parameter in DbParameters)
				command.Parameters.Add(dbProvider.CreateParameter(parameter));
			command.CommandTimeout = DataSource.TimeOut;

			return command;
		}

		public static string ParseGlobals(string query)
		{
			var user = Session.LoggedUser;
			// With no logged user, @@User tokens are left in the query unchanged.
			if (user == null)
				return query;

			var matchCollection = Regex.Matches(query, @"@@User.(?<param>\w*)");
			if (matchCollection.Count == 0)
				return query;

			var sb = new StringBuilder(query);
			foreach (var match in matchCollection.Cast<Match>())
			{
				// Unrecognized token names are left as they are. StringBuilder.Replace replaces
				// every occurrence, so a repeated token is fully substituted at its first match.
				switch (match.Groups["param"].Value)
				{
					case "LoginName":
						// Single quotes are doubled and the login is quoted, e.g. O'Neil becomes
						// 'O''Neil'.
						sb.Replace(match.Value, "'" + user.LoginName?.Replace("'", "''") + "'");
						break;

					case "Roles":
						sb.Replace(match.Value, FormatValues(user.Roles.Select(v => v.Name)));
						break;

					case "Units":
						sb.Replace(match.Value, FormatValues(user.Units.Select(v => v.Name)));
						break;
				}
			}
			return sb.ToString();
		}

		public static string FormatValues([NotNull] IEnumerable<object> values, string separator = ",")
		{
			// Builds a parenthesized list with provider-formatted items, e.g. two names give
			// "(a,b)" in formatted form; an empty sequence gives "()".
			return String.Concat("(", String.Join(separator, values.Select(li => Factory.Provider.FormatValue(li))), ")");
		}

		public override void Clear()
		{
			base.Clear();
			_reportFilters = null;
			_reportNames = null;
		}

		protected override void OnBeforeSave(Result result)
		{
			base.OnBeforeSave(result);

			// Name must be unique among data sets other than this one.
			if (Where(ds => ds.Name == Name && ds.Id != Id).Any())
			{
				result.AddError($"Zestaw danych o nazwie '{Name}' już istnieje");
			}

			if (!DontCheckName)
			{
				if (!Name.All(c => char.IsLetterOrDigit(c) || c == '_'))
				{
					result.AddError("Nazwa może zawierać tylko litery i cyfry");
				}
			}

			// Writes the current, possibly edited, filter list back to the bytes so the changes
			// are persisted.
			_filters = UiHelper.Serialize(ReportFilters);
		}

		protected override void OnBeforeDelete([NotNull] Result result)
		{
			base.OnBeforeDelete(result);

			// The report-usage check runs only if the base checks passed.
			if (!result.Succeed) return;

			var userViews = GetUserViews(Name).ToArray();

			if (userViews.Any())
			{
				result.AddError("Nie można usunąć zestawu danych. Zestaw używany w raportach " + String.Join(", ", userViews.Select(ds => ds.Container.Text).Distinct()));
			}
		}

		public static DataSet GetOrCreate(string name)
		{
			return GetOrCreate(ds => ds.Name == name);
		}

		public static DataSet Get(string name)
		{
			return Get(ds => ds.Name == name);
		}

		public DataTable GetTable(Result result)
		{
			var dbProvider = DataSource.DbProvider;
			using (var connection = dbProvider.GetConnection())
			{
				return ReportHelper.GetDataTable(dbProvider, CreateCommand(connection), result, Name, CommandBehavior.Default);
			}
		}

		public bool Validate(Result result)
		{
			using (var connection = DataSource.DbProvider.GetConnection())
			{
				// Validation fetches the schema through a full command build, so both the
				// placeholder replacement and the SQL itself are checked.
				var newSchemaTable = ReportHelper.GetSchemaTable(CreateCommand(connection), result, "");

				return result.Succeed && newSchemaTable != null;
			}
		}

		private string CreateDbParameters(string query)
		{
			var newParameters = new Dictionary<string, string>();
			var filters = ReportFilters.Select(PreFilterParser.CreateFilter).ToArray();
			// Placeholders without a name, or without a filter bound to their name, keep their
			// original text.
			foreach (var queryFilter in SqlQueryFilter.Parse(query))
			{
				if (string.IsNullOrEmpty(queryFilter.Name))
					continue;

				var filter = filters.FirstOrDefault(p => p.Binding == queryFilter.Name);

				if (filter != null)
				{
					query = CreateFilterDbParameter(filter, query, queryFilter, newParameters);
				}
			}

			// Placeholders are first replaced by SqlParamName tokens and swapped for the built
			// fragments only here, so fragment text is never matched by the later per-placeholder
			// regex replacements.
			return newParameters.Aggregate(query, (current, newParam) => current.Replace(newParam.Key, newParam.Value));
		}

		private string CreateFilterDbParameter(FilterBase filter, string query, [NotNull] SqlQueryFilter sqlQueryFilter, Dictionary<string, string> toReplceValues)
		{
			string filterValue;

			var dbProvider = DataSource.DbProvider;
			var isParameterFilter = filter is ParameterFilter;
			var fieldName = sqlQueryFilter.Field;

			// A non-parameter filter needs a field name to build a condition; without one, the
			// placeholder stays untouched.
			if (string.IsNullOrEmpty(fieldName) && !isParameterFilter)
				return query;

			if (filter.IsEnabled)
			{
				var expression = "";
				var periodFilter = filter as PeriodFilter;
				if (periodFilter != null)
				{
					// Parameter names follow the running count, e.g. with two parameters already
					// added this creates p2 and p3 and the condition ">= p2 AND field < p3",
					// written in the provider's parameter syntax.
					var dateFromKey = $"p{DbParameters.Count}";
					var dateToKey = $"p{DbParameters.Count + 1}";
					expression = ">= " + dbProvider.ParameterName(dateFromKey) + " AND " + fieldName + " < " + dbProvider.ParameterName(dateToKey);
					DbParameters.Add(dateFromKey, typeof(DateTime), periodFilter.DateFrom);
					DbParameters.Add(dateToKey, typeof(DateTime), periodFilter.DateTo);
				}
				var editFilter = filter as EditFilterBase;
				if (editFilter != null)
				{
					var fieldType = filter.FieldType;

					var betweenFilter = filter as BetweenFilter;
					if (betweenFilter != null)
					{
						var fromParameter = $"p{DbParameters.Count}";
						var toParameter = $"p{DbParameters.Count + 1}";
						DbParameters.Add(fromParameter, fieldType, betweenFilter.ValueFrom.ChangeTypeOrDefault(fieldType));
						DbParameters.Add(toParameter, fieldType, betweenFilter.ValueTo.ChangeTypeOrDefault(fieldType));
						expression = $"BETWEEN {dbProvider.ParameterName(fromParameter)} AND {dbProvider.ParameterName(toParameter)}";
					}
					else if (filter is InFilter || filter is NotInFilter)
					{
						// Builds e.g. "IN (p4,p5)" from the filter's operator and one parameter
						// per argument.
						expression = filter.SqlOperator + "(" + CreateMultivalueDbParameters(filter.Arguments, fieldType, dbProvider) + ")";
					}
					else if (isParameterFilter && filter.UiFilter.ValuesType != ValuesType.Enum)
					{
						// A parameter filter with a null value emits the literal '0' instead of
						// parameters.
						expression = editFilter.Value != null ? CreateMultivalueDbParameters(editFilter.Arguments, fieldType, dbProvider) : "'0'";
					}
					else
					{
						var dbParameter = $"p{DbParameters.Count}";
						DbParameters.Add(dbParameter, fieldType, GetConvertedValue(fieldType, editFilter.Arguments.FirstOrDefault()));
						expression = filter.SqlOperator + " " + dbProvider.ParameterName(dbParameter);
					}
				}
				filterValue = fieldName + " " + expression;
			}
			else
			{
				// A disabled filter becomes an always-true condition, so its placeholder has no
				// effect on the rows returned.
				filterValue = " 0=0 ";
			}
			query = Regex.Replace(query, Regex.Escape(sqlQueryFilter.Value), m =>
			{
				// Only the occurrence at the parsed index is replaced; identical text elsewhere is
				// kept. Dictionary.Add throws if the same SqlParamName is recorded twice.
				if (m.Index != sqlQueryFilter.Index)
					return m.ToString();
				
				toReplceValues.Add(sqlQueryFilter.SqlParamName, filterValue);
				return sqlQueryFilter.SqlParamName;
			});
			return query;
		}

		private static object GetConvertedValue(Type fieldType, string value)
		{
			if (fieldType == typeof(bool))
			{
				// Text that is not "true" or "false" counts as true unless it is exactly "0"; e.g.
				// "1" gives true and "0" gives false.
				if (bool.TryParse(value, out bool result))
					return result;
				else
					return value != "0";
			}

			var convertedValue = value.ChangeTypeOrDefault(fieldType);
			// An unparsable or minimum date becomes the provider's default non-null date.
			if (fieldType == typeof(DateTime) && (DateTime)convertedValue == DateTime.MinValue)
				return DbProvider.DefaultNotNullDbDateTime;
				
			return convertedValue;
		}

		private string CreateMultivalueDbParameters(string[] arguments, Type fieldType, DbProvider dbProvider)
		{
			// An empty argument list still produces one parameter converted from "", so an IN list
			// is never empty.
			if (!arguments.Any())
				return CreateDbParameter(dbProvider, fieldType, "");

			return String.Join(",", CreateParameters(dbProvider, arguments, fieldType));
		}

		private IEnumerable<string> CreateParameters(DbProvider dbProvider, IEnumerable<string> arguments, Type fieldType)
		{
			return arguments.Select(argument => CreateDbParameter(dbProvider, fieldType, argument));
		}

		private string CreateDbParameter(DbProvider dbProvider, Type fieldType, string argument)
		{
			var dbParameter = $"p{DbParameters.Count}";
			DbParameters.Add(dbParameter, fieldType, GetConvertedValue(fieldType, argument));

			return dbProvider.ParameterName(dbParameter);
		}

		public Result ChangeName(string newName)
		{
			var result = new Result();

			var oldName = Name;

			Name = newName;
			// Runs the save validation against the new name; on failure Reload restores the
			// persisted state, including the old name.
			OnBeforeSave(result);
			if (result.Fail)
			{
				Reload();

				return result;
			}

			// Falls back to the new name when the old one is null. Every queryable report is
			// renamed, but a view is re-serialized and saved only if it contains a UiBaseReport.
			foreach (var uView in GetUserViews(oldName ?? Name))
			{
				var container = uView.Container;
				var reports = container.Items.OfType<IQuerableReport>();
				var hasReportChanged = false;
				
				foreach (var report in reports)
				{
					RenameDataSetName(report, oldName, newName);
					var uiReport = report as UiBaseReport;
					if(uiReport == null)
						continue;

					hasReportChanged = true;
				}

				if(hasReportChanged)
				{
					uView.Content = TemplateProvider.SerializeContainer(container);
					uView.Save();
				}
			}

			// The data set itself is saved last, and its result is merged into the validation
			// result.
			result.Append(Save());

			return result;
		}

		private static void RenameDataSetName(IQuerableReport report, string oldName, string newName)
		{
			report.DataSetsNames.Remove(oldName);
			report.DataSetsNames.Add(newName);
			var uiPrintReport = report as UiPrintReport;
			if (uiPrintReport == null)
				return;
			// Print layouts are patched textually, e.g. "Sales" becomes "Orders" and
			// "Sales.Amount" becomes "Orders.Amount" where the name is preceded by a double quote.
			uiPrintReport.LayoutData = uiPrintReport.LayoutData.Replace("\"" + oldName + "\"", "\"" + newName + "\"");
			uiPrintReport.LayoutData = uiPrintReport.LayoutData.Replace("\"" + oldName + ".", "\"" + newName + ".");
		}

		public void SaveFilters(string reportName, SaveParamMode mode, int? userId = null)
		{
			// ToAllUsers stores values under a null user id, shared by everyone; other modes use
			// the given user, or the logged user when none is given.
			var currentUserId = mode == SaveParamMode.ToAllUsers ? null : userId ?? LoggedUserId;

			var uiFilters = ReportFilters.Where(p => p.SaveValueMode == mode).ToArray();
			foreach (var filter in uiFilters)
				StoreValue(filter, reportName, currentUserId);
		}

		private void StoreValue(UiFilter filter, string reportName, int? userId)
		{
			DataSetParameter.Set(userId, Name, reportName, filter.Binding, filter.Value);
		}

		public void RestoreValue(UiFilter filter, string reportName)
		{
			// A value saved for the logged user takes precedence over the value shared for the
			// report.
			var parameter = DataSetParameter.Get(LoggedUserId, Name, reportName, filter.Binding) ?? DataSetParameter.Get(Name, reportName, filter.Binding);
			if (parameter != null)
			{
				var currentFilterType = GetFilterType(filter.Value).RemoveWhiteSpaces();
				var newFilterType = GetFilterType(parameter.Value).RemoveWhiteSpaces();

				// The stored value is applied only when both values name the same filter function,
				// ignoring whitespace and case; two unrecognized values both give "" and so match.
				if (currentFilterType.Equals(newFilterType, StringComparison.InvariantCultureIgnoreCase))
					filter.Value = parameter.Value;
			}
		}

		private string GetFilterType(string filterValue)
		{
			// Expects "expression&&&flag"; any other number of parts yields "".
			var splittedValues = filterValue?.Split(new[] {"&&&"}, StringSplitOptions.None);
			if (splittedValues == null || splittedValues.Length != 2)
				return "";

			var filterValueWithoutParameter = splittedValues[0];
			var match = PreFilterParser.FilterRecognitionRegex.Match(filterValueWithoutParameter);
			if (!match.Success)
				return "";

			return match.Groups["function"].Value;
		}

		public void RemoveFilters(string reportName, int userId)
		{
			DataSetParameter.Delete(userId, reportName);
		}

		public override string ToString()
		{
			return Name;
		}

		public static DataSet[] GetDataSets(IQuerableReport report, string reportName)
		{
			// Unknown names are dropped, and each data set found restores its saved filter values
			// as a side effect of the filter step.
			return report.DataSetsNames.Select(ds => Get(ds)).Where(ds => { 
				if( ds != null )
				    ds.RestoreValues(reportName);
				return ds != null;
			}).ToArray();
		}

		/// <summary>
		/// Ustawienie paramterów name=value jako parametry datasetu. 
		/// Parametry filtrów przyjmują wartości z tego slownika
		/// </summary>
		/// <param name="filters">slownik w formacie name=value</param>
		/// <param name="reportName">nazwa raportu w którym używamy tego datasetu. Potrzebna do odczytania parametrów zapamiętanych dla raportu i dla uzytkownika</param>
		public void SetDataSetParameters(IDictionary<string, string> filters, string reportName)
		{
			foreach (var filter in filters)
			{
				Setfilters(filter);
			}
			// After applying the values, only filters in OnChanged mode are stored, for the logged
			// user.
			SaveFilters(reportName, SaveParamMode.OnChanged);
		}

		private void Setfilters(KeyValuePair<string, string> filter)
		{
			// Matches the filter by its display Text, not by its Binding; unknown keys are
			// ignored.
			var textFilter = ReportFilters.FirstOrDefault(p => p.Text == filter.Key);
			if (textFilter == null)
				return;
			
			var parameterValue = filter.Value;
			// A malformed value with more than one "&&&" aborts the update. A value without "&&&"
			// disables the filter, because isEnabled stays false.
			if(SplitParameterValue(ref parameterValue, out var isEnabled)) return;
			textFilter.IsEnabled = isEnabled;

			var values = parameterValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			var uiFilter = PreFilterParser.CreateFilter(textFilter);
			var periodFilter = uiFilter as PeriodFilter;
			if (periodFilter != null)
			{
				// Period filters receive date-quant keys converted from their display text.
				periodFilter.SetFields(values.Select(DateParser.DateQuantDisplayToKey));
				textFilter.Expression = periodFilter.Expression;
				return;
			}
			var betweenFilter = uiFilter as BetweenFilter;
			if (betweenFilter != null)
			{
				betweenFilter.SetFields(values);
				textFilter.Expression = betweenFilter.Expression;
				return;
			}

			if (uiFilter.UiFilter.ValuesType != ValuesType.Enum && values.Any())
			{				
				// For non-enum filters, arguments change only if at least one value carries a
				// {display} part; otherwise the previous arguments stay.
				if (SplitArguments(values, out var displayValue, out var clearedValues))
				{
					textFilter.DisplayValue = displayValue;
					uiFilter.Arguments = clearedValues;
				}
			}
			else
			{
				uiFilter.Arguments = values;
			}

			textFilter.Expression = uiFilter.Expression;
		}

		public static bool SplitArguments(string[] arguments, out string displayValue, out string[] clearedArguments)
		{
			// Values without a {display} part are dropped, e.g. ["1{One}","2"] gives display "One"
			// and arguments ["1"].
			var arrayMatch = arguments.Select(a => PramValueRegEx.Match(a)).Where(a => a.Success).ToArray();

			if (arrayMatch.Any())
			{
				displayValue = string.Join(",", arrayMatch.Select(m => m.Groups["display"].Value)); 
				clearedArguments = arrayMatch.Select(m => m.Groups["value"].Value).ToArray();

				return true;
			}

			displayValue = "";
			clearedArguments = new string[0];

			return false;
		}

		/// <summary>
		/// Returns true only for a malformed value, e.g. "a&amp;&amp;&amp;b&amp;&amp;&amp;c". For
		/// "a,b&amp;&amp;&amp;true" it rewrites the value to "a,b", sets isEnabled to true and
		/// returns false. Convert.ToBoolean throws on a flag that is not boolean text.
		/// </summary>
		public static bool SplitParameterValue(ref string parameterValue, out bool isEnabled)
		{
			isEnabled = false;
			if (parameterValue.Contains("&&&"))
			{
				var valueAndIsEnabled = parameterValue.Split(new[] { "&&&" }, StringSplitOptions.None);
				if (valueAndIsEnabled.Length != 2)
					return true;

				parameterValue = valueAndIsEnabled[0];
				isEnabled = Convert.ToBoolean(valueAndIsEnabled[1]);
			}
			return false;
		}

		public void RestoreValues(string reportName)
		{
			ReportFilters.ForEach(f => RestoreValue(f, reportName));
		}

		public void SetFilters(List<UiFilter> filters)
		{
			// Replaces the contents of the cached list in place; reading ReportFilters first loads
			// the stored filters.
			ReportFilters.Clear();
			foreach (var filter in filters)
			{
				ReportFilters.Add(filter);
			}
		}
	}
}
