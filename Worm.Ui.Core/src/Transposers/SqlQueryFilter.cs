using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Worm.Ui.Core.Transposers
{
	/// <summary>
	/// фильтры для sql запроса
	/// </summary>
	public sealed class SqlQueryFilter
	{
		/// <summary>
		/// элемент массива результата регулярного выражения (FilterRegex.Matches)
		/// </summary>
		/// <param name="match"></param>
		private SqlQueryFilter(Match match)
		{
			Value = match.Value;

			Name = match.Groups["filter"].Value;
			Field = match.Groups["field"].Value;

			Index = match.Index;
			SqlParamName = GetUniqueName(match);
		}

		/// <summary>
		/// найденный фильтр
		/// </summary>
		public string Value { get; }

		/// <summary>
		/// имя фильтра
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// поле, применяемое к методу фильтра типа FILTER(поле, @фильтр)
		/// </summary>
		public string Field { get; }

		/// <summary>
		/// индекс фильтра
		/// </summary>
		public int Index { get; }

		/// <summary>
		/// имя фильтра в sql выражении
		/// </summary>
		public string SqlParamName { get; }

		//FILTER(поле, @фильтр)
		private static readonly Regex filterRegEx = new Regex(@"FILTER\(\s*(?<field>.*?)\s*,\s*@(?<filter>\w+)\s*\)?|@(?<filter>\w*)");

		public static IEnumerable<SqlQueryFilter> Parse(string query)
		{
			return filterRegEx.Matches(query).Cast<Match>().Select(m => new SqlQueryFilter(m));
		}

		private static string GetUniqueName(Capture match)
		{
			return Guid.NewGuid().ToString("N").PadRight(match.Length, 'X').Substring(0, match.Length);
		}
	}
}
