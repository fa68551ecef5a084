using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
	/// <summary>
	/// Definicja elementu widoków
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(UiTextBox))]
	[XmlInclude(typeof(UiPasswordBox))]
	[XmlInclude(typeof(UiHintTextBox))]
	[XmlInclude(typeof(UiExpressionEditor))]
	[XmlInclude(typeof(UiAction))]
	[XmlInclude(typeof(UiDataGrid))]
	[XmlInclude(typeof(UiDatePicker))]
	[XmlInclude(typeof(UiDateTimePicker))]
	[XmlInclude(typeof(UiCheckBox))]
	[XmlInclude(typeof(UiLabel))]
	[XmlInclude(typeof(UiObject))]
	[XmlInclude(typeof(UiComboBox))]
	[XmlInclude(typeof(UiContainer))]
	[XmlInclude(typeof(UiTemplate))]
	[XmlInclude(typeof(UiCustomControl))]
	[XmlInclude(typeof(UiPanel))]
	[XmlInclude(typeof(UiPrintReport))]
	[XmlInclude(typeof(UiDbObjectReport))]
	[XmlInclude(typeof(UiPivotGrid))]
	[XmlInclude(typeof(UiMessage))]
	[XmlInclude(typeof(UiReference))]
	[XmlInclude(typeof(UiScript))]
	[XmlInclude(typeof(UiPivotReport))]
	[XmlInclude(typeof(UiGridReport))]
	[XmlInclude(typeof(UiScheduler))]
	[XmlInclude(typeof(UiImage))]
	[XmlInclude(typeof(UiTimePicker))]
	[XmlInclude(typeof(XmlNode))]
	[XmlInclude(typeof(UiComboBoxValue))]
	[XmlInclude(typeof(UiRichText))]
	[XmlInclude(typeof(UiMultiObject))]
	[XmlInclude(typeof(PageSetup))]
	[XmlInclude(typeof(UitControlTemplate))]
	[XmlInclude(typeof(FormattingRule))]
	[XmlInclude(typeof(UiGridView))]
	[XmlInclude(typeof(UiScriptEditor))]
	[XmlInclude(typeof(UiGaugeReport))]
	public class UiElement : ICloneable
	{
		#region UiElementProperties
		/// <summary>
		/// Sposób rozmieszczenia w poziomie
		/// </summary>
		[DefaultValue(UiHorizontalAlignment.Stretch)]
		[Description("Rozmieszczenie w poziomie")]
		[XmlAttribute]
		public UiHorizontalAlignment HorizontalAlignment { get; set; }

		/// <summary>
		/// Sposób rozmieszczenia w pionie
		/// </summary>
		[DefaultValue(UiVerticalAlignment.Stretch)]
		[Description("Rozmieszczenie w pionie")]
		[XmlAttribute]
		public UiVerticalAlignment VerticalAlignment { get; set; }

		/// <summary>
		/// Szerokość
		/// </summary>
		[Description("Szerokość")]
		[XmlAttribute]
		public string Width { get; set; }

		/// <summary>
		/// Minimalna szerokość
		/// </summary>
		[DefaultValue(0.0)]
		[Description("Minimalna szerokość")]
		[XmlAttribute]
		public double MinWidth { get; set; }

		/// <summary>
		/// Maksymalna szerokość
		/// </summary>
		[DefaultValue(0.0)]
		[Description("Maksymalna szerokość")]
		[XmlAttribute]
		public double MaxWidth { get; set; }

		/// <summary>
		/// Wysokość
		/// </summary>
		[Description("Wysokość")]
		[XmlAttribute]
		public string Height { get; set; }

		/// <summary>
		/// Minimalna wysokość
		/// </summary>
		[DefaultValue(0.0)]
		[Description("Minimalna wysokość")]
		[XmlAttribute]
		public double MinHeight { get; set; }

		/// <summary>
		/// Maksymalna wysokość
		/// </summary>
		[DefaultValue(0.0)]
		[Description("Maksymalna wysokość")]
		[XmlAttribute]
		public double MaxHeight { get; set; }

		/// <summary>
		/// Numer kolumny element
		/// </summary>
		[DefaultValue(0)]
		[Description("Kolumna na siatce")]
		[DisplayName("Kolumna")]
		[XmlAttribute]
		public int Column { get; set; }

		/// <summary>
		/// Numer wiersza elementu
		/// </summary>
		[DefaultValue(0)]
		[Description("Wiersz na siatce")]
		[DisplayName("Wiersz")]
		[XmlAttribute]
		public int Row { get; set; }

		/// <summary>
		/// Zasięg kolumn
		/// </summary>
		[DefaultValue(0)]
		[Description("Zasięg kolumn")]
		[XmlAttribute]
		public int ColumnSpan { get; set; }

		/// <summary>
		/// Zasięg wierszy
		/// </summary>
		[DefaultValue(0)]
		[Description("Zasięg wierszy")]
		[XmlAttribute]
		public int RowSpan { get; set; }

		/// <summary>
		/// Marginesy
		/// </summary>
		[DefaultValue("2")]
		[Description("Margines")]
		[XmlAttribute]
		public string Margin { get; set; } = "2";

		/// <summary>
		/// Nazwa elementu
		/// </summary>
		[Description("Nazwa elementu")]
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Element jest dostępny
		/// </summary>
		[DefaultValue(true)]
		[Description("Elemet jest włączony")]
		[DisplayName("Włączony")]
		[XmlAttribute]
		public bool IsEnabled { get; set; } = true;

		/// <summary>
		/// Pole wskazujące na widoczność
		/// </summary>
		[Description("Pole wskazujące na widoczność")]
		[DisplayName("Widoczne gdy")]
		[XmlAttribute]
		public string IsVisibleBinding { get; set; }

		/// <summary>
		/// Pozycja rozdzielacza wypełnia szerokość lub wysokość
		/// i umieszcza w tym oszarze kolejne elementy
		/// uporządkowane domyślnie względem siebie
		/// </summary>
		[DefaultValue(SplitterPosition.None)]
		[Description("Rozdzielacz")]
		[XmlAttribute]
		public SplitterPosition Splitter { get; set; }

		/// <summary>
		/// Element jest zawsze w trybie edycji, 
		/// jeżli w danym podglądzie jest umożliwiaedycje właściwości
		/// to element jest zawsze edytowalny, np. UiTextBox
		/// </summary>
		[DefaultValue(false)]
		[Description("Zawsze w trybie edycji")]
		[DisplayName("Edycyjny")]
		[XmlAttribute]
		public bool AlwaysEditable { get; set; }

		#endregion

		#region Ui Attributes

		UiContainer _container;
		[XmlIgnore]
		public UiContainer Container
		{
			get { return _container; }
			set { _container = value; }
		}

		/// <summary>
		/// Kontener nadrzędny
		/// </summary>
		[XmlIgnore]
		public UiContainer MainContainer
		{
			get
			{
				var winGui = Container;
				while (winGui?.Container != null)
				{
					winGui = winGui.Container;
				}
				return winGui;
			}
		}

		/// <summary>
		/// Nazwa widoku
		/// </summary>
		[XmlIgnore]
		public string ViewName => MainContainer?.Name;

		/// <summary>
		/// Określa jak traktować element na formularzu  
		/// </summary>
		public UiElementType GetUiElementType()
		{
			return Type;
		}
		public void SetUiElementType(UiElementType type) => Type = type;
		internal UiElementType Type;
		#endregion
		public UiElement()
		{
			if (string.IsNullOrEmpty(Name))
			{
				Name = "NAME".GetUniqueName();
			}
		}
		public object Clone()
		{
			return MemberwiseClone();
		}
		public virtual void SetDefaultValues()
		{
		}
	}
}
