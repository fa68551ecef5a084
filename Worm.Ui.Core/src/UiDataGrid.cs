using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
	/// <summary>
	/// Tabela danych
	/// </summary>
	[Serializable]
	public class UiDataGrid : UiGrid
	{
		public override List<UiGridView> SubViews { get; set; } = new List<UiGridView>();

		public List<string> OnAddDefaultValues { get; set; } = new List<string>();

		#region Constructor
		/// <summary>
		/// Konstruktor
		/// </summary>
		public UiDataGrid()
		{
			AllowRemove =
			AllowEdit =
			AllowRefresh =
			AllowNotifications =
			RefreshDataOnNotification =
			AllowSaveTemplate =
			AllowAdd =
			AllowFormattingEditing =
			ImmediateUpdateAutoFilter =
			AllowTreeDragDrop =
			ShowGroupedColumns =
			ShowCriteriaInAutoFilterRow =
			ShowHorizontalLines =
			ShowVerticalLines = true;
			AutoWidth = false;
			PreviewDock = DockType.Right;
			FeatureDock = DockType.Left;
			AttachmentDock = DockType.Right;
			PreviewSize = 200.0;
			FeatureSize = 200.0;
			AttachemntSize = 200.0;
			TotalSummaryMode = RowSummaryMode.AllRows;
			GroupSummaryDisplayMode = UiGroupSummaryDisplayMode.AlignByColumns;
			PrintAutoWidth =
			PrintTotalSummary =
			PrintColumnHeaders =
			PrintAllGroups = true;
		}
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="dataGrid">Kontrolka</param>
		public UiDataGrid(UiDataGrid dataGrid)
		{
			Columns = dataGrid.Columns;
			Actions = dataGrid.Actions;
			EditInline = dataGrid.EditInline;
			ShowIndicator = dataGrid.ShowIndicator;
			UseEvenRowBackground = dataGrid.UseEvenRowBackground;
			ShowGroupPanel = dataGrid.ShowGroupPanel;
			ShowAutoFilterRow = dataGrid.ShowAutoFilterRow;
			ShowCriteriaInAutoFilterRow = dataGrid.ShowCriteriaInAutoFilterRow;
			ShowTotalSummary = dataGrid.ShowTotalSummary;
			ShowHorizontalLines = dataGrid.ShowHorizontalLines;
			ShowVerticalLines = dataGrid.ShowVerticalLines;
			AllowAdd = dataGrid.AllowAdd;
			AllowRemove = dataGrid.AllowRemove;
			ViewType = dataGrid.ViewType;
			if (!string.IsNullOrEmpty(Name))
			{
				Name = dataGrid.Name;
			}
		}
		#endregion

		#region XmlProperties

		#region Columns
		private List<Column> _columns;

		public List<Column> Columns
		{
			get { return _columns ?? (_columns = new List<Column>()); }
			set { _columns = value; }
		}

		[XmlIgnore]
		public bool ColumnsSpecified => Columns.Any();
		#endregion

		#region Actions
		private List<UiAction> _actions;

		public List<UiAction> Actions
		{
			get { return _actions ?? (_actions = new List<UiAction>()); }
			set { _actions = value; }
		}

		[XmlIgnore]
		public bool ActionsSpecified => Actions.Any();
		#endregion

		#region UitActions
		private List<UitAction> _uitActions;

		public List<UitAction> UitActions
		{
			get { return _uitActions ?? (_uitActions = new List<UitAction>()); }
			set { _uitActions = value; }
		}

		[XmlIgnore]
		public bool UitActionsSpecified => UitActions.Any();
		#endregion

		#region FormattingRules
		private List<FormattingRule> _formattingRules;
		/// <summary>
		/// Reguły formatowania
		/// </summary>
		public List<FormattingRule> FormattingRules
		{
			get { return _formattingRules ?? (_formattingRules = new List<FormattingRule>()); }
			set { _formattingRules = value; }
		}

		[XmlIgnore]
		public bool FormattingRulesSpecified => FormattingRules.Any();
		#endregion

		#region ColumnsFormattingRules
		private List<FormattingRule> _columnsFormattingRules;
		/// <summary>
		/// Reguły formatowania
		/// </summary>
		public List<FormattingRule> ColumnsFormattingRules
		{
			get { return _columnsFormattingRules ?? (_columnsFormattingRules = new List<FormattingRule>()); }
			set
			{
				_columnsFormattingRules = value;
				_columnsFormattingRules?.ForEach(cfr => cfr.IsGlobal = true);
			}
		}

		[XmlIgnore]
		public bool ColumnsFormattingRulesSpecified => ColumnsFormattingRules.Any();
		#endregion
		#region AddButtonsActions

		public List<UiAction> AddButtonsActions = new List<UiAction>();

		[XmlIgnore]
		public bool AddButtonsActionsSpecified => AddButtonsActions.Any();
		#endregion
		#region AddButtons

		public List<UiAddButton> AddButtons = new List<UiAddButton>();

		[XmlIgnore]
		public bool AddButtonsSpecified => AddButtons.Any();
		#endregion
		public UiAction DoubleClickAction { get; set; }

		public UiAction ChooserItemSourceAction { get; set; }

		public UitAction DoubleClickUitAction { get; set; }
		public UitAction NewElementUitAction { get; set; }
		public UiDataGrid DetailGrid { get; set; }

		#region OnAddDefaultValues
		[XmlIgnore]
		public bool OnAddDefaultValuesSpecified => OnAddDefaultValues.Any();
		#endregion
		#endregion

		#region UiElementProperties
		/// <summary>
		/// Filtr danych
		/// </summary>
		[DefaultValue("")]
		[Description("Filtr danych")]
		[XmlAttribute]
		public string GridFilter { get; set; }
		/// <summary>
		/// Edycja bezpośrednio w tabeli
		/// </summary>
		[DefaultValue(false)]
		[Description("Edycja bezpośrednio w tabeli")]
		[XmlAttribute("IsEditable")]
		public bool EditInline { get; set; }

		/// <summary>
		/// Pokazuj znacznik na wstążce
		/// </summary>
		[DefaultValue(false)]
		[Description("Pokaż wskaźnik")]
		[XmlAttribute]
		public bool ShowIndicator { get; set; }

		/// <summary>
		/// Naprzemienny kolor tła wierszy
		/// </summary>
		[DefaultValue(false)]
		[Description("Naprzemienny kolor tła wierszy")]
		[XmlAttribute]
		public bool UseEvenRowBackground { get; set; }

		/// <summary>
		/// Wielokrotne zaznaczanie wierszy bez użycia CTRL
		/// </summary>
		[DefaultValue(false)]
		[Description("Zaznaczanie wielu wierszy bez użycia Ctrl")]
		[XmlAttribute]
		public bool MultiRowsSelect { get; set; }

		/// <summary>
		/// Pokazuj panel grupowania
		/// </summary>
		[DefaultValue(false)]
		[Description("Pokaż panel grupowania")]
		[XmlAttribute]
		public bool ShowGroupPanel { get; set; }

		/// <summary>
		/// Pokazuj pasek filtra
		/// </summary>
		[DefaultValue(false)]
		[Description("Pokaż panel filtrowania")]
		[XmlAttribute]
		public bool ShowAutoFilterRow { get; set; }

		/// <summary>
		/// Pokazuj dolny pasek z podsumowaniami
		/// </summary>
		[DefaultValue(false)]
		[Description("Pokazuj panel podsumowań")]
		[XmlAttribute]
		public bool ShowTotalSummary { get; set; }

		/// <summary>
		/// Uaktlnij widok danych
		/// </summary>
		[DefaultValue(true)]
		[XmlAttribute]
		public bool AllowRefresh { get; set; }

		/// <summary>
		/// Możliwość edycji danych
		/// </summary>
		[DefaultValue(true)]
		[Description("Możliwość edycji danych")]
		[XmlAttribute]
		public bool AllowEdit { get; set; }

		/// <summary>
		/// Możliwość dodawania nowych obiektów
		/// </summary>
		[DefaultValue(true)]
		[Description("Możliwość dodawania danych")]
		[XmlAttribute]
		public bool AllowAdd { get; set; }

		/// <summary>
		/// Możliwość usuwania obiektów
		/// </summary>
		[DefaultValue(true)]
		[Description("Możliwość usuwania danych")]
		[XmlAttribute]
		public bool AllowRemove { get; set; }

		[DefaultValue(false)]
		[Description("Nie usuwaj obiektu z bazy")]
		[XmlAttribute]
		public bool DontRemoveFormDb { get; set; }

		/// <summary>
		/// Uaktlnij widok na podstawie powiadomień o zmianach w bazie
		/// </summary>
		[DefaultValue(true)]
		[Description("Używaj powiadomień obiektów biznesowych")]
		[XmlAttribute]
		public bool AllowNotifications { get; set; }

		/// <summary>
		/// Uaktlialniaj widok na podstawie powiadomień o zmianach w bazie
		/// </summary>
		[DefaultValue(true)]
		[Description("Automatycznie odświeżaj dane po zmianie na innych stanowiskach")]
		[XmlAttribute]
		public bool RefreshDataOnNotification { get; set; }

		/// <summary>
		/// Wyświetlaj okno wyboru obiektów
		/// </summary>
		[DefaultValue(false)]
		[Description("Wybierz z listy")]
		[XmlAttribute]
		public bool AllowChoose { get; set; }

		/// <summary>
		/// Filtr obiektów dla okna wybory
		/// </summary>
		[DefaultValue("")]
		[Description("Filtr obiektów dla 'Wybierz'")]
		[XmlAttribute]
		public string ChooseFilter { get; set; }

		/// <summary>
		/// Możliwość zapisania obiektu jako szablonu
		/// </summary>
		[DefaultValue(true)]
		[Description("Możliwość zapisu szablonu")]
		[XmlAttribute]
		public bool AllowSaveTemplate { get; set; }

		/// <summary>
		/// Na sile łączy atrybuty obiektu z parametrami
		/// </summary>
		[DefaultValue("")]
		[Description("Ustaw przy tworzeniu obiektu")]
		[XmlAttribute]
		public string OnAdd { get; set; }

		/// <summary>
		/// Rodzaj widoku
		/// </summary>
		[Description("Typ widoku")]
		[XmlAttribute]
		public UiDataGridViewType ViewType { get; set; }

		/// <summary>
		/// Nazwa własności klucza obiektu
		/// </summary>
		[Description("Pole klucza")]
		[XmlAttribute]
		public string KeyField { get; set; }

		/// <summary>
		/// Nazwa własności klucza nadrzędnego obiektu
		/// </summary>
		[Description("Pole obiektu nadrzędnego")]
		[XmlAttribute]
		public string ParentField { get; set; }

		/// <summary>
		/// Pokazuj pionowe linie siatki
		/// </summary>
		[DefaultValue(true)]
		[Description("Pokaż linie pionowe")]
		[XmlAttribute]
		public bool ShowVerticalLines { get; set; }

		/// <summary>
		/// Pokazuj poziome linie siatki
		/// </summary>
		[DefaultValue(true)]
		[Description("Pokaż linie poziome")]
		[XmlAttribute]
		public bool ShowHorizontalLines { get; set; }

		/// <summary>
		/// Pokazuj panel z kolumnami grupującymi
		/// </summary>
		[DefaultValue(true)]
		[Description("Pokaż kolumny grupujące")]
		[XmlAttribute]
		public bool ShowGroupedColumns { get; set; }

		/// <summary>
		/// Tytuł widoku
		/// </summary>
		[XmlAttribute]
		public string Caption { get; set; }

		/// <summary>
		/// Odśwież po usunięciu
		/// </summary>
		[DefaultValue(false)]
		[Description("Odśwież po usunięciu")]
		[XmlAttribute]
		public bool RefreshOnDelete { get; set; }

		/// <summary>
		/// Odśwież po dodaniu
		/// </summary>
		[DefaultValue(false)]
		[Description("Odśwież po dodaniu")]
		[XmlAttribute]
		public bool RefreshOnAdd { get; set; }
		/// <summary>
		/// Metoda wyświetlania podsumowań grup
		/// </summary>
		[DefaultValue(UiGroupSummaryDisplayMode.AlignByColumns)]
		[XmlAttribute]
		public UiGroupSummaryDisplayMode GroupSummaryDisplayMode { get; set; }
		/// <summary>
		/// Nazwa elementu podglądu
		/// </summary>
		[Description("Nazwa okna podglądu")]
		[XmlAttribute]
		public string Preview { get; set; }
		/// <summary>
		/// Pozycja egzemplarza kontrolki
		/// </summary>
		[DefaultValue(DockType.Right)]
		[Description("Położenie okna podglądu")]
		[XmlAttribute]
		public DockType PreviewDock { get; set; }

		/// <summary>
		/// Pozycja egzemplarza grupowania wg cech
		/// </summary>
		[DefaultValue(DockType.Left)]
		[Description("Położenie okna grupowania wg cech")]
		[XmlAttribute]
		public DockType FeatureDock { get; set; }
		/// <summary>
		/// Pozycja egzemplarza załączników
		/// </summary>
		[DefaultValue(DockType.Right)]
		[Description("Położenie okna załączników")]
		[XmlAttribute]
		public DockType AttachmentDock { get; set; }

		/// <summary>
		/// Stan okna kontrolki po otwarciu widoku
		/// </summary>
		[DefaultValue(false)]
		[Description("Stan okna podglądu po otwarciu widoku wł/wył")]
		[XmlAttribute]
		public bool PreviewState { get; set; }

		/// <summary>
		/// Stan okna grupowania wg cech po otwarciu widoku
		/// </summary>
		[DefaultValue(false)]
		[Description("Stan okna grupowania po otwarciu widoku wł/wył")]
		[XmlAttribute]
		public bool FeatureState { get; set; }

		/// <summary>
		/// Stan okna załączników po otwarciu widoku
		/// </summary>
		[DefaultValue(false)]
		[Description("Stan okna załączników po otwarciu widoku wł/wył")]
		[XmlAttribute]
		public bool AttachmentState { get; set; }

		/// <summary>
		/// rozmiar okna kontrolki z podglądem
		/// </summary>
		[DefaultValue(200.0)]
		[Description("Rozmiar okna podglądu")]
		[XmlAttribute]
		public double PreviewSize { get; set; }

		/// <summary>
		/// rozmiar okna grupowania wg cech
		/// </summary>
		[DefaultValue(200.0)]
		[Description("Rozmiar okna grupowania wg cech")]
		[XmlAttribute]
		public double FeatureSize { get; set; }

		/// <summary>
		/// rozmiar okna załączników
		/// </summary>
		[DefaultValue(200.0)]
		[Description("Rozmiar okna załączników")]
		[XmlAttribute]
		public double AttachemntSize { get; set; }

		[Description("Wyłącz odświeżanie podglądu po zmianie w obiekcie")]
		[XmlAttribute]
		public bool DisableRefreshPreviewOnNotification { get; set; }

		[DefaultValue(false)]
		[Description("Dostosuj szerokość kolumn do szerokości tabeli")]
		[XmlAttribute]
		public bool AutoWidth { get; set; }

		[DefaultValue(false)]
		[Description("Rozwiń wszystkie grupy po załadowaniu widoku")]
		[XmlAttribute]
		public bool ExpandGroupsOnLoad { get; set; }

		/// <summary>
		/// Metoda sumowania wierszy tabeli
		/// </summary>
		[DefaultValue(RowSummaryMode.AllRows)]
		[Description("Metoda sumowania wierszy")]
		[XmlAttribute]
		public RowSummaryMode TotalSummaryMode { get; set; }
		public bool SummarySelected => TotalSummaryMode == RowSummaryMode.SelectedRows;
		/// <summary>
		/// Opisuje kolumny pobierając je z innej własności w tym samym obiekcie
		/// </summary>
		[Description("Właściwość generująca kolumny")]
		[XmlAttribute]
		public string ColumnsBinding { get; set; }
		/// <summary>
		/// Aktualizuj filtr przy pisanu(nie czekaj na Enter)
		/// </summary>
		[DefaultValue(true)]
		[Description("Aktualizuj filtr przy pisanu(nie czekaj na Enter)")]
		[XmlAttribute]
		public bool ImmediateUpdateAutoFilter { get; set; }

		/// <summary>
		/// Kryteria filtrowania w wierszu filtowania(zamiast formularzy)
		/// </summary>
		[DefaultValue(true)]
		[Description("Pokazuj kryteria filtrowania w wierszu filtrowania)")]
		[XmlAttribute]
		public bool ShowCriteriaInAutoFilterRow { get; set; }
		/// <summary>
		/// Zezwalaj na edycję drzewa za pomocą myszki
		/// </summary>
		[DefaultValue(true)]
		[Description("Zezwalaj na edycję drzewa za pomocą myszki (drag&drop)")]
		[XmlAttribute]
		public bool AllowTreeDragDrop { get; set; }
		/// <summary>
		/// Możliwość edycji kolorów wierszy
		/// </summary>
		[DefaultValue(true)]
		[Description("Możliwość edycji kolorów")]
		[XmlAttribute]
		public bool AllowFormattingEditing { get; set; }

		/// <summary>
		/// Automatyczne generowanie kolumn
		/// </summary>
		[DefaultValue(false)]
		[Description("Automatyczne generowanie kolumny")]
		[XmlAttribute]
		public bool AutoPopulateColumns { get; set; }

		/// <summary>
		/// Drukuj grupy
		/// </summary>
		[DefaultValue(true)]
		[Description("Rozwij wszyskie grupy na wydruku")]
		[XmlAttribute]
		public bool PrintAllGroups { get; set; }

		/// <summary>
		/// Drukuj podsumowania
		/// </summary>
		[DefaultValue(true)]
		[Description("Drukuj podsumowania")]
		[XmlAttribute]
		public bool PrintTotalSummary { get; set; }

		/// <summary>
		/// Drukuj w taki sposób żeby pasowało do kartki
		/// </summary>
		[DefaultValue(true)]
		[Description("Dopasuj do obszaru wydruku")]
		[XmlAttribute]
		public bool PrintAutoWidth { get; set; }
		/// <summary>
		/// Zablokowanie w formularzu nawigacji po wierszach tabeli
		/// </summary>
		[DefaultValue(false)]
		[Description("Zablokuj w formularzu możliwość nawigacji po wierszach tabeli")]
		[XmlAttribute]
		public bool DisableFormNavigation { get; set; }
		/// <summary>
		/// Zablokowanie sortowania przez kliknięcie w nagłówek kolumny
		/// </summary>
		[DefaultValue(false)]
		[Description("Zablokuj sortowanie przez kliknięcie w nagłówek kolumny")]
		[XmlAttribute]
		public bool DisableSortOnColumHeaderClick { get; set; }

		#endregion UiElementProperties

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			ShowTotalSummary =
			ShowAutoFilterRow =
			ShowGroupPanel =
			PrintAutoWidth =
			PrintTotalSummary =
			PrintAllGroups =
			AllowFormattingEditing = true;
			ShowCriteriaInAutoFilterRow = true;
			GroupSummaryDisplayMode = UiGroupSummaryDisplayMode.AlignByColumns;
		}
	}
}
