/*
 * Stores report data-set parameter values as cached database rows keyed by user, data set, report
 * and parameter name. Set calls Get with the full key and, when nothing is found, builds a row
 * with Create, then writes the value and saves it, so repeated calls with one key update that row.
 * The three-name Get looks up the row stored with a null user. Delete removes all rows of one user
 * for one report.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Worm;

namespace Worm.Ui.Core.Reports
{
	// таблица параметров данных для отчетов, хранит параметры источников данных основного запроса
	/// <summary>
	/// Параметры наборов данных в отчетах
	/// </summary>
	[InvisibleInBusinessObjectList]
	[DbTable("Lorvirix.DataSetParameter", TableFlags.CachedSearch)]
	[DbCache(CacheMode.Runtime, 100000, 1800)]
    public sealed class DataSetParameter : DbObject<DataSetParameter>
	{
		/// <summary>
		/// Пользователь
		/// </summary>
		[DbField(FieldFlags.Reference | FieldFlags.Nullable)]
		public int? UserId { get; set; }

		/// <summary>
		/// Источник данных
		/// </summary>
		[DbField(100, FieldFlags.Mandatory)]
		public string DataSet { get; set; }

		/// <summary>
		/// Отчет
		/// </summary>
		[DbField(100, FieldFlags.Mandatory)]
		public string Report { get; set; }

		/// <summary>
		/// Параметр
		/// </summary>
		[DbField(100, FieldFlags.Mandatory)]
		public string Parameter { get; set; }

		/// <summary>
		/// Значение
		/// </summary>
		[DbField(8000, FieldFlags.Nullable)]
		public string Value { get; set; }

		internal static DataSetParameter Get(int? userId, string dataSetName, string reportName, string parameterName)
		{
			// Uses the inherited predicate-based Get, which must match on all four key fields; Set
			// treats a null result as "no row yet".
			return Get(pv => pv.UserId == userId && pv.DataSet == dataSetName && pv.Report == reportName && pv.Parameter == parameterName);
		}

		internal static DataSetParameter Get(string dataSetName, string reportName, string parameterName)
		{
			// Passes null as the user, so only rows saved without a user are candidates.
			return Get(null, dataSetName, reportName, parameterName);
		}

		/// <summary>
		/// The value may be null, since the Value column is nullable; the three name fields are
		/// mandatory and limited to 100 characters.
		/// </summary>
		public static void Set(int? userId, string dataSetName, string reportName, string parameterName, string value)
		{
			// An existing row is reused and only its Value is overwritten.
			var p = Get(userId, dataSetName, reportName, parameterName) ?? Create(userId, dataSetName, reportName, parameterName);
			p.Value = value;
			p.Save();
		}

		/// <summary>
		/// Builds an unsaved row holding only the key; Set assigns Value and saves it.
		/// </summary>
		private static DataSetParameter Create(int? userId, string dataSetName, string reportName, string parameterName)
		{
			return new DataSetParameter
			       {
			       	UserId = userId,
			       	DataSet = dataSetName,
			       	Report = reportName,
			       	Parameter = parameterName
			       };
		}

		public static void Delete(int userId, string reportName)
		{
			// The filter has no data set or parameter, so every parameter of that report for the
			// user is removed. Because userId is not nullable, rows stored without a user cannot
			// be removed through this method.
			Where(pv => pv.UserId == userId && pv.Report == reportName).Delete();
		}
	}
}
