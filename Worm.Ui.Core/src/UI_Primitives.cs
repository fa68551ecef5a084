/*
 * Declares small shared UI types: action and control kinds, date keywords and parse outcomes,
 * pivot filter modes and drop areas, XML name constants for serialized templates, and one
 * interface that links an owner type to its actions and grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
	[Serializable]
	public enum UiActionType
	{
		Normal = 0,
		Script = 1,
		Parameter = 2
	}

	/// <summary>
	/// Określa obszar na który może zostać upuszczone pole kontrolkę <see cref="Reporting.PivotGrid"/>.
	/// </summary>
	[Flags]
	[Serializable]
	public enum UiAllowedAreas
	{
		RowArea = 0x1,
		ColumnArea = 0x2,
		FilterArea = 0x4,
		DataArea = 0x8,
		/// <summary>
		/// The bitwise union of the four areas, 0xF, lets a field be dropped in any of them.
		/// </summary>
		All = RowArea | ColumnArea | FilterArea | DataArea
	}

	[Serializable]
	public enum ActionControlType
	{
		TextBox,
		Decimal,
		Object,
		DatePicker,
		ComboBox

	}

	[Serializable]
	public enum ActionSourceType
	{
		DataSource,
		DataContext
	}

	public enum ActionType
	{
		/// <summary>
		/// The Description texts serve as user-facing captions for each action kind.
		/// </summary>
		[Description("Uruchom metodę z własnej kontrolki")]
		Control,
		[Description("Uruchom metodę z obiektu")]
		Object,
		[Description("Uruchom skrypt")]
		Script,
		[Description("Otwórz formatkę (Uit)")]
		Uit,
	}
	
	public enum DateParseResult
	{
		BadDate,
		SingleDate,
		Keyword,
	}
	public enum DateQuant
	{
		Date,
		Now,
		Today,
		Yestarday,
		Tomorrow,
		ThisWeek,
		NextWeek,
		LastWeek,
		ThisMonth,
		NextMonth,
		LastMonth,
		ThisYear,
		NextYear,
		LastYear,
		Day,
		Week,
		Month,
		Quarter,
		Year,
		Empty
	}

	[Serializable]
	public enum PivotFilterType
	{
		Excluded,
		Included
	}

	public static class DbXmlName
	{
		#region Bazowe

		#region node

		/// <summary>
		/// Names used for elements and attributes when templates are written to or read from XML.
		/// </summary>
		public const string TypeNameAttribute = "class";

		public const string ItemsElement = "Items";

		#endregion node

		#region Attribute

		public const string IsNullAttribute = "IsNull";

		#endregion

		#endregion Bazowe
	}
	/// <summary>
	/// Exposes an owner's actions and data grids together with its type.
	/// </summary>
	public interface IActionOwner
	{
		DbSet<MenuBaseAction> Actions { get; }
		IEnumerable<UiDataGrid> UiDataGrids { get; }

		Type Type { get; }
	}
}
