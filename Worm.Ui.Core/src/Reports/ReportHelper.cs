/*
 * Loads stored report layouts into DevExpress XtraReport objects, binds them to data, and prints
 * or exports them. QuickPrint and GetPdf go through GetReport, which finds a named layout and
 * binds the given object or collection. It then applies parameter values and rebuilds the feature
 * calculated fields through AddFeaturesCf and the recursive AddFeatureObjectCf. GetPrintReport
 * takes a separate path: it loads a UiPrintReport layout and fills a System.Data.DataSet from the
 * report's data sets. It then copies filter values into report parameters. Most methods collect
 * errors in a Result, but SetDataSource and GetPrintReport throw instead.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Worm.Authentication;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using Worm;
using Worm.Core;
using Worm.Features;
using Worm.Provider;
using Parameter = DevExpress.XtraReports.Parameters.Parameter;
using System.Data;
using DevExpress.XtraPrinting;

namespace Worm.Ui.Core.Reports
{
	public static class ReportHelper
	{
		/// <summary>
		/// Recursion depth for AddFeatureObjectCf, shared by every call because it is static.
		/// AddFeaturesCf resets it to 0, and it rises by one around each nested call. The root type
		/// and properties one and two levels below it are walked, but a third level returns at
		/// once; that cap is also what stops self-referencing types.
		/// </summary>
		private static int _nestLevel;
		/// <summary>
		/// Used both as the last DataMember segment of generated calculated fields and as the
		/// marker GetFeaturesBindings searches for in bindings.
		/// </summary>
		private const string FeturesPropName = "Features";

		/// <summary>
		/// The "{0}" and "{1}" placeholders are removed, not filled, before the query runs. The
		/// connection is opened from the given provider or a fresh default one, and it is disposed
		/// once the table is filled.
		/// </summary>
		public static DataTable GetDataTable([NotNull] string query, string tableName, Result result,
			CommandBehavior commandBehavior = CommandBehavior.Default, DbProvider provider = null)
		{
			var reportCommand = query.Replace("{0}", "").Replace("{1}", "");
			var dataBaseProvider = provider ?? GetDataBaseProvider();
			using (var connection = dataBaseProvider.GetConnection())
			{
				var command = dataBaseProvider.CreateCommand(connection, reportCommand);
				return GetDataTable(dataBaseProvider, command, result, tableName, commandBehavior);
			}
		}

		/// <summary>
		/// With Default behaviour the provider's adapter fills the new table; any other behaviour
		/// replaces it with the table returned by ExecuteDataTable. On failure the error goes into
		/// result and an empty table is still returned, so callers must check result rather than
		/// test for null.
		/// </summary>
		internal static DataTable GetDataTable(DbProvider dbProvider, DbCommand command, Result result,
			string tableName = "", CommandBehavior commandBehavior = CommandBehavior.Default)
		{
			var table = new DataTable(tableName);
			try
			{
				if (commandBehavior == CommandBehavior.Default) dbProvider.GetDataAdapter(command).Fill(table);
				else table = DbProvider.ExecuteDataTable(command, commandBehavior, tableName);
			}
			catch (Exception ex)
			{
				result.AddError(ex);
			}

			return table;
		}

		/// <summary>
		/// Only column metadata is read, via SchemaOnly; unlike GetDataTable, this returns null
		/// when execution fails.
		/// </summary>
		public static DataTable GetSchemaTable(DbCommand command, Result result, string tableName = "")
		{
			DataTable table = null;
			try
			{
				table = DbProvider.ExecuteDataTable(command, CommandBehavior.SchemaOnly, tableName);
			}
			catch (Exception ex)
			{
				result.AddError(ex);
			}

			return table;
		}

		/// <summary>
		/// Builds a new provider from the factory's current connection parameters on every call.
		/// </summary>
		public static DbProvider GetDataBaseProvider()
		{
			return Factory.Provider.CreateProvider(Factory.Provider.ConnectParams);
		}

		/// <summary>
		/// Extension usable on any object; the report is resolved by GetReport and disposed
		/// together with the print tool after printing.
		/// </summary>
		public static Result QuickPrint(this object obj, string reportName, string printerName = null,
			IEnumerable<string[]> parameters = null, int? copies = null, UiContainer uiContainer = null)
		{
			var result = new Result();
			try
			{
				XtraReport report;
				result += GetReport(obj, reportName, parameters, uiContainer, out report);
				if (result.Fail) return result;
				if (copies != null)
				{
					// The copy count is applied in the StartPrint handler so it lands on the
					// printer settings that are actually used; a null copies leaves those settings
					// alone.
					report.PrintingSystem.StartPrint += (se, e) =>
						e.PrintDocument.PrinterSettings.Copies = (short) copies.Value;
				}

				using (report)
				using (var reportPrintTool = new ReportPrintTool(report))
				{
					// A null or empty printerName uses the parameterless Print overload; otherwise
					// the named printer is used.
					if (string.IsNullOrEmpty(printerName)) reportPrintTool.Print();
					else reportPrintTool.Print(printerName);
				}
			}
			catch (Exception e)
			{
				return result.AddError(e);
			}

			return result;
		}

		/// <summary>
		/// Writes the PDF into the caller's stream and leaves that stream open; the report itself
		/// is disposed afterwards.
		/// </summary>
		public static Result GetPdf(object obj, string reportName, MemoryStream stream,
			IEnumerable<string[]> parameters = null)
		{
			var result = new Result();
			try
			{
				XtraReport report;
				result += GetReport(obj, reportName, parameters, null, out report);
				if (result.Fail)
					return result;

				using (report)
					report.ExportToPdf(stream);
			}
			catch (Exception e)
			{
				return result.AddError(e);
			}

			return result;
		}

		/// <summary>
		/// The out report is already a new empty XtraReport when the template lookup fails, so
		/// callers should check result.Fail rather than testing report for null.
		/// </summary>
		private static Result GetReport(object obj, string reportName, IEnumerable<string[]> parameters,
			UiContainer uiContainer, out XtraReport report)
		{
			report = null;
			var result = new Result();
			var objectType = UiHelper.GetGenericObjectType(obj).Name;
			var loggedUser = Session.LoggedUser;
			// The read-permission check applies only when a user is logged in; with no session
			// user it is skipped.
			if (loggedUser != null &&
			    !loggedUser.HasAccess(SystemPermission.DataAccess, AccessRights.Read))
				return result.AddError(
					$"Użytkownik {loggedUser} nie posiad prawa do odczyty 'Szablony wydruków'");
			// A supplied uiContainer bypasses the lookup by object type name and report name.
			var printContainer = uiContainer ?? UserView.GetPrintContainer(objectType, reportName);
			if (printContainer == null)
				return result.AddError("Nie znaleziono szablonu raportu " + objectType + "-" +
				                       reportName);
			// Only DbObjectReport items whose Name equals reportName are considered, and the first
			// match wins.
			var xReport = printContainer.Items
				.Where(it => it.GetUiElementType() == UiElementType.DbObjectReport).OfType<UiDbObjectReport>()
				.FirstOrDefault(ur => ur.Name == reportName);
			report = new XtraReport();
			if (xReport == null) return result.AddError("Nie znaleziono szablonu raportu");
			if (xReport.LayoutData == null) return result.AddError("Raport jest pusty");
			// The layout is stored as text, so it is encoded as UTF-8 into a stream for
			// LoadLayout.
			using (var reportStream = new MemoryStream(Encoding.UTF8.GetBytes(xReport.LayoutData)))
			{
				report.LoadLayout(reportStream);
				reportStream.Close();
			}

			// A collection is bound as is, while a single object is wrapped in a one-item list, so
			// the report always receives a list.
			if (obj is System.Collections.IEnumerable) report.DataSource = obj;
			else report.DataSource = new List<object> {obj};
			report.PrintingSystem.ShowPrintStatusDialog = false;
			// Each explicit pair is read as name at index 0 and value at index 1, e.g. {"Kind",
			// "A"} sets parameter Kind to "A". Unknown names are ignored. When pairs are given,
			// the template's default filter values are not applied at all.
			if (parameters != null)
				foreach (var parameter in parameters)
				{
					var localParameter = report.Parameters.FirstOrDefault(pr => pr.Name == parameter[0]);
					if (localParameter != null) localParameter.Value = parameter[1];
				}
			else
				foreach (var parameter in report.Parameters)
				{
					var filter = xReport.ParameterFilters.FirstOrDefault(pr => pr.Binding == parameter.Name);
					if (filter != null)
						parameter.Value = filter.DefaultValue;
				}

			// Must run after DataSource is set, because AddFeaturesCf derives the root type from
			// it.
			AddFeaturesCf(report);
			return result;
		}

		/// <summary>
		/// Installs one script handler shared by all feature calculated fields and regenerates
		/// those fields. The handler loads the owning object by ObjectId and returns the feature
		/// named by the field's DisplayName, or "" when the row, the object or the feature is
		/// missing.
		/// </summary>
		public static void AddFeaturesCf(XtraReport report)
		{
			_nestLevel = 0;
			// The //Features marker lines around the block let a later call find and replace it
			// instead of adding a second copy. The ObjectId cast uses the runtime type name of
			// DbObject.ZeroId, so the script matches the id type.
			var template = $"{Environment.NewLine}//Features{Environment.NewLine}using Worm.Features;{Environment.NewLine}" +
			               $"using System.Data;{Environment.NewLine}using System.IO;{Environment.NewLine}" +
			               $"using System.Linq;{Environment.NewLine}using Worm;{Environment.NewLine}{Environment.NewLine}" +
			               $"private void FeatureCf_OnGetValue (object sender, DevExpress.XtraReports.UI.GetValueEventArgs e)  {{{Environment.NewLine}" +
			               $"\tvar cf = sender as CalculatedField;{Environment.NewLine}" +
			               $"\tvar feat = e.Row as Feature;{Environment.NewLine}" +
			               $"\tif(feat == null) {{ e.Value = \"\"; return; }}{Environment.NewLine}" +
			               $"\tvar obj = Factory.GetRegisteredAdapter(feat.Definition.ObjectType).CreateObject() as IFeaturable;{Environment.NewLine}" +
			               $"\tif(obj == null) {{ e.Value = \"\"; return; }}{Environment.NewLine}" +
			               $"\tobj.Load(({DbObject.ZeroId.GetType().Name})feat.ObjectId);{Environment.NewLine}" +
			               $"\tvar feature = obj.Features[cf.DisplayName];{Environment.NewLine}" +
			               $"\te.Value = feature != null ? feature.Value : \"\";{Environment.NewLine}" +
			               $"}}{Environment.NewLine}//Features{Environment.NewLine}";
			// If an earlier block between the markers is found it is swapped for the new template;
			// otherwise the template is prepended to the existing script.
			var oldScript = report.ScriptsSource.GetValueFromScript("\\r\\n//Features.*//Features\\r\\n");
			report.ScriptsSource = !string.IsNullOrEmpty(oldScript)
				? report.ScriptsSource.Replace(oldScript, template)
				: report.ScriptsSource.Insert(0, template);
			// ToArray takes a snapshot first, so fields starting with "CFF" can be removed without
			// changing the collection while it is being enumerated.
			var calculatedFields = report.CalculatedFields.Where(cf => cf.Name.StartsWith("CFF")).ToArray();
			foreach (var calculatedField in calculatedFields)
			{
				report.CalculatedFields.Remove(calculatedField);
			}

			var objType = report.DataSource.GetGenericObjectType();
			AddFeatureObjectCf(report, objType);
		}

		/// <summary>
		/// For a type implementing IFeaturable, one calculated field is added per FeatureDef of
		/// that type. It then recurses into IDbObject properties, building a dotted path. For
		/// example, parentName "Order.Customer" and shortcut "Credit limit" give Name
		/// "CFF_Order_Customer_Creditlimit" and DataMember "Order.Customer.Features". At the root
		/// they give "CFF__Creditlimit" and "Features".
		/// </summary>
		private static void AddFeatureObjectCf(XtraReport report, Type objectType,
			string parentName = "")
		{
			if (_nestLevel > 2) return;
			// A collection type is replaced by its element type, so lists of objects are walked
			// like single ones.
			if (typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType))
				objectType = objectType.GetGenericObjectType();
			if (typeof(IFeaturable).IsAssignableFrom(objectType))
			{
				// Runs one FeatureDef query per featurable type visited.
				foreach (
					var newCf in
					DbObject<FeatureDef>
						.Where(fd => fd.ObjectType == objectType).Load()
						.Select(def => new CalculatedField
						{
							Name = $"CFF_{parentName.Replace('.', '_')}_{new string(def.Shortcut.Where(Char.IsLetterOrDigit).ToArray())}",
							FieldType = GetCalcFieldType(def.ValueType),
							DataMember =
								((string.IsNullOrEmpty(parentName)
									 ? $"" : $"{parentName}.") + FeturesPropName),
							DisplayName = def.Shortcut,
							Scripts =
							{
								OnGetValue = "FeatureCf_OnGetValue"
							}
						}))
				{
					report.CalculatedFields.Add(newCf);
				}
			}

			foreach (var prop in GetDbObjectProperties(objectType))
			{
				// The counter is incremented before and decremented after each child, so siblings
				// share the same depth.
				_nestLevel++;
				AddFeatureObjectCf(report, prop.PropertyType, (string.IsNullOrEmpty(parentName)
					? $"" : $"{parentName}.") + prop.Name);
				_nestLevel--;
			}
		}

		/// <summary>
		/// Keeps properties whose type, or element type, implements IDbObject, and excludes
		/// FeatureSet so feature collections are not walked as related objects.
		/// </summary>
		private static IEnumerable<PropertyInfo> GetDbObjectProperties(Type objectType)
		{
			return objectType.GetProperties()
				.Where(pt => (typeof(IDbObject).IsAssignableFrom(pt.PropertyType)
				              || typeof(IDbObject).IsAssignableFrom(pt.PropertyType.GetGenericObjectType()))
				             && pt.PropertyType != typeof(FeatureSet));
		}

		/// <summary>
		/// Both decimal and double map to Decimal. Any other type, including nullable ones such as
		/// int?, maps to None.
		/// </summary>
		private static FieldType GetCalcFieldType(Type type)
		{
			if (type == typeof(string))
				return FieldType.String;
			if (type == typeof(decimal) || type == typeof(double))
				return FieldType.Decimal;
			if (type == typeof(int))
				return FieldType.Int32;
			if (type == typeof(DateTime))
				return FieldType.DateTime;
			if (type == typeof(bool))
				return FieldType.Boolean;
			return FieldType.None;
		}

		/// <summary>
		/// Uses the first user view loaded for the name and returns null when none exists.
		/// </summary>
		public static UiBaseReport GetUiReport(string name)
		{
			var userView = UserView.LoadUserViews(name).FirstOrDefault();
			return GetUiReport(userView?.Container);
		}

		public static UiBaseReport GetUiReport(int id)
		{
			var userView = DbObject<UserView>.Get(id);
			return GetUiReport(userView.Container);
		}

		/// <summary>
		/// Returns null for a null container or an empty item list; the first item is cast to
		/// UiBaseReport, and that cast throws if the item is of another type.
		/// </summary>
		private static UiBaseReport GetUiReport(UiContainer container)
		{
			var items = container?.Items.ToList();
			return items?.Cast<UiBaseReport>().FirstOrDefault();
		}

		/// <summary>
		/// Throws unless uiReport is a UiPrintReport with layout data. SetDataSource runs first
		/// because it yields the data sets whose filters are used below. SetReportFilters then
		/// writes the incoming values into the report's own filters. Data-set filters are applied
		/// before the report's filters, so for a shared binding the report's filter sets the final
		/// value.
		/// </summary>
		public static XtraReport GetPrintReport(IQuerableReport uiReport, string reportName,
			IDictionary<string, string> filters)
		{
			var report = new XtraReport();
			DataSet[] dataSets;
			var uiPrintReport = uiReport as UiPrintReport;

			if (uiPrintReport?.LayoutData == null) throw new Exception("Brak szablonu wydruku!");
			using (var reportStream = new MemoryStream(Encoding.UTF8.GetBytes(uiPrintReport.LayoutData)))
			{
				report.LoadLayout(reportStream);
				reportStream.Close();
			}

			SetDataSource(uiReport, reportName, report, filters, out dataSets);
			SetReportFilters(uiPrintReport, filters);

			foreach (var param in dataSets.SelectMany(x => x.ParameterFilters).Concat(uiPrintReport.ParameterFilters))
			{
				SetXtraParamValue(report, param);
			}

			return report;
		}

		/// <summary>
		/// Nothing is set when the filter yields no pre-filter. Arguments are joined with commas,
		/// e.g. 1 and 2 become "1,2": that text is kept for string parameters and converted through
		/// ChangeTypeOrDefault otherwise. A companion parameter named Binding plus "_Title", e.g.
		/// "Region_Title", receives the filter's display text.
		/// </summary>
		public static void SetXtraParamValue(XtraReport xtraReport, UiFilter uiFilter)
		{
			var filter = uiFilter.CreatePreFilter();
			if (filter == null)
				return;
			var rp = xtraReport.Parameters.FirstOrDefault(p => p.Name == uiFilter.Binding);
			if (rp != null)
			{
				rp.Type = filter.FieldType;
				var stringVal = string.Join(",", filter.Arguments);
				rp.Value = filter.FieldType == typeof(string) ? stringVal : stringVal.ChangeTypeOrDefault(filter.FieldType);
			}

			var rpTitle = xtraReport.Parameters.FirstOrDefault(p => p.Name == uiFilter.Binding + "_Title");
			if (rpTitle != null)
			{
				rpTitle.Type = typeof(string);
				rpTitle.Value = uiFilter.DisplayValue;
			}
		}

		/// <summary>
		/// Each data set contributes one table to a new DataSet, and the first failing table throws
		/// with the result's message. Filters are pushed into the data sets only when at least one
		/// is given.
		/// </summary>
		public static void SetDataSource(IQuerableReport printReport, string reportName, XtraReport report,
			IDictionary<string, string> filters, out DataSet[] dataSets)
		{
			var dataSet = new System.Data.DataSet("RaportDataSet");
			dataSets = DataSet.GetDataSets(printReport, reportName);
			foreach (var ds in dataSets)
			{
				var result = new Result();
				if (filters.Any())
				{
					ds.SetDataSetParameters(filters, reportName);
				}
				var table = ds.GetTable(result);
				if (result.Succeed)
				{
					dataSet.Tables.Add(table);
				}
				else
				{
					throw new Exception(result.ToString("{M}"));
				}
			}

			// The report's DataMember is saved before the data source is replaced and restored
			// afterwards.
			var dataMember = report.DataMember.Clone().ToString();
			report.DataSource = null;
			report.DataSource = dataSet;
			report.DataMember = dataMember;
		}

		/// <summary>
		/// Incoming keys are matched against filter Text, not Binding, and keys without a matching
		/// filter are skipped. A value matching PramValueRegEx is split into display text and
		/// arguments, unless the filter's ValuesType is UiFilterParameter; otherwise the raw value
		/// becomes the arguments. The filters of uiReport are changed in place.
		/// </summary>
		public static void SetReportFilters(UiBaseReport uiReport, IDictionary<string, string> filters)
		{
			foreach (var parameter in filters.ToList())
			{
				var uiParameter = uiReport.ParameterFilters.FirstOrDefault(p => p.Text == parameter.Key);
				if (uiParameter == null) continue;
				var match = DataSet.PramValueRegEx.Match(parameter.Value);
				if (match.Success && uiParameter.ValuesType != ValuesType.UiFilterParameter)
				{
					uiParameter.DisplayValue = match.Groups["display"].Value;
					uiParameter.ExpressionArguments = match.Groups["value"].Value;
				}
				else
					uiParameter.ExpressionArguments = parameter.Value;
			}
		}

		/// <summary>
		/// Flattens the DbObjectReport items of every print container loaded for the template name.
		/// </summary>
		public static IEnumerable<UiDbObjectReport> LoadPrints(string templateName)
		{
			return from pc in UserView.LoadPrintsContainers(templateName)
				from uiDbObjectReport in pc.Items.OfType<UiDbObjectReport>()
				select uiDbObjectReport;
		}

		/// <summary>
		/// Collects data bindings and bracket-stripped expressions that mention "Features", then
		/// drops the last two dotted segments to get the owning object's path. For example,
		/// "Order.Customer.Features.Color" yields "Order.Customer" and "Features.Color" yields an
		/// empty string. Values without a dot are skipped, duplicates are kept, and the sequence is
		/// evaluated lazily.
		/// </summary>
		public static IEnumerable<string> GetFeaturesBindings(XtraReport report)
		{
			var allbindings = from c in report.AllControls<XRControl>()
				from db in c.DataBindings
					.Where(db => db.DataMember.Contains(FeturesPropName))
					.Select(db => db.DataMember)
					.Concat(c.ExpressionBindings
						.Where(eb => eb.Expression.Contains(FeturesPropName))
						.Select(eb => eb.Expression.Replace("[", "").Replace("]", "")))
				select db;
			foreach (var binding1 in allbindings)
			{
				var binding = binding1.Split('.');
				if (binding.Length < 2) continue;
				var newbinding = string.Join(".", binding.Take(binding.Length - 2));
				yield return newbinding;
			}
		}
	}
}
