/*
 * Declares UI contracts for custom controls, extendable and temporary objects, forms, navigation
 * items, queryable reports and users. It also declares the enums the UI layer uses for state,
 * rights, docking, templates and tree drag and drop. Many enum members carry Description or
 * Display attributes that supply captions for the user interface. The Param alias pairs a name
 * with a Type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;


using Param=System.Collections.Generic.KeyValuePair<string, System.Type>;

namespace Worm.Ui.Core
{
	#region inferfaces
	public interface ICustomControl
	{
		/// <summary>
		/// Binds the control to its object and to the UiCustomControl that defines it; Refresh lets
		/// the control signal that it needs refreshing.
		/// </summary>
		void Connect(object obj, UiCustomControl uiCustomControl);
		event UiCustomControlEventArgs Refresh;

		string Caption { get; }
		bool IsReadOnly { get; set; }
	}

	/// <summary>
	/// Adds a Connect overload that takes CustomControl2Args, so implementers provide both forms of
	/// Connect.
	/// </summary>
	public interface ICustomControl2 : ICustomControl
	{
		void Connect(object obj, CustomControl2Args args);
	}

	/// <summary>
	/// Lets an object attached to an IPropertyExtendable context react to property changes of that
	/// parent.
	/// </summary>
	public interface IExtendedObject : System.ComponentModel.INotifyPropertyChanged
	{
		IPropertyExtendable Context { get; set; }
		void OnParentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e);
	}

	public interface IForm
	{
		string Title { get; set; }
		Type ObjectType { get; set; }
		void Close();
	}

	public interface INavigationItem
	{
		int PermissionId { get; }
		int? ParentId { get; set; }
		string Name { get; set; }
		int Id { get; set; }
		TemplateType Type { get; set; }
		int Priority { get; set; }
		string TemplateName { get; }
	}

	public interface INullabeInput
	{
		bool AllowNullInput { get; set; }
		string Binding { get; set; }
	}

	/// <summary>
	/// Combines the database-object, cloning, equality and change-notification contracts with an
	/// extended-object set and a way to raise PropertyChanged by name.
	/// </summary>
	public interface IPropertyExtendable : IDbObject, ICloneable,IEquatable<IDbObject>,System.ComponentModel.INotifyPropertyChanged
	{
		ExtendedObjectSet ExtendedObjectSet { get; }
		void OnPropertyChanged(string propertyName);
	}

	/// <summary>
	/// ReportHelper.GetPrintReport also requires the implementer to be a UiPrintReport with layout
	/// data.
	/// </summary>
	public interface IQuerableReport
	{
		string Name { get; set; }
		List<UiQuery> Queries { get; set; }
		List<string> DataSetsNames { get; set; }
	}

	public interface IRelatable
	{
		IEnumerable<IDbObject> GetRelated();
	}

	/// <summary>
	/// Adds a mutable ObjectState to a cloneable, comparable database object.
	/// </summary>
	public interface IState : IDbObject, ICloneable, IEquatable<IDbObject>
	{
		ObjectState State { get; set; }
	}

	[System.ComponentModel.Description("Interfejs rozbudowyjący funkcjonalność obiektu o właściwości obiektu tymczasowego")]
	public interface ITemporary
	{
		/// <summary>
		/// Marks objects saved temporarily, with SaveTemporary reporting its outcome in a Result.
		/// </summary>
		bool IsTemp { get; set; }
		bool IsTempNew { get; set; }
		Result SaveTemporary();
	}

	/// <summary>
	/// Extends the user contract with an operator account, its password, an integration flag and a
	/// way to load operators.
	/// </summary>
	public interface ILorvirixHmUser:ILorvirixUser, Authentication.IUser
	{
		///<summary>
		///Operator zdalny w przypadku HM User, lub też operator zdalny w przypadku User
		///</summary>
		Authentication.IUser Operator { get; set; }
		string OperatorPassword { get; set; }
		bool IsOperatorIntegrated { get; set; }
		IEnumerable<Authentication.IUser> LoadOperators();
	}

	public interface ILorvirixUser : Authentication.IUser
	{
		bool IsIntegrated { get; }
		/// <summary>
		/// The PIN can only be set, never read back; IsPinMatch checks a candidate against it.
		/// </summary>
		string Pin { set; }
		IEnumerable<ILorvirixUser> LoadAll();
		bool IsPinMatch(string pin);
		Result CreateCopy();
		/// <summary>
		/// clearBefore defaults to false.
		/// </summary>
		void CopyPermissions(ILorvirixUser target, bool clearBefore = false);
	}
	#endregion ISerializable

	#region Enumerators

	public enum ImagePersentation
	{
		/// <summary>
		/// Display names give the captions; the explicit values 0 and 1 fix the stored numbers.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Display(Name = "Tekst")]
		Text = 0,
		[System.ComponentModel.DataAnnotations.Display(Name = "Obraz")]
		Image = 1

	}

	public enum NodeType
	{
		Main,
		Class,
		Property
	}

	public enum ObjectState
	{
		/// <summary>
		/// Members keep their implicit order, 0 for Inactive through 3 for Saved.
		/// </summary>
		[System.ComponentModel.Description("Nieaktywny")]
		Inactive,
		[System.ComponentModel.Description("Aktywny")]
		Active,
		[System.ComponentModel.Description("Nowy")]
		New,
		[System.ComponentModel.Description("Zapisany")]
		Saved
	}

	public enum PropertyRights
	{
		[System.ComponentModel.Description("Ukryte")]
		Hidden,
		[System.ComponentModel.Description("Tylko do odczytu")]
		ReadOnly,
		[System.ComponentModel.Description("Modyfikacja")]
		Full,
		[System.ComponentModel.Description("Wymagane")]
		Required
	}

/// <summary>
/// Określa położenie <see cref="Docking.DockablePane"/> w <see cref="Docking.DockController"/>.
/// </summary>
	public enum DockType
	{
		None,
		Left,
		Right,
		Top,
		Bottom,
		Fill
	}

	public enum FilterInteractionMode
	{
		Neutral,
		Interactive
	}

	public enum GroupBoxView
	{
		Group,
		GroupBox,
		Tabs
	}

	[Serializable]
	public enum RefreshMode
	{
		Rows,
		DataSource,
	}

	/// <summary>
	/// Określa szablon sumaryczny dla danego wiersza z swojej zawartości
	/// </summary>
	public enum RowSummaryMode
	{
		[System.ComponentModel.DataAnnotations.Display(Name = "Wszystkie wiersze")]
		AllRows,
		[System.ComponentModel.DataAnnotations.Display(Name = "Tylko zaznaczone")]
		SelectedRows
	}

	public enum SaveParamMode
	{
		OnChanged,
		WithView,
		ToAllUsers
	}

	public enum ShowMenuMode
	{
		[System.ComponentModel.Description("Zawsze")]
		Always,
		[System.ComponentModel.Description("Po najechaniu")]
		Hover
	}

/// <summary>
/// Określa położenie szwaba.
/// </summary>
	public enum SplitterPosition
	{
		None,
		Left,
		Top,
		Right,
		Bottom
	}

	public enum TemplateOwnerType
	{
		[System.ComponentModel.Description("Użytkownik")]
		User,
		[System.ComponentModel.Description("Rola")]
		Role,
		[System.ComponentModel.Description("Domyślny")]
		Default
	}

	public enum TemplateType
	{
		Xml,
		Uit,
		Plugin,
		MenuGroup,
		MenuItem,
	}

	public enum TemplateViewType
	{
		[System.ComponentModel.Description("Nagłówek szablonu")]
		Header,
		[System.ComponentModel.Description("Formularz")]
		Form,
		[System.ComponentModel.Description("Lista")]
		View,
		[System.ComponentModel.Description("Lista wyboru")]
		Lookup
	}

/// <summary>
/// Definiuje ról związanych zs akcjami p[<see cref="DragEventArgs"/> realizwoaną przez drag and drop pomiędzy wierzchołkami drzewa <see cref="TreeView"/>.
/// </summary>
	[Flags]
	public enum TreeViewDropAction
	{
		/// <summary>
		/// As flags, SetParent and Move can be combined into 0x3; None is 0x0.
		/// </summary>
		None = 0x0,
		[System.ComponentModel.Description("Ustaw jako podrzędny")]
		SetParent = 0x1,
		[System.ComponentModel.Description("Przenieś")]
		Move = 0x2
	}

	#endregion Enumerators

	#region delegates

	/// <summary>
	/// Handler signature for application-level UI events carrying UiApplicationEventArgs.
	/// </summary>
	public delegate void UiApplicationEventDelegate(object sender, UiApplicationEventArgs args);
	#endregion delegates
}
