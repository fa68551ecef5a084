/*
 * Holds one-off migration steps for stored application data. Each public method that takes a
 * Result rewrites some stored rows, such as GUIDs, feature definitions, script sources, settings,
 * saved views or filters, and reports into that Result. Static helpers move inline UI scripts into
 * ActionScript rows and do plain text replacement across every script-bearing table. They share
 * one lazily created DatabaseTemplateProvider for serializing and saving views. Most steps load
 * all rows, change them in memory and save each one; SeparatePrintsContainerToViews89794_7465 is
 * the only step that commits through a transaction scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Xml.Linq;
using Worm.Features;
using Worm.Provider;
using Worm.Settings;
using Worm.Tools;
using Worm.Ui.Core.Events;
using Worm.Ui.Core.Reports;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Worm.Ui.Core
{
	public class FrameworkFixer : OrderedRunner
	{
		private static readonly Regex __getFeatValueRegex = new Regex("Features\\[(?<index>.*?)\\].Value(?!Text)");
		/// <summary>
		/// Two alternatives: an assignment `.Features[i].Value = expr;` (not `==`), whose value
		/// runs lazily to the first semicolon and may span lines, or a call
		/// `.Features[i].SetValue(expr)` up to the first closing parenthesis. For
		/// ".Features[2].Value = x + 1;", toReplace is "Features[2].Value = x + 1", so the leading
		/// dot and the semicolon stay in the script.
		/// </summary>
		private static readonly Regex __setFeatValueRegex = new Regex("\\.(?<toReplace>Features\\[(?<index>.*?)\\].Value\\s*=(?!=)\\s*(?<value>(\\r|\\n|.)*?));|\\.(?<toReplace>Features\\[(?<index>.*?)\\].SetValue\\((?<value>.*?)\\))");
		/// <summary>
		/// The groups are greedy, so the last two commas split the arguments:
		/// "ObjectIdEquals(Customer,Owner,5)" gives TypeName "Customer", Property "Owner" and Value
		/// "5".
		/// </summary>
		private static readonly Regex __objectIdFilter = new Regex("ObjectIdEquals\\((?<TypeName>.*),(?<Property>.*),(?<Value>.*)\\)");
		/// <summary>
		/// Created on first read of TemplateProvider and reused for every later call.
		/// </summary>
		private static DatabaseTemplateProvider _templateProvider;
		private const string PrintReportViewSuffix = "Reports";

		public static TemplateProvider TemplateProvider => (_templateProvider ?? (_templateProvider = new DatabaseTemplateProvider()));

		/// <summary>
		/// Actions whose script is not found are dropped. The rest are grouped by the MD5 hash of
		/// the script text, so actions with identical bodies end up pointing at one shared name and
		/// one stored ActionScript.
		/// </summary>
		public static void MoveScriptsToDataBase(IEnumerable<UiAction> scriptActions, bool saveTemplate = true)
		{
			var scripts = scriptActions
				.Select(uiAction => new {uiAction, script = GetScript(uiAction)})
				.Where(a => a.script != null)
				.Select(a => new Tuple<UiAction, UiScript, string>(a.uiAction, a.script, UiHelper.GetMd5Hash(a.script.Script.Value)))
				.ToList()
				.GroupBy(a => a.Item3);


			foreach (var script in scripts)
			{
				// A group is never empty, so this always yields a script; the first one supplies
				// the shared name.
				var scr = script.Select(a => a.Item2).FirstOrDefault();
				TryChangeName(scr);

				foreach (var action in script)
				{
					action.Item1.ScriptName = scr.Name;
					// Remove returns false when the script is not a direct child of the container,
					// so each panel is tried instead.
					if (!action.Item1.Container.Items.Remove(action.Item2))
					{
						foreach (var panel in action.Item1.Container.Items.OfType<UiPanel>())
						{
							panel.Items.Remove(action.Item2);
						}
					}
					if (saveTemplate)
					{
						// The view is saved once per action, so a container with several actions
						// is saved several times.
						TemplateProvider.SaveView(action.Item1.Container);
					}
				}
				// Stored only after every action in the group has been repointed to the settled
				// name.
				Save(scr);
			}

		}

		/// <summary>
		/// The product is the entry assembly name, or a fallback when there is none. If the name is
		/// free for this product, the script keeps it unless some ActionScript has identical
		/// source, in which case it takes that name. If the name is taken, it takes the name of a
		/// row with identical source, or else a generated unique name, so different code never
		/// reuses an existing name.
		/// </summary>
		private static void TryChangeName(UiScript script)
		{
			var entryAssembly = Assembly.GetEntryAssembly();
			var product = entryAssembly != null ? entryAssembly.GetName().Name : "WormUiFixer";
			string scriptText = script.Script.Value;
			var actionScript = ActionScript.Get(a => a.Product == product && a.Name == script.Name);
			if (actionScript == null)
			{
				actionScript = ActionScript.Get(a => a.Source == scriptText);
				if (actionScript != null)
				{
					script.Name = actionScript.Name;
				}

				return;
			}

			var asBySource = ActionScript.Get(a => a.Source == scriptText);
			if (asBySource != null)
			{
				script.Name = asBySource.Name;
			}
			else
			{
				script.Name = StringExtension.GetUniqueName("s");
			}
		}

		/// <summary>
		/// Skips the insert when this product already has a row with the name. A name borrowed from
		/// another product's row with the same source still gets a new row here.
		/// </summary>
		private static void Save(UiScript script)
		{
			var entryAssembly = Assembly.GetEntryAssembly();
			var product = entryAssembly != null ? entryAssembly.GetName().Name : "WormUiFixer";
			var actionScript = ActionScript.Get(a => a.Product == product && a.Name == script.Name);
			if (actionScript != null)
			{
				return;
			}

			new ActionScript
			{
				Product = product,
				Name = script.Name,
				Source = script.Script.Value
			}.Save();
		}

		/// <summary>
		/// Returns null when no script in the template has the action's ScriptName.
		/// </summary>
		private static UiScript GetScript(UiAction action)
		{
			return action.Container.UiTemplate.AllScripts.FirstOrDefault(s => s.Name == action.ScriptName);
		}

		public void InsertGuid_4752(Result result)
		{
			result.Append(this.InsertGuid("UPDATE {0} SET Guid = NEWID()"));
		}


		/// <summary>
		/// Unlike InsertGuid_4752, which regenerates every row's Guid, the WHERE filter here
		/// changes only the rows that match it.
		/// </summary>
		public void ReInsertGuid_4774(Result result)
		{
			result.Append(this.InsertGuid("UPDATE {0} SET Guid = NEWID() WHERE Guid = '00000000-0000-0000-0000-000000000000'"));
		}


		/// <summary>
		/// The command is formatted with each table name in turn. A failure on one table is
		/// recorded and the loop continues, and the success info is added even when errors were
		/// recorded. The timeout is raised for long updates and set back to 30 at the end.
		/// </summary>
		private Result InsertGuid(string command)
		{
			var result = new Result();
			Factory.Provider.CommandTimeout = 2400;
			foreach (var tableAdapter in GetGuidedTableAdapters())
			{
				try
				{
					Factory.Provider.ExecuteNonQuery(string.Format(command, tableAdapter.TableName));
				}
				catch (Exception ex)
				{
					result.AddError("InsertGuid" + tableAdapter.TableNameWithoutSchema).AddError(ex);
				}
			}

			result.AddInfo("Pomyślnie dodano unikalny identyfikator");
			Factory.Provider.CommandTimeout = 30;
			return result;
		}

		private static IEnumerable<TableAdapter> GetGuidedTableAdapters()
		{
			// Only writable adapters whose object type implements IGuidObject.
			return Factory.GetTableAdapters().Where(adp => !adp.IsReadOnly && typeof(IGuidObject).IsAssignableFrom(adp.ObjectType));
		}

		public void UpdateFeaturesDefinitions_4806(Result result)
		{
			// Remaps stored Kind codes in SQL before loading, so the flag test below sees the new
			// values.
			Factory.Provider.ExecuteNonQuery("UPDATE " + DbObject<FeatureDef>.Adapter.TableName + " SET Kind = 4 WHERE Kind = 3");
			Factory.Provider.ExecuteNonQuery("UPDATE " + DbObject<FeatureDef>.Adapter.TableName + " SET Kind = 18 WHERE Kind = 2");
			var featDefs = DbObject<FeatureDef>.Where(fd => (fd.Kind & FeatureDefKind.ContainsScript) == FeatureDefKind.ContainsScript && fd.Script != null).Load();

			foreach (var def in featDefs)
			{
				// Matches a class header followed on the next line by a GetValue method, with or
				// without static on each. It needs a literal \r\n between them, so scripts with
				// bare \n line breaks do not match and are skipped.
				var scrRegex = new Regex("public(\\s*)(static)?(\\s*)class(\\s*)(?<class>\\w*)(\\s*){(\\s*)\\r\\n(\\s*)public(\\s*)(static)?(\\s*)(?<type>\\w+)(\\s*)GetValue", RegexOptions.Singleline);

				var match = scrRegex.Match(def.Script);
				if (!match.Success)
				{
					continue;
				}

				var className = match.Groups["class"].Value;
				var type = match.Groups["type"].Value;
				// Rewrites the header so both class and method are public static. String.Replace
				// changes every occurrence of the matched text.
				def.Script = def.Script.Replace(match.Value, "public static class " + className + " {\r\n\t\tpublic static " + type + " GetValue");
				def.Save();
			}
			result.AddInfo("Aktualizacja definicji cech zakończona pomyślnie");
		}

		public void RemoveDockState_4876(Result result)
		{
			DbObject<UserView>.Where(ut => ut.Name == "DockingLayout").Delete();
			DbObject<Setting>.Where(s => StringExtension.Like(s.Key, "WindowsHost.DockSituation.%")).Delete();
			result.AddInfo("Usunięto zapisane układy okien");
		}

		public void CreateSqlHashFunction_5299(Result result)
		{
			// Runs only on a provider whose type is named MsSqlProvider; others return without
			// touching the result.
			if (Factory.Provider.GetType().Name != "MsSqlProvider")
			{
				return;
			}
			string functionInsert = "Create FUNCTION [dbo].[StringToHash](@SourceString varchar(8000)) RETURNS INTEGER AS " + Environment.NewLine + "BEGIN RETURN CAST(HashBytes( 'MD5', @SourceString) AS INTEGER) END";
			// Drop and create are separate batch entries because SQL Server requires CREATE
			// FUNCTION to start its own batch.
			Factory.Provider.ExecuteBatch(new[] { "IF EXISTS (SELECT * FROM sysobjects WHERE name = 'StringToHash' AND xtype IN ('FN', 'IF', 'TF')) DROP FUNCTION StringToHash", functionInsert }, result, false);
			// Succeed also reflects errors appended to this result by earlier steps.
			if (result.Succeed)
				result.AddInfo("Dodana procedura [dbo].[StringToHash]");
			else
				result.AddError("Błąd przy dodawaniu procedury [dbo].[StringToHash]");
		}

		public void UpdateFeaturesScripts_6025(Result result)
		{
			var featDefs = DbObject<FeatureDef>.Where(fd => fd.Script != null).Load();

			foreach (var def in featDefs)
			{
				// Setters are rewritten first. After this pass no ".Value =" text remains, so the
				// read pattern below only hits reads and cannot rewrite an assignment's left side.
				var matches = __setFeatValueRegex.Matches(def.Script);
				foreach (Match match in matches)
				{
					def.Script = def.Script.Replace(match.Groups["toReplace"].Value, "Features[" + match.Groups["index"].Value + "].StoreValue(" + match.Groups["value"].Value + ")");
				}

				matches = __getFeatValueRegex.Matches(def.Script);

				foreach (Match match in matches)
				{
					// The read pattern captures no value group, so this produces
					// "Features[i].RestoreValue()".
					def.Script = def.Script.Replace(match.Value, "Features[" + match.Groups["index"].Value + "].RestoreValue(" + match.Groups["value"].Value + ")");
				}

				// Every definition is saved, changed or not, and each save result is merged in.
				result.Append(def.Save());
			}
			if (result.Succeed)
			{
				result.AddInfo("Aktualizacja skryptów cech zakończona pomyślnie.");
			}
		}

		public void UpdateActionsScripts_6043(Result result)
		{
			var scripts = DbObject<ActionScript>.All().Load();
			foreach (var s in scripts)
			{
				s.Source = s.Source.Replace("IGridScript", "IGridContext");
				result.Append(s.Save());
			}
			if (result.Succeed)
			{
				result.AddInfo("Aktualizacja skryptów akcji zakończona pomyślnie.");
			}
		}

		public void MoveParameterValueFromSettings_6123(Result result)
		{
			// Greedy groups over keys like "DataSet(Sales).Report(Monthly).Param(Year).Value" give
			// dataset "Sales", report "Monthly" and param "Year".
			var reg = new Regex(@"DataSet\((?<dataset>.*)\).Report\((?<report>.*)\).Param\((?<param>.*)\).Value");
			// StartsWith narrows the query in the database; the regex then confirms the full key
			// shape.
			var settings = DbObject<Setting>.Where(s => s.Key.StartsWith("DataSet(")).Load();
			foreach (var setting in settings)
			{
				var match = reg.Match(setting.Key);
				if (!match.Success)
				{
					continue;
				}

				DataSetParameter.Set(setting.OwnerId, match.Groups["dataset"].Value, match.Groups["report"].Value, match.Groups["param"].Value, setting.ValueText);
				// The setting is deleted only after its value has been copied to the
				// DataSetParameter for the same owner.
				setting.Delete();
			}
		}

		public void ConvertObjectIdFilterToEqualsFilter_6192(Result result)
		{
			// Only list containers are examined.
			var containers = UserView.LoadAll().Where(uv => uv.Container != null && uv.Container.IsList);
			foreach (var container in containers)
			{
				var cont = container.Container;
				bool modified = false;
				foreach (var filter in cont.Filters)
				{
					var match = __objectIdFilter.Match(filter.Expression);
					if (!match.Success)
					{
						continue;
					}

					// For the ObjectIdEquals example above, this gives Expression "Equals(5)",
					// ObjectType "Customer", FieldName "Owner" and FieldValue "Id".
					filter.Expression = "Equals(" + match.Groups["Value"].Value + ")";
					filter.ObjectType = match.Groups["TypeName"].Value;
					filter.ValuesType = ValuesType.Object;
					filter.FieldName = match.Groups["Property"].Value;
					filter.FieldValue = "Id";
					modified = true;
				}

				// Only modified containers are re-serialized and saved.
				if (!modified)
				{
					continue;
				}

				container.Content = TemplateProvider.SerializeContainer(cont);
				container.Save();
			}
		}

		public void DeleteDuplicatedFeatures_6225(Result result)
		{
			DeleteFeatureDuplicate(result);
		}

		/// <summary>
		/// Loads every Feature into memory and groups by definition and owner object. In each group
		/// the lowest Id is kept: for Ids 3, 7 and 9, the order is 9, 7, 3, so Take(2) deletes 9
		/// and 7.
		/// </summary>
		private static void DeleteFeatureDuplicate(Result result)
		{
			Factory.SetProgress(p => p.Info = "Usuwanie duplikatów cech - wyszukiwanie");

			var duplitcated = from f in DbObject<Feature>.All().Load()
							  group f by new {f.DefinitionId, f.ObjectId}
								  into fg
								  where fg.Count() > 1
								  select fg;
			var dubplicatedArray = duplitcated.ToArray();
			for (var i = 0; i < dubplicatedArray.Length; i++)
			{
				// Progress is i divided by the group count, so i = 1 of 4 shows 25%.
				Factory.SetProgress(p => p.Info = string.Format("Usuwanie duplikatów cech {0:p}", i / (decimal) dubplicatedArray.Length));
				var d = dubplicatedArray[i];
				var cnt = d.Count();
				d.OrderByDescending(f => f.Id).Take(cnt - 1).ForEach(f => f.Delete());
			}

			result.AddInfo("Usunięto zdublowane wartości cech");
		}

		public void ChgGetScalarGetVector_6616(Result result)
		{
			UpdateScripts("GetScalars<", "GetVector<");
		}

		/// <summary>
		/// Plain substring replacement, not token-aware, across feature-definition scripts,
		/// application events, action scripts and object events. Only rows whose text contains
		/// oldValue are saved. The IsScript filter runs in memory after all definitions are loaded.
		/// </summary>
		protected static void UpdateScripts(string oldValue, string newValue)
		{
			var featDefs = DbObject<FeatureDef>.All().Load().Where(fd => fd.IsScript);

			foreach (var def in featDefs)
			{
				if (def.Script.Contains(oldValue))
				{
					def.Script = def.Script.Replace(oldValue, newValue);
					def.Save();
				}
			}
			var appEvent = DbObject<ApplicationEvents>.All().Load();
			foreach (var app in appEvent)
			{
				if (app.Source.Contains(oldValue))
				{
					app.Source = app.Source.Replace(oldValue, newValue);
					app.Save();
				}
			}
			var actionScripts = DbObject<ActionScript>.All().Load();
			foreach (var script in actionScripts)
			{
				if (script.Source.Contains(oldValue))
				{
					script.Source = script.Source.Replace(oldValue, newValue);
					script.Save();
				}
			}
			var objects = DbObject<ObjectEvents>.All().Load();
			foreach (var obj in objects)
			{
				if (obj.Source.Contains(oldValue))
				{
					obj.Source = obj.Source.Replace(oldValue, newValue);
					// Object events are saved without validation, unlike the other tables.
					obj.SaveWithoutValidate();
				}
			}
		}

		public void DeleteDuplicatedFeatures_6866(Result result)
		{
			// Runs the same deduplication as DeleteDuplicatedFeatures_6225 a second time.
			DeleteFeatureDuplicate(result);
		}

		public void FixTimeSpanMask_7138(Result result)
		{
			var views = UserView.LoadAll();
			// Only masks equal to one of these strings change; "dd.HH:mm" becomes "dd.hh:mm".
			string[] masksToFix = {"dd.HH:mm", "HH:mm", "HH:mm:ss"};
			FixerHelper.ChangeView(views, container =>
			{
				bool isChanged = false;
				UiPanel[] panels;
				var grids = LoadGrids(container, out panels);

				foreach (var column in grids.SelectMany(grid => grid.Columns.Where(c => masksToFix.Contains(c.Mask))))
				{
					column.Mask = column.Mask.Replace("HH", "hh");
					isChanged = true;
				}
				// Text boxes are taken only from panels; text boxes placed directly in the
				// container are not examined.
				foreach (var textBox in panels.SelectMany(p => p.Items.OfType<UiTextBox>()).Where(t => masksToFix.Contains(t.Mask)))
				{
					textBox.Mask = textBox.Mask.Replace("HH", "hh");
					isChanged = true;
				}
				// The callback returns whether anything changed; this one and Fix below follow the
				// same contract.
				return isChanged;
			});
		}

		public void FixColumnPopupMode_7142(Result result)
		{
			bool Fix(UiContainer container)
			{
				bool isChanged = false;
				UiPanel[] panels;
				var grids = LoadGrids(container, out panels);

				// Every column still in Default filter popup mode is switched to List.
				foreach (var column in grids.SelectMany(grid => grid.Columns.Where(c => c.FilterPopupMode == UiFilterPopupMode.Default)))
				{
					column.FilterPopupMode = UiFilterPopupMode.List;
					isChanged = true;
				}
				return isChanged;
			}

			FixerHelper.ChangeView(UserView.LoadAll(), Fix);
		}

		public void UpdateTimestampedModifiedDate94236_7461(Result result)
		{
			// A single try covers all five tables, so the first failure skips the tables after it.
			try
			{
				UpdateModifiedDate(DbObject<Template>.Adapter);
				UpdateModifiedDate(DbObject<UserView>.Adapter);
				UpdateModifiedDate(DbObject<ApplicationEvents>.Adapter);
				UpdateModifiedDate(DbObject<ActionScript>.Adapter);
				UpdateModifiedDate(DbObject<ObjectEvents>.Adapter);
			}
			catch (Exception e)
			{
				result.AddError("UpdateUserViewModifiedDate").AddError(e);
			}
		}

		public void SeparatePrintsContainerToViews89794_7465(Result result)
		{
			// ts.Complete runs only when deleteResult succeeded; otherwise the scope is disposed
			// uncompleted and its work is not committed.
			using (var ts = Factory.Provider.CreateTransactionScope(TransactionScopeOption.RequiresNew, IsolationLevel.ReadUncommitted))
			{
				var defaultsViews = UserView.LoadDefaultsViews();
				var printsViews = defaultsViews.Where(uv => uv.Name.EndsWith(PrintReportViewSuffix)).ToArray();
				var deleteResult = ClearPrintsDuplicate(printsViews);
				// Skips views already flagged as deleted and those without a container.
				foreach (var printsView in printsViews.Where(pv => !pv.IsDeleted && pv.Container != null))
				{
					// Strips the suffix to get the object name: "InvoiceReports" gives "Invoice".
					var name = printsView.Name.Substring(0, printsView.Name.Length - PrintReportViewSuffix.Length);
					foreach (var report in printsView.Container.Items.OfType<UiDbObjectReport>())
					{
						CreatePrintView(report, name, deleteResult);
					}
					// CreatePrintView appends into deleteResult, so a failed creation or deletion
					// stops the loop before the next source view is deleted.
					if (!deleteResult.Succeed)
					{
						break;
					}
					deleteResult += printsView.Delete();
				}

				// Grid reports in report-type default views also get one print view per print,
				// named after the report view.
				foreach (var reportView in defaultsViews.Where(v => v.Container != null && v.Container.ContainerType == UiContainerType.Report))
				{
					foreach (var report in reportView.Container.Items.OfType<UiGridReport>().SelectMany(gr => gr.Prints.Items.OfType<UiDbObjectReport>()))
					{
						CreatePrintView(report, reportView.Name, deleteResult);
					}
				}
				if (deleteResult.Succeed)
				{
					ts.Complete();
					result.AddInfo("Przeniesiono wydruki obiektów, raportów typu tabela do oddzielnych widoków.");
				}
				else
				{
					result.Append(deleteResult);
				}
			}


			// Wraps one report in a new Print container with a unique name, then finds or creates
			// the view for that name and object. It stores the serialized container and merges the
			// save result into createResult.
			void CreatePrintView(UiDbObjectReport report, string typeName, Result createResult)
			{
				var container = new UiContainer
				{
					ContainerType = UiContainerType.Print,
					Text = report.Name,
					Name = StringExtension.GetUniqueName("PRINT"),
					ObjectName = typeName
				};
				container.Items.Add(report);

				var view = UserView.GetOrCreate(null, null, container.Name, container.ObjectName);
				view.Content = TemplateProvider.SerializeContainer(container);
				createResult.Append(view.Save());
			}

			// Keeps the lowest Id for each duplicated name and deletes the rest, merging the
			// delete results.
			Result ClearPrintsDuplicate(UserView[] printsViews)
			{
				var deleteResult = new Result();
				foreach (var a in printsViews.GroupBy(pv => pv.Name))
				{
					var cnt = a.Count();
					if (cnt != 1)
					{
						a.OrderByDescending(t => t.Id).Take(cnt - 1).ForEach(ac => deleteResult += ac.Delete());
					}
				}

				return deleteResult;
			}
		}

		/// <summary>
		/// Sets ModifiedDate to NULL wherever it equals DbProvider.DefaultNotNullDbDateTime. The
		/// value goes in as a parameter, the names are quoted by the provider, and the statement
		/// runs on its own connection.
		/// </summary>
		private static void UpdateModifiedDate<TA>(TableAdapter<TA> adapter) where TA : TimestampedObject<TA>, new()
		{
			var mdFieldDef = adapter.GetFieldDef<DateTime?>(uv => uv.ModifiedDate);

			var fieldName = adapter.Provider.ObjectName(mdFieldDef.DbName);
			var modifiedDateValue = Factory.Provider.CreateParameter(mdFieldDef, DbProvider.DefaultNotNullDbDateTime);
			string command = "UPDATE " + adapter.Provider.ObjectName(adapter.TableName) + " SET " + fieldName + " = NULL WHERE " + fieldName + " = " + Factory.Provider.ParameterName(modifiedDateValue.ParameterName);
			using (var connection = Factory.Provider.GetConnection())
			using (var dbCommand = Factory.Provider.CreateCommand(connection, command))
			{
				dbCommand.Parameters.Add(modifiedDateValue);
				dbCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns grids placed directly in the container or one level inside a panel. The panels
		/// are handed back so callers can reuse them. Concat is lazy, so the grids are enumerated
		/// only when callers iterate.
		/// </summary>
		protected static IEnumerable<UiDataGrid> LoadGrids(UiContainer container, out UiPanel[] panels)
		{
			panels = container.Items.OfType<UiPanel>().ToArray();
			return container.Items.OfType<UiDataGrid>().Concat(panels.SelectMany(p => p.Items.OfType<UiDataGrid>()));
		}
	}
}
